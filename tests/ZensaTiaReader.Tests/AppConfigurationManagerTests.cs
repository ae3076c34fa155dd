/*
 * Checks that Load falls back to defaults, RS232 with no TCP settings, when the cache file is
 * absent and when it holds bytes that cannot be parsed.
 */
using System;
using System.IO;
using VelmeTo;
using Xunit;

namespace ZensaTiaReader.Tests;

public class AppConfigurationManagerTests
{
    /// <summary>
    /// The unreadable file is written here, relying on Load reading this path.
    /// </summary>
    private static readonly string CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache.dat");

    [Fact]
    public void Load_gives_defaults_when_the_file_is_missing_or_unreadable()
    {
        // Deleted first, so a leftover file cannot decide the missing case.
        AppConfigurationManager.Delete();
        AppConfiguration missing = AppConfigurationManager.Load();

        File.WriteAllBytes(CachePath, [1, 2, 3]);
        AppConfiguration unreadable = AppConfigurationManager.Load();
        AppConfigurationManager.Delete();

        foreach (AppConfiguration config in new[] { missing, unreadable })
        {
            Assert.Equal(ConnectionType.RS232, config.ConnectionType);
            Assert.Null(config.Tcp);
        }
    }
}

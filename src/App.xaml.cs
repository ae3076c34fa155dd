/*
 * Starts the application: it applies the theme dictionaries, loads the saved configuration into
 * the shared AppData, then builds the Serilog logger from an optional appsettings.json, and
 * flushes the logger on exit. The static NotifyMessage event lets any code raise a user-facing
 * popup through ShowMessage.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Windows;
using Serilog;

namespace VelmeTo;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        LoadThemes();

        // This runs before the logger is built, so any failure while loading the configuration
        // goes to the console and not to the log.
        AppData.AppConfig = AppConfigurationManager.Load();

        IConfiguration appsettings = new ConfigurationBuilder()
           .SetBasePath(AppContext.BaseDirectory)
           .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
           .Build();

        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(appsettings)
            .CreateLogger();

        Log.Information("[Application] Started");
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Log.Information("[Application] Ended");

        Log.CloseAndFlush();

        base.OnExit(e);
    }

    public static AppData AppData { get; private set; } = new();

    public static event EventHandler<NotifyMessageEventArgs>? NotifyMessage;

    public static void ShowMessage(string message, MessageType type = MessageType.Info)
    {
        // The event is raised with a null sender, and nothing happens if no handler is subscribed.
        NotifyMessage?.Invoke(null, new NotifyMessageEventArgs(type, message));
    }

    public void LoadThemes()
    {
        // Clearing first means a repeat call replaces the theme instead of stacking copies. The
        // button dictionary is added last, so for duplicate keys its entries win.
        Resources.MergedDictionaries.Clear();

        ResourceDictionary themeColors = new ResourceDictionary
        {
            Source = new Uri("/Styles/MelnoVio-Orange.xaml", UriKind.Relative)
        };

        ResourceDictionary themeButton = new ResourceDictionary
        {
            Source = new Uri("/Styles/MelnoVio.xaml", UriKind.Relative)
        };

        Resources.MergedDictionaries.Add(themeColors);
        Resources.MergedDictionaries.Add(themeButton);
    }
}

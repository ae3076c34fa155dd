/*
 * Saves AppConfiguration as indented JSON in cache.dat next to the executable. The file is
 * encrypted with Windows DPAPI in current-user scope, so only the same user account can decrypt
 * it. Load returns a fresh default configuration when the file is missing or cannot be read,
 * decrypted or parsed. Save and Delete catch every exception and only write it to the console.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace VelmeTo;

public static class AppConfigurationManager
{
    private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache.dat");
    public static AppConfiguration Load()
    {
        if (!File.Exists(FilePath))
        {
            return new AppConfiguration();
        }

        try
        {
            var encryptedBytes = File.ReadAllBytes(FilePath);
            var decryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            var json = Encoding.UTF8.GetString(decryptedBytes);
            // Deserialize returns null when the stored JSON is the literal null, so callers can
            // receive null here.
            return JsonSerializer.Deserialize<AppConfiguration>(json);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Errore durante la lettura di cache.dat: " + ex.Message);
            return new AppConfiguration();
        }
    }

    public static void Save(AppConfiguration config)
    {
        try
        {
            string json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            var bytes = Encoding.UTF8.GetBytes(json);
            var encryptedBytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(FilePath, encryptedBytes);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Errore durante il salvataggio di cache.dat: " + ex.Message);
        }
    }

    public static void Delete()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Errore durante la cancellazione di cache.dat: " + ex.Message);
        }
    }
}

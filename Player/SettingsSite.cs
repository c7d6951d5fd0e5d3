// The settings site's answer for runs and tests: a settings JSON encoded as the game's server does it (zlib, AES, base64, with the
// game's own CompressionUtils and SecurityUtils) or left plain, written where the stand-in server serves the settings URL's path
// (/go for the release URL, /sylatro/go for the development build's).
using System;
using System.IO;

public static class SettingsSite
{
    public static string Encode(string json)
    {
        return Convert.ToBase64String(SecurityUtils.AES_Encrypt(CompressionUtils.ZlibCompress(json)));
    }

    public static void Write(string folder, string json, bool encoded)
    {
        string body = encoded ? Encode(json) : json;
        Directory.CreateDirectory(Path.Combine(folder, "sylatro"));
        File.WriteAllText(Path.Combine(folder, "go"), body);
        File.WriteAllText(Path.Combine(folder, "sylatro", "go"), body);
    }

    // The start's command `site encoded|plain JSONFILE FOLDER`.
    public static void Run(string[] words)
    {
        Write(words[3], File.ReadAllText(words[2]), words[1] != "plain");
        Console.WriteLine("SettingsSite: wrote the " + (words[1] != "plain" ? "encoded" : "plain") + " settings of " + words[2] + " to " + words[3]);
    }
}

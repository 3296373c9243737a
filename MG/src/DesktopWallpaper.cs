/*
 * Sets the Windows desktop wallpaper from an addressable texture. The texture is first saved as a
 * PNG through FileSaveSystem into a folder named after the product under the documents folder. The
 * local callback then hands the written path to the Win32 SystemParametersInfo call. A separate
 * macOS routine builds an osascript command and feeds it to Terminal through standard input.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Debug = UnityEngine.Debug;

public static class DesktopWallpaper
{
    /// <summary>
    /// SPI_SETDESKWALLPAPER selects the wallpaper action, and SPIF_UPDATEINIFILE makes Windows
    /// store the change in the user profile rather than only applying it for the session.
    /// </summary>
    private const int SPI_SETDESKWALLPAPER = 20;
    private const int SPIF_UPDATEINIFILE = 0x01;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int SystemParametersInfo(uint uAction, int uParam, string lpvParam, int fuWinIni);

    public static void SetDesktopWallpaper(AssetReferenceTexture2D texture)
    {
        // This static local function captures no state. SaveImageToDirectory calls it
        // synchronously with the file path, which is empty when the PNG write threw.
        static void onLoaded(string path) 
        {
            try
            {
                SystemParametersInfo(SPI_SETDESKWALLPAPER, 1, path, SPIF_UPDATEINIFILE);
            }
            catch (Exception e)
            {
                Debug.LogError("Desktop Setting Error: \n" + e.Message);
            }
        }
        // An empty fileName makes the PNG take the texture asset's own name.
        FileSaveSystem.SaveImageToDirectory(texture, "", onLoaded, Environment.SpecialFolder.MyDocuments);
    }

    private static void SetMacOS(string pathToWallpaper)
    {
        // Backslashes and double quotes are escaped for the AppleScript string literal, then each
        // single quote becomes '\'' so it survives inside the single-quoted shell argument.
        string escapedPath = pathToWallpaper.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "'\\''");
        RunCommand("osascript -e 'tell application \"Finder\" to set desktop picture to POSIX file \"" + escapedPath + "\"'");
    }
    private static void RunCommand(string command)
    {
        var process = new Process()
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "/System/Applications/Utilities/Terminal.app/Contents/MacOS/Terminal",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                UseShellExecute = false,
            }
        };

        process.Start();
        // The command goes in through standard input, and closing the input signals end of input.
        // WaitForExit then blocks the caller until the process ends.
        process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
        process.StandardInput.Close();
        process.WaitForExit();

        // Standard output is read only after the process has exited.
        Debug.Log(process.StandardOutput.ReadToEnd());
    }
}

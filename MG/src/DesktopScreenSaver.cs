/*
 * Points the current user's Windows screensaver at a given .scr file by running the reg tool
 * twice: once to write the SCRNSAVE.EXE path and once to write the ScreenSaveActive flag. The
 * output of each run is logged. ExecuteCmd starts any program without a window, reads all of its
 * standard output, and waits for it to exit before returning that text.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

public class DesktopScreenSaver
{
    public static void Set(string pathToScr, bool isActive = true, int timeOutMin = 1)
    {
        if (!File.Exists(pathToScr))
        {
            Log.Error(Log.LogType.All, "Screensaver file not found! Please set path to .scr file. Current path: " + pathToScr);
            return;
        }

        // Forward slashes become backslashes because the registry value holds a Windows path, and
        // /f overwrites an existing value without a prompt.
        string command1 = "add \"HKEY_CURRENT_USER\\Control Panel\\Desktop\" /v SCRNSAVE.EXE /t REG_SZ /d \"" + pathToScr.Replace("/", "\\") + "\" /f"; // add screensaver path
        string active = isActive ? "1" : "0";
        string command2 = "add \"HKEY_CURRENT_USER\\Control Panel\\Desktop\" /v ScreenSaveActive /t REG_SZ /d " + active + " /f"; // set screensaver active

        var result = ExecuteReg(command1);
        Log.Info(Log.LogType.Developer, "Add screensaver output: " + result);
        var result2 = ExecuteReg(command2);
        Log.Info(Log.LogType.Developer, "Set screensaver active output: " + result2);
    }

    private static string ExecuteReg(string command)
    {
        return ExecuteCmd("reg", command);
    }

    public static string ExecuteCmd(string application, string command)
    {
        
        ProcessStartInfo processStartInfo = new ProcessStartInfo(application, command)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(),
            StandardOutputEncoding = new UTF8Encoding(),
        };

        Process process = Process.Start(processStartInfo);
        // Reading the output to the end before WaitForExit keeps the child process from stalling
        // on a full output pipe.
        var result = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return result;
    }
}

/*
 * Checks the machine against minimum OS version, CPU frequency, core count and RAM read from
 * SystemInfo. It logs each result and reports success only when all four pass. OS families other
 * than macOS and Windows always pass the OS check.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;


public static class SystemRequirementsCheck
{
    private const float MIN_WIN_OS_VERSION = 7f;
    private const float MIN_MAC_OS_VERSION = 10.15f;
    private const int MIN_CPU_FREQUENCY = 2500; // MHz
    private const int MIN_RAM = 4096; // MB
    private const int MIN_CPU_CORES_COUNT = 4;

    public static bool IsSystemRequirementsMet()
    {
        int cpuFrequency = SystemInfo.processorFrequency;
        int ram = SystemInfo.systemMemorySize;
        int cpuCores = SystemInfo.processorCount;

        var isOsVersionMet = CheckOSVersion();
        var isCPUFrequencyMet = cpuFrequency >= MIN_CPU_FREQUENCY;
        var isCPUCoresCountMet = cpuCores >= MIN_CPU_CORES_COUNT;
        var isRAMMet = ram >= MIN_RAM;
        
        Log.Info(Log.LogType.Developer, 
            $"SystemRequirementsCheck: isOsVersionMet {isOsVersionMet}, " +
            $"isCPUFrequencyMet {isCPUFrequencyMet}," +
            $" isCPUCoresCountMet {isCPUCoresCountMet}, isRAMMet {isRAMMet}");
        return  isOsVersionMet && isCPUFrequencyMet && isCPUCoresCountMet && isRAMMet;
    }

    private static bool CheckOSVersion()
    {
        string osVersionString = SystemInfo.operatingSystem;

        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            // Takes the first number in the OS string; a bare major such as "14" gets ".0"
            // appended because Version.TryParse needs at least two components, giving 14.0, which
            // is at least 10.15.
            Match match = Regex.Match(osVersionString, @"\d+(\.\d+)?");
            Version macVersion;
            if (!match.Success || !Version.TryParse(match.Groups[1].Success ? match.Value : match.Value + ".0", out macVersion))
                return false;
            // Version compares component-wise, so the minimum is major 10, minor 15, and 11.0
            // passes.
            return macVersion >= new Version(MIN_MAC_OS_VERSION.ToString(CultureInfo.InvariantCulture));
        }
        if (SystemInfo.operatingSystemFamily != OperatingSystemFamily.Windows)
            return true;

        // The version is the text between "Windows " and the following "(", e.g. "Windows 10
        // (10.0.0) 64bit" yields "10  ", which parses to 10 because float.Parse allows surrounding
        // spaces.
        int startIndex = osVersionString.IndexOf("Windows ", StringComparison.Ordinal) + "Windows ".Length; 
        int endIndex = osVersionString.IndexOf("(", startIndex, StringComparison.Ordinal); 
        float osVersion = float.Parse(osVersionString.Substring(startIndex, endIndex - startIndex)); 

        return osVersion >= MIN_WIN_OS_VERSION;
    }
    
}

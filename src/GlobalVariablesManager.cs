/*
 * Gives lazy access to the GlobalVariables asset loaded from Resources and manages calibration
 * folders under Application.persistentDataPath. The first call to EnsureCalibrationFolderExists
 * creates one timestamped folder with a numeric suffix and records its path, which
 * GetCalibrationFolderPath then returns. GetLatestCalibrationFolderPath instead scans the disk for
 * the newest matching folder from any run.
 */
using System.IO;
using UnityEngine;

public static class GlobalVariablesManager
{
    private static GlobalVariables instance;
    public static GlobalVariables Instance
    {
        get
        {
            // A failed load leaves instance null, logs with the override so the message prints
            // regardless of debug state, and returns null; the next access tries the load again.
            if (instance == null)
            {
                instance = Resources.Load<GlobalVariables>("GlobalVariables");
                if (instance == null)
                {
                    LogProcessor.Log(nameof(GlobalVariablesManager), "GlobalVariables asset not found! Please create a GlobalVariables asset in a Resources folder.", true);
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Empty until CreateCalibrationFolder runs.
    /// </summary>
    private static string folderPath = "";
    /// <summary>
    /// Set once per session, so later calls reuse the same folder.
    /// </summary>
    private static bool folderCreated = false;

    public static bool IsFolderCreated() => folderCreated;

    public static void MarkFolderCreated() => folderCreated = true;

    public static void EnsureCalibrationFolderExists()
    {
        if (!folderCreated)
        {
            CreateCalibrationFolder();
            MarkFolderCreated();
        }
    }

    private static void CreateCalibrationFolder()
    {
        string folderName = UniversalConstantMembers.CalibrationFolderName;
        string currentDateTime = System.DateTime.Now.ToString(UniversalConstantMembers.CalibrationFileDateFormat);

        int folderSuffix = 1;
        // Builds the folder name, timestamp, underscore and suffix, counting up from 1 until the
        // path is free: if the _1 folder exists, _2 is created.
        do
        {
            string suffix = $"{folderName}{currentDateTime}_{folderSuffix}";
            folderPath = Path.Combine(Application.persistentDataPath, suffix);
            folderSuffix++;
        }
        while (Directory.Exists(folderPath));

        Directory.CreateDirectory(folderPath);
    }

    public static string GetLatestCalibrationFolderPath()
    {
        string latestFolderPath = "";
        string[] folders = Directory.GetDirectories(Application.persistentDataPath);

        foreach (string folder in folders)
        {
            if (folder.Contains(UniversalConstantMembers.CalibrationFolderName))
            {
                System.DateTime creationTime = Directory.GetCreationTime(folder);
                // The first match, or one with a strictly newer creation time, replaces the
                // current pick.
                if (string.IsNullOrEmpty(latestFolderPath) || creationTime > Directory.GetCreationTime(latestFolderPath))
                {
                    latestFolderPath = folder;
                }
                else if (creationTime == Directory.GetCreationTime(latestFolderPath))
                {
                    // The folders have the same creation time, so we need to compare based on the suffix
                    int latestSuffix = GetFolderSuffix(latestFolderPath);
                    int folderSuffix = GetFolderSuffix(folder);

                    if (folderSuffix > latestSuffix)
                    {
                        latestFolderPath = folder;
                    }
                }
            }
        }

        // Empty when no directory path contains the calibration folder name.
        return latestFolderPath;
    }

    /// <summary>
    /// Parses the text after the last underscore: a path ending in _12 gives 12; no underscore or a
    /// non-numeric tail gives 0.
    /// </summary>
    private static int GetFolderSuffix(string folderPath)
    {
        int suffixStart = folderPath.LastIndexOf('_');
        if (suffixStart != -1 && int.TryParse(folderPath.Substring(suffixStart + 1), out int suffix))
        {
            return suffix;
        }
        return 0;
    }

    /// <summary>
    /// Empty until EnsureCalibrationFolderExists has created this session's folder.
    /// </summary>
    public static string GetCalibrationFolderPath()
    {
        return folderPath;
    }
}

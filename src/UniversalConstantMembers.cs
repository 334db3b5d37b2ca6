/*
 * Shared static names for config and sample files, a folder name and a format string, plus two
 * mutable global flags that start false.
 */
using UnityEngine;

public static class UniversalConstantMembers
{
  public static readonly string ConfigFileName = "Config";
  public static readonly string WandFileName = "WandSamples";
  public static readonly string FileFormat = ".json";

  public static readonly string CalibrationFolderName = "FilesCreatedOn";
  public static readonly string CalibrationFileDateFormat = "ddMMMyy";

  public static bool FolderCreated = false;

  public static bool DebugFlag = false;
}

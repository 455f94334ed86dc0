using UnityEngine;
using System.IO;

/// <summary>
/// Level files from an installed patch (the "patch" folder beside the game's data) replace the
/// shipped ones. Nothing in the game downloads a patch; a patch counts as valid when it holds
/// the level map, since the levels it replaces are found through the map.
/// </summary>
public static class Patcher
{
    static string PatchFolder
    {
        get { return Path.Combine(Application.dataPath, "patch"); }
    }

    public static bool IsPatched
    {
        get { return Directory.Exists(PatchFolder); }
    }

    public static bool IsPatchValid
    {
        get { return File.Exists(Path.Combine(PatchFolder, "level_map.txt")); }
    }

    public static MemoryStream getPatchedFileStream(string fileName)
    {
        return new MemoryStream(File.ReadAllBytes(Path.Combine(PatchFolder, fileName)));
    }
}

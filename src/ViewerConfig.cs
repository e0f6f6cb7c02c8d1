/*
 * Scans a root folder recursively, once in the constructor, into an array of model entries sorted
 * by path. Each file goes through ScanFile: Live2D model jsons become entries with their moc path
 * and the motion and sound files below their folder, while Spine skeletons and packages keep just
 * a name and path. currentModel is assigned by the caller; OpenLpkOrWpk reads the package at its
 * mocFile, and progress and unpacking work on that loaded package, so it must be opened before
 * UnpackSubPackger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public enum Live2DViewerConfigChangeType
{
    ConfigFileNameChanged
}

/// <summary>
/// One model found under the root folder. Spine skeletons and packages set only name and mocFile.
/// </summary>
public class Live2DModelConfig
{
    public string name;
    public string mocFile;
    public string modelJsonFile;
    // Relative to the model json's folder with '/' separators, e.g. "motions/idle.mtn".
    public string[] motionFiles;
    public string[] soundFiles;
}

/// <summary>
/// The models under a root folder: Live2D model jsons, Spine skeletons and lpk/wpk packages, sorted
/// by path. Every path is absolute.
/// </summary>
public class ViewerConfig
{
    public string rootFolder;
    public Live2DModelConfig[] modelConfigs;
    public Live2DModelConfig currentModel;
    public LpkUnpaker3 lpkLoader2;

    public ViewerConfig(string rootFolder)
    {
        // Made absolute and stripped of a trailing separator, so "models/" becomes ".../models"
        // and the folder-plus-separator prefix tests match.
        this.rootFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootFolder));
        string[] files = Directory.GetFiles(this.rootFolder, "*", SearchOption.AllDirectories);
        // Ordinal order is the same on every machine, keeping each model's index in modelConfigs
        // stable.
        Array.Sort(files, StringComparer.Ordinal);
        List<Live2DModelConfig> models = new List<Live2DModelConfig>();
        foreach (string file in files)
        {
            Live2DModelConfig model = ScanFile(file, files);
            if (model != null) models.Add(model);
        }
        modelConfigs = models.ToArray();
    }

    public void OpenLpkOrWpk()
    {
        // Read at once, so the progress is 1 when this returns.
        lpkLoader2 = new LpkUnpaker3(currentModel.mocFile);
    }

    public float GetLpkLoderProces()
    {
        // 0 until a package has been opened.
        return lpkLoader2 == null ? 0f : lpkLoader2.progress;
    }

    public void UnpackSubPackger(string entry, string outputFolder)
    {
        lpkLoader2.Unpack(entry, outputFolder);
    }

    private static Live2DModelConfig ScanFile(string file, string[] files)
    {
        // Model jsons are tested first, since ".model.json" also ends in ".json" and would
        // otherwise be checked as a Spine skeleton.
        string suffix = Suffix(file, ".model.json", ".model3.json");
        if (suffix != null)
        {
            return ScanLive2D(file, suffix, files);
        }
        // A .json counts only when its "skeleton" object has "spine" (the Spine version).
        suffix = Suffix(file, ".skel", ".skel.bytes", ".lpk", ".wpk", ".json");
        // A .json that fails to parse gives null from ParseObject and is skipped like any other
        // file.
        if (suffix == null || (suffix == ".json" && (ParseObject(file)?["skeleton"] as JObject)?["spine"] == null))
        {
            return null;
        }
        // The matched suffix is cut off whole: "hero.skel.bytes" becomes "hero".
        return new Live2DModelConfig { name = NameLess(file, suffix), mocFile = file };
    }

    private static Live2DModelConfig ScanLive2D(string file, string suffix, string[] files)
    {
        JObject json = ParseObject(file);
        JToken moc = suffix == ".model.json" ? json?["model"] : (json?["FileReferences"] as JObject)?["Moc"];
        string mocName = (moc as JValue)?.Value as string;
        if (mocName == null)
        {
            return null;
        }
        string folder = Path.GetDirectoryName(file);
        return new Live2DModelConfig
        {
            name = NameLess(file, suffix),
            mocFile = Path.GetFullPath(Path.Combine(folder, mocName)),
            modelJsonFile = file,
            motionFiles = FilesUnder(folder, files, ".mtn", ".motion3.json"),
            soundFiles = FilesUnder(folder, files, ".mp3", ".wav"),
        };
    }

    private static string[] FilesUnder(string folder, string[] files, params string[] suffixes)
    {
        return files
            .Where(f => f.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && Suffix(f, suffixes) != null)
            .Select(f => Path.GetRelativePath(folder, f).Replace(Path.DirectorySeparatorChar, '/'))
            .ToArray();
    }

    private static string Suffix(string file, params string[] suffixes)
    {
        // The first suffix that matches, ignoring case: "Idle.MTN" matches ".mtn".
        return suffixes.FirstOrDefault(s => file.EndsWith(s, StringComparison.OrdinalIgnoreCase));
    }

    private static string NameLess(string file, string suffix)
    {
        string name = Path.GetFileName(file);
        return name.Substring(0, name.Length - suffix.Length);
    }

    private static JObject ParseObject(string file)
    {
        try
        {
            // Text that is not a JSON object gives null; a failure to read the file still throws.
            return JObject.Parse(File.ReadAllText(file));
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

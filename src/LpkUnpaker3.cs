using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// An lpk/wpk package, read as a zip archive. Its entries are the model jsons inside; an entry's
/// files are those under the entry's folder in the archive.
/// </summary>
public class LpkUnpaker3
{
    public string path;
    // Archive path of each model json -> its text.
    public Dictionary<string, string> entries = new Dictionary<string, string>();
    public bool isLpkCollection;
    public float progress;

    public LpkUnpaker3(string path)
    {
        this.path = path;
        using (ZipArchive zip = ZipFile.OpenRead(path))
        {
            foreach (ZipArchiveEntry e in zip.Entries)
            {
                if (e.FullName.EndsWith(".model.json", StringComparison.OrdinalIgnoreCase)
                    || e.FullName.EndsWith(".model3.json", StringComparison.OrdinalIgnoreCase))
                {
                    using (StreamReader reader = new StreamReader(e.Open()))
                    {
                        entries[e.FullName] = reader.ReadToEnd();
                    }
                }
            }
        }
        isLpkCollection = entries.Count > 1;
        progress = 1f;
    }

    /// <summary>
    /// The bytes of the files under the entry's folder, keyed by archive path ("a/sounds/x.mp3").
    /// </summary>
    public Dictionary<string, byte[]> GetEntryFiles(string entry)
    {
        Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        using (ZipArchive zip = ZipFile.OpenRead(path))
        {
            foreach (ZipArchiveEntry e in FilesUnder(zip, entry))
            {
                using (Stream s = e.Open())
                using (MemoryStream ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    files[e.FullName] = ms.ToArray();
                }
            }
        }
        return files;
    }

    /// <summary>
    /// Writes the files under the entry's folder into outputFolder, keeping their paths below it.
    /// </summary>
    public void Unpack(string entry, string outputFolder)
    {
        int folderLength = Folder(entry).Length;
        using (ZipArchive zip = ZipFile.OpenRead(path))
        {
            foreach (ZipArchiveEntry e in FilesUnder(zip, entry))
            {
                string target = Path.Combine(outputFolder, e.FullName.Substring(folderLength));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                e.ExtractToFile(target, true);
            }
        }
    }

    // "a/b/model.json" -> "a/b/"; an entry at the top -> "".
    private static string Folder(string entry)
    {
        return entry.Substring(0, entry.LastIndexOf('/') + 1);
    }

    private static List<ZipArchiveEntry> FilesUnder(ZipArchive zip, string entry)
    {
        string folder = Folder(entry);
        return zip.Entries.Where(e => e.FullName.StartsWith(folder, StringComparison.Ordinal) && !e.FullName.EndsWith("/")).ToList();
    }
}

/*
 * Parses a Live2D model json once and keeps only its motions object, with model3 recording which
 * layout matched so the getters pick the capitalized keys. A null or invalid json leaves motions
 * null, so every getter returns null or 0 instead of throwing.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The motions of a Live2D model json: "motions": {group: [{"file", "sound", "text"}]}, or in a
/// model3 json "FileReferences": {"Motions": {group: [{"File", "Sound", "Text"}]}}. Missing parts
/// give null or 0.
/// </summary>
public class ModelSettingJson
{
    private JObject motions;
    private bool model3;

    public ModelSettingJson(string json)
    {
        JObject root = null;
        try
        {
            if (json != null) root = JObject.Parse(json);
        }
        catch (JsonException)
        {
        }
        motions = root?["motions"] as JObject;
        if (motions == null)
        {
            motions = (root?["FileReferences"] as JObject)?["Motions"] as JObject;
            model3 = true;
        }
    }

    public string[] GetMotionGroupNames()
    {
        return motions?.Properties().Select(p => p.Name).ToArray();
    }

    public int GetMotionNum_InGroupX(string group)
    {
        return Group(group)?.Count ?? 0;
    }

    public string GetMotionFile(string group, int i)
    {
        return Get(group, i, model3 ? "File" : "file");
    }

    public string GetMotionSound(string group, int i)
    {
        return Get(group, i, model3 ? "Sound" : "sound");
    }

    public string GetMotionText(string group, int i)
    {
        return Get(group, i, model3 ? "Text" : "text");
    }

    private JArray Group(string group)
    {
        return group == null ? null : motions?[group] as JArray;
    }

    private string Get(string group, int i, string key)
    {
        JArray items = Group(group);
        // A missing group or an index outside 0..Count-1 gives null.
        if (items == null || i < 0 || i >= items.Count) return null;
        // A non-string value, such as a number or a nested object, also gives null.
        return ((items[i] as JObject)?[key] as JValue)?.Value as string;
    }
}

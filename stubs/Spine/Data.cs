// Stand-in for the Spine runtime (spine-csharp): skeleton data read from JSON, skins, animations, lists, the binary header and atlas text.
#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30
#elif SPINE34
namespace Spine34
#elif SPINE35
namespace Spine35
#elif SPINE36
namespace Spine36
#elif SPINE37
namespace Spine37
#elif SPINE38
namespace Spine
#elif SPINE40
namespace Spine40
#elif SPINE41
namespace Spine41
#elif SPINE42
namespace Spine42
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[4];
        public int Count;

        public void Add(T item)
        {
            if (Count == Items.Length)
            {
                Array.Resize(ref Items, Count * 2);
            }
            Items[Count++] = item;
        }

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        public bool Contains(T item)
        {
            return Array.IndexOf(Items, item, 0, Count) >= 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Json
    {
        // Objects become Dictionary<string, object>, arrays List<object>, numbers long or double.
        public static object Deserialize(TextReader text)
        {
            return ToObject(Parse(text));
        }

        internal static JToken Parse(TextReader text)
        {
            // Keeps date-like strings (e.g. a hash) as strings.
            var reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var map = new Dictionary<string, object>();
                    foreach (var p in ((JObject)token).Properties())
                    {
                        map[p.Name] = ToObject(p.Value);
                    }
                    return map;
                case JTokenType.Array:
                    return token.Select(ToObject).ToList();
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    public static class SkeletonBinary
    {
        // 4.x: an 8-byte hash, then the version string; 3.x: a hash string, then the version string.
        public static string GetVersionString(Stream input)
        {
            var buffer = new MemoryStream();
            input.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            int pos = 8;
            string version = bytes.Length > 8 ? ReadString(bytes, ref pos) : null;
            if (!StartsWithDigit(version))
            {
                pos = 0;
                ReadString(bytes, ref pos);
                version = ReadString(bytes, ref pos);
            }
            if (!StartsWithDigit(version))
            {
                throw new ArgumentException("No Spine binary skeleton header (hash and version) found.");
            }
            return version;
        }

        static bool StartsWithDigit(string s)
        {
            return !string.IsNullOrEmpty(s) && char.IsDigit(s[0]);
        }

        // A varint (7 bits a byte, low first) holding length + 1, 0 for null, then UTF-8 bytes.
        static string ReadString(byte[] bytes, ref int pos)
        {
            int length = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (pos >= bytes.Length || shift > 28)
                {
                    return null;
                }
                int b = bytes[pos++];
                length |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            if (length == 0 || length - 1 > bytes.Length - pos)
            {
                return null;
            }
            string s = Encoding.UTF8.GetString(bytes, pos, length - 1);
            pos += length - 1;
            return s;
        }
    }

    public class SkeletonData
    {
        public string Version { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public ExposedList<SlotData> Slots { get; } = new ExposedList<SlotData>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public Skin DefaultSkin { get; private set; }
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
#if SPINE21
        public List<string> anims = new List<string>();
        public List<string> skins2 = new List<string>();
#endif

        public Skin FindSkin(string skinName)
        {
            return Skins.FirstOrDefault(s => s.Name == skinName);
        }

        public Animation FindAnimation(string animationName)
        {
            return Animations.FirstOrDefault(a => a.Name == animationName);
        }

        internal static SkeletonData ReadJson(string text)
        {
            var root = (JObject)Json.Parse(new StringReader(text));
            var data = new SkeletonData();
            if (root["skeleton"] is JObject skeleton)
            {
                data.Version = (string)skeleton["spine"];
                data.Width = (float?)skeleton["width"] ?? 0;
                data.Height = (float?)skeleton["height"] ?? 0;
#if SPINE21
                // 2.1 gives only the size; its origin sits at the bottom centre.
                data.X = -data.Width / 2;
#else
                data.X = (float?)skeleton["x"] ?? 0;
                data.Y = (float?)skeleton["y"] ?? 0;
#endif
            }
            foreach (var slot in root["slots"] ?? new JArray())
            {
                string color = (string)slot["color"];
                float alpha = color != null && color.Length >= 8 ? Convert.ToInt32(color.Substring(6, 2), 16) / 255f : 1f;
                data.Slots.Add(new SlotData(data.Slots.Count, (string)slot["name"], (string)slot["attachment"], alpha));
            }
            // 3.8 and later: an array of {name, attachments}; earlier: an object name -> attachments.
            var skins = root["skins"];
            if (skins is JArray)
            {
                foreach (var skin in skins)
                {
                    data.ReadSkin((string)skin["name"], skin["attachments"] as JObject);
                }
            }
            else if (skins is JObject)
            {
                foreach (var skin in ((JObject)skins).Properties())
                {
                    data.ReadSkin(skin.Name, skin.Value as JObject);
                }
            }
            if (root["animations"] is JObject animations)
            {
                foreach (var animation in animations.Properties())
                {
                    float duration = ((JContainer)animation.Value).Descendants().OfType<JProperty>()
                        .Where(p => p.Name == "time" && (p.Value.Type == JTokenType.Float || p.Value.Type == JTokenType.Integer))
                        .Select(p => (float)p.Value).DefaultIfEmpty(0).Max();
                    data.Animations.Add(new Animation(animation.Name, duration));
                }
            }
#if SPINE21
            data.anims = data.Animations.Select(a => a.Name).ToList();
            data.skins2 = data.Skins.Select(s => s.Name).ToList();
#endif
            return data;
        }

        void ReadSkin(string name, JObject attachments)
        {
            var skin = new Skin(name);
            foreach (var slot in attachments?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var slotData = Slots.FirstOrDefault(s => s.Name == slot.Name);
                if (slotData == null)
                {
                    throw new Exception("Slot not found: " + slot.Name);
                }
                foreach (var attachment in ((JObject)slot.Value).Properties())
                {
                    skin.attachments[(slotData.Index, attachment.Name)] = (string)attachment.Value["name"] ?? attachment.Name;
                }
            }
            Skins.Add(skin);
            if (name == "default")
            {
                DefaultSkin = skin;
            }
        }
    }

    public class SlotData
    {
        public int Index { get; }
        public string Name { get; }
        // Setup pose: the attachment's name in the skins and the alpha.
        public string AttachmentName { get; }
        public float A { get; }

        internal SlotData(int index, string name, string attachmentName, float a)
        {
            Index = index;
            Name = name;
            AttachmentName = attachmentName;
            A = a;
        }
    }

    public class Skin
    {
        // (slot index, name in the skin) -> the attachment's own name.
        internal readonly Dictionary<(int, string), string> attachments = new Dictionary<(int, string), string>();

        public string Name { get; }

        public Skin(string name)
        {
            Name = name;
        }

        public void AddSkin(Skin skin)
        {
            foreach (var entry in skin.attachments)
            {
                attachments[entry.Key] = entry.Value;
            }
        }

        public void Clear()
        {
            attachments.Clear();
        }

        internal string GetAttachment(int slotIndex, string name)
        {
            return attachments.TryGetValue((slotIndex, name), out var attachment) ? attachment : null;
        }
    }

    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }

        internal Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }
    }

    // Atlas text: a page opens a block (at the start or after a blank line) with its image file name;
    // the key lines ("size: 512,256" before 4.0, "size:512,256" after) and regions that follow don't matter here.
    internal static class AtlasPages
    {
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".webp", ".tga", ".bmp" };

        public static List<string> Parse(string text)
        {
            var pages = new List<string>();
            bool blockStart = true;
            foreach (string raw in text.Replace("\r", "").Split('\n'))
            {
                string line = raw.Trim();
                if (blockStart && ImageExtensions.Any(e => line.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                {
                    pages.Add(line);
                }
                blockStart = line.Length == 0;
            }
            return pages;
        }
    }
}

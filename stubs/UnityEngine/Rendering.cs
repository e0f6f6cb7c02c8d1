// Stand-in for the Unity engine (UnityEngine): Camera, meshes, renderers, materials, shaders, textures and sprites.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first active, enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in Player.components)
                {
                    if (c is Camera cam && cam.enabled && cam.gameObject.activeInHierarchy && cam.tag == "MainCamera") return cam;
                }
                return null;
            }
        }

        [field: SerializeField]
        public bool orthographic { get; set; }

        [field: SerializeField]
        public float orthographicSize { get; set; } = 5;

        public float aspect => (float)Screen.width / Screen.height;

        // The orthographic projection (perspective is not modelled).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Camera rotation is ignored here; Unity maps the point through the camera's full
            // transform.
            Vector3 d = position - transform.position;
            return new Vector3(d.x / (2 * orthographicSize * aspect) + 0.5f, d.y / (2 * orthographicSize) + 0.5f, d.z);
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        [field: SerializeField]
        public Mesh mesh { get; set; }

        /// <summary>
        /// Unity's mesh getter gives the filter its own copy, but here mesh and sharedMesh are one
        /// object.
        /// </summary>
        public Mesh sharedMesh
        {
            get { return mesh; }
            set { mesh = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material[] stored = new Material[0];

        // The MeshFilter's mesh bounds through this transform's position and lossy scale.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 s = transform.lossyScale, size = mesh.bounds.size;
                return new Bounds(transform.position + Vector3.Scale(s, mesh.bounds.center),
                    new Vector3(Math.Abs(s.x * size.x), Math.Abs(s.y * size.y), Math.Abs(s.z * size.z)));
            }
        }

        // Each get hands out new copies; set stores the array.
        public Material[] materials
        {
            // Unity keeps the copies it makes as the renderer's materials; here they are never
            // stored, so edits to them do not reach the renderer.
            get { return Array.ConvertAll(stored, m => m == null ? null : new Material(m)); }
            set { stored = value; }
        }

        public Material[] sharedMaterials
        {
            get { return stored; }
            set { stored = value; }
        }

        public Material material
        {
            get { return stored.Length > 0 && stored[0] != null ? new Material(stored[0]) : null; }
            set { stored = new[] { value }; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        // One instance a name, made on first request.
        public static Shader Find(string name)
        {
            // Any name yields a shader here, while Unity's Find returns null for an unknown one.
            if (!found.TryGetValue(name, out Shader shader)) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            name = source.name;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        internal Texture()
        {
        }

        public int width { get; internal set; }

        public int height { get; internal set; }
    }

    public enum TextureFormat
    {
        RGBA32,
        ARGB32
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        private static readonly byte[] pngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // Takes width and height from a PNG's IHDR chunk (big-endian at bytes 16..23); pixels are not decoded.
        // Null data throws, as in Unity.
        public bool LoadImage(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // Only PNG is accepted; JPG data, which Unity also loads, returns false.
            if (data.Length < 24) return false;
            for (int i = 0; i < pngSignature.Length; i++)
            {
                if (data[i] != pngSignature[i]) return false;
            }
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }
}

// Stand-in for the Spine runtime (spine-unity): SkeletonDataAsset, atlas assets, SkeletonAnimation, SkeletonGraphic and skin utilities.
#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30.Unity
#elif SPINE34
namespace Spine34.Unity
#elif SPINE35
namespace Spine35.Unity
#elif SPINE36
namespace Spine36.Unity
#elif SPINE37
namespace Spine37.Unity
#elif SPINE38
namespace Spine.Unity
#elif SPINE40
namespace Spine40.Unity
#elif SPINE41
namespace Spine41.Unity
#elif SPINE42
namespace Spine42.Unity
#endif
{
    using System;
    using System.IO;
    using System.Linq;
    using UnityEngine;
#if SPINE37 || SPINE38 || SPINE40 || SPINE41 || SPINE42
    using AtlasAssetType = AtlasAssetBase;

    public class AtlasAssetBase : UnityEngine.Object
    {
        public Material[] materials;

        public Material PrimaryMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
        }
    }

    public class SpineAtlasAsset : AtlasAssetBase
    {
        public TextAsset atlasFile;

        // One material a page: a copy of materialPropertySource showing that page's texture.
        public static SpineAtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures,
            Material materialPropertySource, bool initialize
#if SPINE41
            , Action<Material> onMaterialCreated
#endif
            )
        {
            var asset = new SpineAtlasAsset { atlasFile = atlasText };
            asset.materials = PageMaterials.Create(atlasText, textures, () => new Material(materialPropertySource));
#if SPINE41
            foreach (var material in asset.materials)
            {
                onMaterialCreated?.Invoke(material);
            }
#endif
            return asset;
        }
    }
#else
    using AtlasAssetType = AtlasAsset;

    public class AtlasAsset : UnityEngine.Object
    {
        public TextAsset atlasFile;
        public Material[] materials;

        // One material a page showing that page's texture.
        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures,
#if SPINE36
            Material materialPropertySource,
#else
            Shader shader,
#endif
            bool initialize)
        {
            var asset = new AtlasAsset { atlasFile = atlasText };
#if SPINE36
            asset.materials = PageMaterials.Create(atlasText, textures, () => new Material(materialPropertySource));
#else
            asset.materials = PageMaterials.Create(atlasText, textures, () => new Material(shader));
#endif
            return asset;
        }
    }
#endif

    internal static class PageMaterials
    {
        public static Material[] Create(TextAsset atlasText, Texture2D[] textures, Func<Material> newMaterial)
        {
            return AtlasPages.Parse(atlasText.text).Select(page =>
            {
                string textureName = page.Substring(0, page.LastIndexOf('.'));
                var material = newMaterial();
                material.name = textureName;
                material.mainTexture = textures.FirstOrDefault(t => t.name == textureName);
                return material;
            }).ToArray();
        }
    }

    public class SkeletonDataAsset : UnityEngine.Object
    {
        // The raw bytes of the skeleton file, set before the data is read.
        public static byte[] pachedBytes;
        public AtlasAssetType[] atlasAssets;
        public TextAsset skeletonJSON;
        public float scale = 0.01f;
        SkeletonData skeletonData;

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAssetType atlasAsset,
            bool initialize, float scale)
        {
            var asset = new SkeletonDataAsset
            {
                skeletonJSON = skeletonDataFile,
                atlasAssets = new[] { atlasAsset },
                scale = scale,
            };
            if (initialize)
            {
                asset.GetSkeletonData(false);
            }
            return asset;
        }

        // Read once. A file named "*.skel" is binary: only its header is read.
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null)
            {
                if (skeletonJSON.name != null && skeletonJSON.name.EndsWith(".skel"))
                {
                    string version;
                    using (var input = new MemoryStream(pachedBytes ?? skeletonJSON.bytes))
                    {
                        version = SkeletonBinary.GetVersionString(input);
                    }
                    throw new Exception("Binary skeleton data (Spine " + version
                        + ") is not decoded by this stand-in: use the JSON export.");
                }
                skeletonData = SkeletonData.ReadJson(skeletonJSON.text);
            }
            return skeletonData;
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool loop;
        public float timeScale = 1;
        public Skeleton skeleton;
        public AnimationState state;
        // The name last set, played again when the skeleton is rebuilt.
        string animationName;

#if !SPINE21
        public Skeleton Skeleton
        {
            get { return skeleton; }
        }

        public AnimationState AnimationState
        {
            get { return state; }
        }
#endif
#if SPINE42
        public SkeletonDataAsset SkeletonDataAsset
        {
            get { return skeletonDataAsset; }
        }
#endif

        // Track 0's animation; "" or null clears the track, the current name again changes nothing.
        public string AnimationName
        {
            get { return state?.GetCurrent(0)?.Animation.Name; }
            set
            {
                animationName = value;
                if (state == null || value == AnimationName)
                {
                    return;
                }
                if (string.IsNullOrEmpty(value))
                {
                    state.ClearTrack(0);
                }
                else
                {
                    state.SetAnimation(0, value, loop);
                }
            }
        }

        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
        {
            var go = new GameObject("New Spine GameObject");
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var animation = go.AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = skeletonDataAsset;
#if SPINE21
            animation.Reset();
#else
            animation.Initialize(false);
#endif
            return animation;
        }

#if SPINE21
        public void Reset()
        {
            Build();
        }
#else
        public void Initialize(bool overwrite)
        {
            if (overwrite || skeleton == null)
            {
                Build();
            }
        }
#endif

        void Build()
        {
            var data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            if (data.DefaultSkin != null)
            {
                skeleton.SetSkin(data.DefaultSkin);
            }
            state = new AnimationState(new AnimationStateData(data));
            if (!string.IsNullOrEmpty(animationName) && data.FindAnimation(animationName) != null)
            {
                state.SetAnimation(0, animationName, loop);
            }
            GetComponent<MeshRenderer>().materials = skeletonDataAsset.atlasAssets.SelectMany(a => a.materials).ToArray();
            float s = skeletonDataAsset.scale;
            var center = new Vector3((data.X + data.Width / 2) * s, (data.Y + data.Height / 2) * s, 0);
            GetComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(center, new Vector3(data.Width * s, data.Height * s, 0)) };
        }

        void Update()
        {
            if (state != null)
            {
                state.Update(Time.deltaTime * timeScale);
                state.Apply(skeleton);
            }
        }
    }

#if SPINE42
    public class SkeletonGraphic : MonoBehaviour
    {
        public enum LayoutMode
        {
            None,
            FitInParent,
        }

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public LayoutMode layoutScaleMode;

        public Skeleton Skeleton { get; private set; }

        void Start()
        {
            Skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName))
            {
                Skeleton.SetSkin(initialSkinName);
            }
            Skeleton.SetSlotsToSetupPose();
        }
    }

    namespace AttachmentTools
    {
        public static class AtlasUtilities
        {
            // A new skin with the same attachments, and a new material showing a new texture.
            public static Skin GetRepackedSkin(Skin o, string newName, Material materialPropertySource, out Material outputMaterial,
                out Texture2D outputTexture, int maxAtlasSize, int padding, TextureFormat textureFormat, bool mipmaps,
                bool useOriginalNonrenderables, bool clearCache)
            {
                var skin = new Skin(newName);
                skin.AddSkin(o);
                outputTexture = new Texture2D(maxAtlasSize, maxAtlasSize, textureFormat, mipmaps) { name = newName + "_Texture" };
                outputMaterial = new Material(materialPropertySource) { name = newName + "_Material", mainTexture = outputTexture };
                return skin;
            }

            // The stand-in keeps no cache of repacked textures.
            public static void ClearCache()
            {
            }
        }
    }
#elif SPINE36 || SPINE37
    namespace Modules.AttachmentTools
    {
        public static class SkinUtilities
        {
            public static void Append(Skin destination, Skin source)
            {
                destination.AddSkin(source);
            }
        }
    }
#endif
}

/*
 * Loads a Spine skeleton, its atlas and its PNG pages, works out the Spine version from the
 * skeleton data, and hands everything to a runtime object for that version, which builds the
 * animation under this transform. The path overload of LoadSpine reads the files and starts the
 * coroutine overload. The coroutine clears the previous load, checks the skeleton, decodes the
 * page textures, lets SwitchSpineCtrl pick a runtime, waits for it, then copies its name lists and
 * raises onSkelAnimLoaded. The public version field is shared state: IsSpineSkeletonFile sets it,
 * the runtime switch reads it, and failures write or append error text to it. The remaining
 * methods forward size, speed, rotation, skin, animation and shader choices to curControl, and
 * play sound files found next to the skeleton, caching each clip by path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Animation = Spine.Animation;

public class SpineCreateControl : MonoSingleton<SpineCreateControl>
{
    #region 变量

    /// <summary>
    /// When set, Start loads testPath at startup.
    /// </summary>
    public bool isTest;
    /// <summary>
    /// Raised after a successful load, and also when the path overload of LoadSpine gives up on an
    /// empty skeleton path or a missing atlas; the coroutine's own early exits do not raise it.
    /// </summary>
    public Action onSkelAnimLoaded;
    /// <summary>
    /// Passed to every runtime on load; SelectShader replaces its shader.
    /// </summary>
    public Material material;
    public Shader[] shaders;
    public ExposedList<Animation> anims;
    public ExposedList<Skin> skins;
    /// <summary>
    /// These three lists are copied from curControl by UpdateAnimState once a load finishes.
    /// </summary>
    public List<string> anims2;
    public List<string> skins2;
    public List<string> slotNames;

    private SkeletonAnimation spineAnimation;
    public string testPath = @"D:\tempData\spine-converter\mix and match\mix-and-match-pma.json";
    private int animIndex;
    private int skinIndex;
    private int shaderIndex;
    private float animSizeScal = 1f;
    private float animSpeedScal = 1f;
    /// <summary>
    /// One texture per atlas page, in atlas order; Init2 destroys them and sets this to null before
    /// each new load.
    /// </summary>
    public Texture2D[] textures2;

    /// <summary>
    /// Set to 0.1 when the coroutine starts and to 1 only when it completes, so a failed load
    /// leaves it at 0.1.
    /// </summary>
    public float process; //0-1 表示加载的进度

    /// <summary>
    /// PlaySound looks for sound files in this path's folder.
    /// </summary>
    public string curSkelPath;
    /// <summary>
    /// Null while no runtime matched the version or the runtime threw during load.
    /// </summary>
    public SpineControlBase curControl;

    /// <summary>
    /// One runtime object per supported version, each created on first use and kept for later
    /// loads.
    /// </summary>
    private SpineCreateControl21 SpineCreateControl21;
    private SpineCreateControl30 SpineCreateControl30;
    private SpineCreateControl34 SpineCreateControl34;
    private SpineCreateControl35 SpineCreateControl35;
    private SpineCreateControl36 SpineCreateControl36;
    private SpineCreateControl37 SpineCreateControl37;
    private SpineCreateControl38 SpineCreateControl38;
    private SpineCreateControl40 SpineCreateControl40;
    private SpineCreateControl41 SpineCreateControl41;
    private SpineCreateControl42 SpineCreateControl42;


    #endregion

    #region Unity回调

    private void Start()
    {
        if (isTest) LoadSpine(testPath, null, null);
    }

    /// <summary>
    /// Hides every child and the current runtime's animation object, unless that object is this
    /// transform, then frees the previous page textures, so the old skeleton is gone before the new
    /// one is built.
    /// </summary>
    public void Init2()
    {
        //隐藏旧的spine
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        if (curControl != null)
        {
            Transform tf = curControl.GetSpineAnimTransform();
            if (tf != transform)
                tf.gameObject.SetActive(false);
        }

        DestroyTextures();
    }

    /// <summary>
    /// Two extensions are stripped to find the atlas, e.g. "hero.skel.bytes" gives "hero", then
    /// "hero.atlas" is tried and, failing that, "hero.atlas.txt".
    /// </summary>
    public void LoadSpine(string skelFile, string atlasFile, string[] pngFiles)
    {
        if (string.IsNullOrEmpty(skelFile))
        {
            Debug.Log("LoadTheSpineProgress1__" + skelFile + "is not avalible!");
            version = "When loading spine:\"  " + skelFile + "is not avalible!";
            if (onSkelAnimLoaded != null) onSkelAnimLoaded();
            return;
        }

        curSkelPath = skelFile;
        byte[] bytes_Skel = File.ReadAllBytes(skelFile);
        var rootPath = Path.GetDirectoryName(skelFile);
        var fileName = Path.GetFileNameWithoutExtension(skelFile);
        fileName = Path.GetFileNameWithoutExtension(fileName);
        var atlasPath = Path.Combine(rootPath, fileName) + ".atlas";
        if (!File.Exists(atlasPath)) atlasPath = atlasPath + ".txt";
        if (!File.Exists(atlasPath))
        {
            version = "When loading spine:\" " + Path.GetFileName(atlasPath) + "\" file can't find !";
            if (onSkelAnimLoaded != null) onSkelAnimLoaded();
            return;
        }

        // If the atlas does not start with a blank line, one is prepended to both the line array
        // and the text passed on, so the atlas text handed to the coroutine always begins with an
        // empty line.
        TextAsset atlasText = new TextAsset(File.ReadAllText(atlasPath, Encoding.UTF8));
        string[] lines = atlasText.text.Replace("\r", "").Split('\n');
        List<string> pages = new List<string>();
        if (lines[0].Trim() != "")
        {
            List<string> lsLines = new List<string>(lines);
            lsLines.Insert(0, "");
            lines = lsLines.ToArray();
            atlasText = new TextAsset(File.ReadAllText(atlasPath, Encoding.UTF8).Insert(0, "\n"));
        }

        // Page names are lines ending in ".png"; the last array element is skipped, which after a
        // trailing newline is the empty string.
        for (int i = 0; i < lines.Length - 1; i++)
        {
            string line = lines[i].Trim();
            if (line.EndsWith(".png")) pages.Add(line);
        }

        // Slots follow the page order; a page missing on disk leaves a null entry.
        byte[][] pngs = new byte[pages.Count][];
        for (int i = 0; i < pages.Count; i++)
        {
            var path = Path.Combine(rootPath, pages[i]);
            if (File.Exists(path)) pngs[i] = File.ReadAllBytes(path);
        }

        // Stops any earlier load still waiting in the coroutine before the new one starts.
        StopAllCoroutines();
        StartCoroutine(LoadSpine(bytes_Skel, atlasText.text, pngs));
    }

    /// <summary>
    /// The page list is rebuilt from the atlas text, so pngs must hold at least one entry per page,
    /// in the same order.
    /// </summary>
    public IEnumerator LoadSpine(byte[] bytes_Skel, string atlas, byte[][] pngs)
    {
        Init2();
        process = 0.1f;
        // Also sets version; a null result means the version could not be read.
        TextAsset skeletonJson = IsSpineSkeletonFile(bytes_Skel);

        if (!skeletonJson)
        {
            version += " failed!";
            yield break;
        }

        // This exit and the one below do not raise onSkelAnimLoaded.
        if (string.IsNullOrEmpty(atlas))
        {
            yield break;
        }

        TextAsset atlasText = new TextAsset(atlas);
        string[] lines = atlasText.text.Replace("\r", "").Split('\n');
        List<string> pages = new List<string>();
        for (int i = 0; i < lines.Length - 1; i++)
        {
            string line = lines[i].Trim();
            if (line.EndsWith(".png")) pages.Add(line);
        }

        if (pngs == null)
        {
            yield break;
        }

        // Each texture is named after its page with ".png" removed, e.g. "hero2.png" becomes
        // "hero2".
        textures2 = new Texture2D[pages.Count];
        for (int i = 0; i < pages.Count; i++)
        {
            textures2[i] = BytesToTexture2D(pngs[i]);
            textures2[i].name = pages[i].Replace(".png", "");
        }


        SwitchSpineCtrl(bytes_Skel, atlasText, skeletonJson);

        if (curControl != null)
            curControl.GetSpineAnimTransform().gameObject.SetActive(true);

        // A load that no runtime took, or that failed, ends here with the message in version.
        if (curControl == null) yield break;
        // Waits a frame at a time until the runtime sets its loading flag.
        while (!curControl.loading)
            yield return null;

        UpdateAnimState();

        if (onSkelAnimLoaded != null) onSkelAnimLoaded();
        process = 1;
    }

    /// <summary>
    /// Decodes the bytes as UTF-8 and tries a Newtonsoft parse. On success the data is JSON and the
    /// version comes from its "skeleton" object; on failure it is treated as binary, the asset is
    /// named "1.skel", and the version is read from the binary header. Returns null when no version
    /// was found.
    /// </summary>
    public TextAsset IsSpineSkeletonFile(byte[] bytes_Skel)
    {
        if (bytes_Skel == null) return null;
        TextAsset skeletonJson = new TextAsset();
        String js = Encoding.UTF8.GetString(bytes_Skel);
        try
        {
            JsonConvert.DeserializeObject(js);
            skeletonJson = new TextAsset(js);
            version = GetVersion(skeletonJson.text, null);
        }
        catch
        {
            skeletonJson = new TextAsset(js);
            skeletonJson.name = "1" + ".skel";
            Debug.Log("skeletonJson.name:-----" + skeletonJson.name + " ");
            version = GetVersion(null, bytes_Skel);
        }

        if (version == null) return null;
        return skeletonJson;
    }

    /// <summary>
    /// Clears curControl first, so it only ends up set when the chosen runtime loads without
    /// throwing.
    /// </summary>
    private void SwitchSpineCtrl(byte[] bytes_Skel, TextAsset atlasText, TextAsset skeletonJson)
    {
        curControl = null;
        try
        {
            // Any exception from a runtime is logged and marks version with " failed!"; curControl
            // then stays null.
            Switch(bytes_Skel, atlasText, skeletonJson);
        }
        catch (Exception e)
        {
            version += " failed!";
            UnityEngine.Debug.LogError("create Spine :" + version + "  ");
        }

        #region MyRegion

        void Switch(byte[] bytes_Skel, TextAsset atlasText, TextAsset skeletonJson)
        {
            // Picks the runtime by version prefix; 3.3 and 3.4 share one. Each runtime is created
            // on first use and reused by later loads. With no matching prefix, curControl stays
            // null.
            if (version.StartsWith("2.1"))
            {
                if (SpineCreateControl21 == null)
                    SpineCreateControl21 = new SpineCreateControl21();

                SpineCreateControl21.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);

                curControl = SpineCreateControl21;
            }
            else if (version.StartsWith("3.0"))
            {
                if (SpineCreateControl30 == null)
                    SpineCreateControl30 = new SpineCreateControl30();


                SpineCreateControl30.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);
                curControl = SpineCreateControl30;
            }
            else if (version.StartsWith("3.4") || version.StartsWith("3.3"))
            {
                if (SpineCreateControl34 == null)
                    SpineCreateControl34 = new SpineCreateControl34();


                SpineCreateControl34.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);

                curControl = SpineCreateControl34;
            }
            else if (version.StartsWith("3.5"))
            {
                if (SpineCreateControl35 == null)
                    SpineCreateControl35 = new SpineCreateControl35();

                SpineCreateControl35.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);
                curControl = SpineCreateControl35;
            }

            // This starts a second if-chain; since a version string can match only one of the
            // prefixes, only one runtime is loaded.
            if (version.StartsWith("3.6"))
            {
                if (SpineCreateControl36 == null)
                    SpineCreateControl36 = new SpineCreateControl36();


                SpineCreateControl36.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);
                curControl = SpineCreateControl36;
            }
            else if (version.StartsWith("3.7"))
            {
                if (SpineCreateControl37 == null)
                    SpineCreateControl37 = new SpineCreateControl37();

                SpineCreateControl37.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);
                curControl = SpineCreateControl37;
            }
            else if (version.StartsWith("4.0"))
            {
                if (SpineCreateControl40 == null)
                    SpineCreateControl40 = new SpineCreateControl40();

                SpineCreateControl40.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);

                curControl = SpineCreateControl40;
            }
            else if (version.StartsWith("4.1"))
            {
                if (SpineCreateControl41 == null)
                    SpineCreateControl41 = new SpineCreateControl41();

                SpineCreateControl41.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);

                curControl = SpineCreateControl41;
            }
            else if (version.StartsWith("4.2"))
            {
                if (SpineCreateControl42 == null)
                    SpineCreateControl42 = new SpineCreateControl42();

                SpineCreateControl42.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);

                curControl = SpineCreateControl42;
            }
            else if (version.StartsWith("3.8"))
            {
                if (SpineCreateControl38 == null)
                    SpineCreateControl38 = new SpineCreateControl38();


                SpineCreateControl38.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                    transform);
                curControl = SpineCreateControl38;
            }
        }

        #endregion
    }

    /// <summary>
    /// Needs a non-null curControl.
    /// </summary>
    public void UpdateAnimState()
    {
        anims2 = curControl.anims2;
        skins2 = curControl.skins2;
        slotNames = curControl.slotNames;
    }

    #endregion

    #region 参数公开

    /// <summary>
    /// Fits the animation to the main camera. The renderer bounds' two corners are projected to
    /// viewport space; their height fraction h gives radio = 1 / h, and the new scale is radio *
    /// radio2 * the current y scale. Example: bounds spanning 0.25 of the view height, y scale 1
    /// and radio2 0.8 give 4 * 0.8 * 1 = 3.2. Below a 0.1 span (radio above 10) both factors reset
    /// to 1, leaving a scale of radio2.
    /// </summary>
    public void FixScale(float radio2)
    {
        var spineAnimation = curControl.GetSpineAnimTransform();
        animSizeScal = radio2;
        var tempMR = spineAnimation.GetComponent<MeshRenderer>();
        var trans = (tempMR.bounds.center + tempMR.bounds.extents);
        var trans2 = (tempMR.bounds.center - tempMR.bounds.extents);

        Vector3 p1 = Camera.main.WorldToViewportPoint(trans);
        Vector3 p2 = Camera.main.WorldToViewportPoint(trans2);
        float radio = 1 / Mathf.Abs(p1.y - p2.y);
        var temp = spineAnimation.transform.localScale.y;
        if (radio > 10)
        {
            radio = 1;
            temp = 1;
        }

        spineAnimation.transform.localScale = radio * radio2 * Vector3.one * temp;

        // Moves the animation by the offset between the bounds centre and this object's position.
        spineAnimation.transform.position -= tempMR.bounds.center - gameObject.transform.position;
    }

    /// <summary>
    /// Refits using the last ratio given to the public overload, 1 by default.
    /// </summary>
    private void FixScale()
    {
        FixScale(animSizeScal);
    }

    /// <summary>
    /// Sets the scale directly, with no camera fit and without storing the ratio.
    /// </summary>
    public void SetSize(float radio)
    {
        curControl.curSpineAnimTF.localScale = radio * Vector3.one;
    }

    public void SetSpeed(float radio)
    {
        curControl.FixAnimSpeed(radio);
    }

    public void SetRotation(float value)
    {
        curControl.curSpineAnimTF.localRotation = Quaternion.Euler(0, 0, value);
    }

    public void SelectSkin(string name)
    {
        curControl.selectedSkin = name;
        curControl.SelectSkin(name);
    }

    public void SelectAnim(string name)
    {
        curControl.selectedAnim = name;
        curControl.SelectAnim(name);
    }

    /// <summary>
    /// An unknown name leaves shaderIndex at -1 and changes neither the material nor the runtime.
    /// </summary>
    public void SelectShader(string name)
    {
        shaderIndex = -1;
        for (int i = 0; i < shaders.Length; i++)
        {
            if (shaders[i].name == name)
            {
                shaderIndex = i;
                break;
            }
        }

        if (shaderIndex < 0) return;

        material.shader = shaders[shaderIndex];

        curControl.SelectShader(name);
    }

    public List<string> GetShaderNames()
    {
        List<string> v = new List<string>();
        foreach (var s in shaders)
        {
            v.Add(s.name);
        }

        return v;
    }

    public void PlayAllAnims()
    {
        curControl.PlayAllAnims();
    }

    /// <summary>
    /// Finished once the runtime's curAnimIndex has reached the number of animation names.
    /// </summary>
    public bool IsAllAnimsFinished()
    {
        if (curControl.curAnimIndex < curControl.anims2.Count) return false;
        return true;
    }

    #endregion

    #region 音频

    /// <summary>
    /// Static, so the cache is shared by every instance; entries are keyed by full path.
    /// </summary>
    public static Dictionary<string, AudioClip> audioClipDict = new Dictionary<string, AudioClip>();

    public AudioSource asVoice;

    /// <summary>
    /// The name is resolved against the skeleton's folder; with no folder it is used as given.
    /// </summary>
    public void PlaySound(string name)
    {
        StartVoice(LoadSound2(Path.Combine(Path.GetDirectoryName(curSkelPath) ?? "", name)));
    }

    /// <summary>
    /// Looks up the AudioSource on first use and plays the clip once, without looping.
    /// </summary>
    private void StartVoice(AudioClip acVoice)
    {
        if (asVoice == null)
            asVoice = GetComponent<AudioSource>();

        if (asVoice == null)
        {
            Debug.Log("Live2D : AudioSource Component is NULL !");
            return;
        }

        asVoice.clip = acVoice;
        asVoice.loop = false;
        asVoice.Play();
    }

    /// <summary>
    /// A rooted path is read from disk, and a missing file returns null without caching anything. A
    /// rootless path is looked up in FileByteDict instead.
    /// </summary>
    public AudioClip LoadSound2(string soundPath)
    {
        byte[] bytes;
        AudioClip acVoice;
        // A clip already made for this path is given back without reading the file again.
        if (audioClipDict.ContainsKey(soundPath))
        {
            return audioClipDict[soundPath];
        }

        var root = Path.GetPathRoot(soundPath);
        if (!string.IsNullOrEmpty(root))
        {
            if (!File.Exists(soundPath)) return null;
            bytes = File.ReadAllBytes(soundPath);
        }
        else bytes = GetFileBytes(soundPath);

        acVoice = FileManager.LoadASoundFromByte(bytes);

        audioClipDict.Add(soundPath, acVoice);

        return acVoice;
    }

    #endregion

    #region 直接提供数据

    /// <summary>
    /// In-memory file contents keyed by rootless path, used by LoadSound2 when a sound path has no
    /// root.
    /// </summary>
    public Dictionary<string, byte[]> FileByteDict;

    /// <summary>
    /// The indexer throws for a key that is not present.
    /// </summary>
    public byte[] GetFileBytes(string moc)
    {
        return FileByteDict[moc];
    }

    #endregion

    #region 辅助解析

    /// <summary>
    /// Binary bytes are read first, then JSON; when both are given, the JSON result replaces the
    /// binary one. Any exception returns null, and JSON without a "skeleton" key also yields null.
    /// </summary>
    public string GetVersion(string json, byte[] bytes)
    {
        string version = null;
        if (bytes != null)
        {
            try
            {
                using (var input = new MemoryStream(bytes))
                {
                    version = Spine42.SkeletonBinary.GetVersionString(input);
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        if (json != null)
        {
            try
            {
                var c = Json.Deserialize(new StringReader(json)) as Dictionary<string, object>;
                if (c == null) throw new Exception("Invalid JSON.");
                if (c.ContainsKey("skeleton"))
                    version = (string) ((Dictionary<string, object>) c["skeleton"])["spine"];
            }
            catch (Exception e)
            {
                return null;
            }
        }

        return version;
    }
    #endregion

    /// <summary>
    /// Holds either the detected version string or an error message; failed loads append "
    /// failed!".
    /// </summary>
    public string version;

    public string GetVersion()
    {
        return "Spine:" + version;
    }


    /// <summary>
    /// LoadImage resizes the texture to the image, so the 1920x1080 default only remains when there
    /// are no bytes.
    /// </summary>
    public static Texture2D BytesToTexture2D(byte[] bytes, int w = 1920, int h = 1080)
    {
        Texture2D texture = new Texture2D(w, h);
        // A page missing on disk has no bytes and keeps a blank texture.
        if (bytes != null) texture.LoadImage(bytes);
        return texture;
    }

    /// <summary>
    /// Destroys each page texture from the last load, since Unity does not free them with the
    /// array.
    /// </summary>
    private void DestroyTextures()
    {
        if (textures2 != null)
        {
            foreach (Texture2D t in textures2)
            {
                if (t != null)
                    Destroy(t);
            }

            textures2 = null;
        }
    }
}

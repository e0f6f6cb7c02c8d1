/*
 * Fills three tree views from the viewer configuration: the model files found under the root
 * folder, the entries of an opened lpk or wpk package, and the motions and sounds of the current
 * model. Choosing a model goes through ConfigController. When that call returns true, a coroutine
 * opens the package, polls its progress each frame and then lists its entries. Otherwise the
 * model's json on disk is read into a motion tree. Each motion node stores a small JSON state with
 * motionFile, soundFile and text, which CreateStateDictionary writes and FromDictionary reads back
 * for hover icons and click selection. The config field is replaced on every ConfigController
 * change event.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpringGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


public class FileCtrl : MonoBehaviour
{
    #region base
    public ViewerConfig config;
    public UITree modelTree;
    public UITree modelInPackageTree;
    public UITree relatedFileTree;

    public Sprite live2dIcon;
    public Sprite spineIcon;
    public Sprite lpkIcon;

    #endregion base

    /// <summary>
    /// The listener is added before Init, so a config change raised after Start reaches
    /// EventHandler while all three trees are still hidden.
    /// </summary>
    private void Start()
    {
        AddListener();
        Init();
    }

    /// <summary>
    /// Hides all three trees; used at start-up and whenever the config file name changes, so old
    /// listings never stay visible over a new configuration.
    /// </summary>
    public void Init()
    {
        modelTree.gameObject.SetActive(false);
        modelInPackageTree.gameObject.SetActive(false);
        relatedFileTree.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        CancelListener();
    }

    #region ConfigController

    public void AddListener()
    {
        // The null-conditional means that if no ConfigController instance exists yet, no listener
        // is added and this component keeps the config it was given in the inspector.
        ConfigController.Instance?.onConfigChanged.AddListener(EventHandler);
    }

    public void CancelListener()
    {
        ConfigController.Instance?.onConfigChanged.RemoveListener(EventHandler);
    }

    /// <summary>
    /// Every change type replaces the config, but only a file-name change resets the trees and
    /// rebuilds the model tree according to the isShowModelTree toggle.
    /// </summary>
    private void EventHandler(ViewerConfig arg0, Live2DViewerConfigChangeType arg1)
    {
        config = arg0;
        if (arg1 == Live2DViewerConfigChangeType.ConfigFileNameChanged)
        {
            Init();
            ShownFiletree(this.isShowModelTree);
        }
    }


    #endregion ConfigController

    public Toggle isShowModelTree;
    /// <summary>
    /// The toggle both shows or hides the model tree and decides whether to fill it. An exception
    /// while filling is logged and swallowed, which leaves the tree shown as far as it got.
    /// </summary>
    public void ShownFiletree(Toggle t)
    {
        if (t.isOn)
        {
            modelTree.gameObject.SetActive(true);
        }
        else
        {
            modelTree.gameObject.SetActive(false);
        }
        try
        {
            if (t.isOn)
            {
                PopulateScanedFile(modelTree);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return;
        }
    }

    /// <summary>
    /// Lists each model's moc file in modelConfigs order; a null or empty modelConfigs gives an
    /// empty list under config.rootFolder. The unpack button is hidden until a package is opened
    /// again.
    /// </summary>
    public void PopulateScanedFile(UITree UITree)
    {
        unpackLpkBtn.SetActive(false);
        Live2DModelConfig[] models = config.modelConfigs;
        List<string> files = new List<string>();
        if (models is not null && models.Length > 0)
        {
            foreach (Live2DModelConfig model in models)
            {
                files.Add(model.mocFile);
            }
        }
        UITree.PopulateList(files, (treeNode, isHover) =>
        {

            // Hover only sets an icon for the listed extensions; any other extension leaves the
            // node's icon as it was.
            if (isHover)
            {
                string extension = Path.GetExtension(treeNode.text.text);
                if (extension == ".moc" || extension == ".moc3")
                {
                    treeNode.togImg.gameObject.SetActive(true);
                    treeNode.togImg.sprite = this.live2dIcon;
                }
                else if (extension == ".skel")
                {
                    treeNode.togImg.gameObject.SetActive(true);
                    treeNode.togImg.sprite = this.spineIcon;
                }
                else if (extension == ".lpk" || extension == ".wpk")
                {
                    treeNode.togImg.gameObject.SetActive(true);
                    treeNode.togImg.sprite = this.lpkIcon;
                }
            }
            else
            {
                // The click handler parses the node state as an integer and passes it to
                // OnSelectModel_i as the model's position in modelConfigs.
                string state = treeNode.treeData.state;
                int modelIndex = int.Parse(state);
                if (ConfigController.Instance.OnSelectModel_i(modelIndex))
                {
                    // StopAllCoroutines ends every coroutine on this component, including a
                    // running package load, unpack or character loop, before the new package load
                    // starts.
                    this.StopAllCoroutines();
                    this.StartCoroutine(__OpenLpk_LoadModel(ConfigController.Instance.config, UITree));
                }
                else
                {
                    PopulateRelatedFile(relatedFileTree, (File.Exists(this.config.currentModel.modelJsonFile)) ? File.ReadAllText(this.config.currentModel.modelJsonFile) : null);
                }
            }
        }, config.rootFolder);
    }

    #region UnpackArchive

    /// <summary>
    /// Waits one frame, shows the unpack button, starts opening the package and mirrors its
    /// progress into the tree's progress bar. A collection package lists its entries. Otherwise the
    /// first entry key is selected and its json is shown as a motion tree.
    /// </summary>
    public IEnumerator __OpenLpk_LoadModel(ViewerConfig config, UITree tree)
    {
        yield return null;
        unpackLpkBtn.SetActive(true);
        config.OpenLpkOrWpk();
        lpkLoader2 = config.lpkLoader2;
        // The progress is read again each frame, and the loop ends once it reports 1 or more.
        while (config.GetLpkLoderProces() < 1f)
        {
            tree.process.value = config.GetLpkLoderProces();
            yield return null;
        }
        // Hidden here in both branches; PopulateLpkCollectionEntry shows it again for collections.
        modelInPackageTree.gameObject.SetActive(false);
        if (lpkLoader2.isLpkCollection)
        {
            PopulateLpkCollectionEntry(modelInPackageTree.GetComponent<UITree>());
        }
        else
        {
            string entryName = lpkLoader2.entries.Keys.ToArray()[0];
            ConfigController.Instance.OnSelectModel2(entryName);
            PopulateSubPackageFiles(relatedFileTree, lpkLoader2.entries[entryName]);
        }
    }
    //open lpk in archives
    public void PopulateLpkCollectionEntry(UITree UITree)
    {
        UITree.gameObject.SetActive(true);
        UITree.SetKey(KeyCode.J, KeyCode.M);

        List<string> list = new List<string>();

        foreach (var entry in lpkLoader2.entries)
        {
            list.Add(entry.Key);
        }

        UITree.PopulateList(list, (treeNode, isHover) =>
        {

            if (!isHover)
            {
                string state = treeNode.treeData.state;
                string fileName = list[int.Parse(state)];
                ConfigController.Instance.OnSelectModel2(fileName);
                PopulateSubPackageFiles(relatedFileTree, lpkLoader2.entries[fileName]);
            }

        }, "");
    }

    /// <summary>
    /// Builds a root "json" node with one "MotionG_" group per motion group and one leaf per
    /// motion, then injects it with the shared nodeCallback. Groups that hold no motions are left
    /// out.
    /// </summary>
    public void PopulateSubPackageFiles(UITree UITree, string json)
    {
        UITree.gameObject.SetActive(true);
        ModelSettingJson settingJson = new ModelSettingJson(json);
        if (settingJson == null)
        {
            return;
        }
        UITreeData root = new UITreeData("json", new List<UITreeData>(), 0);
        string[] motionGroupNames = settingJson.GetMotionGroupNames();
        if (motionGroupNames is not null && motionGroupNames.Length != 0)
        {
            foreach (string groupName in motionGroupNames)
            {
                UITreeData motionGroupTree = new UITreeData("MotionG_" + groupName, new List<UITreeData>(), 0);
                int motionNum = settingJson.GetMotionNum_InGroupX(groupName);
                for (int i = 0; i < motionNum; i++)
                {
                    string motionFile = settingJson.GetMotionFile(groupName, i);
                    string soundFile = settingJson.GetMotionSound(groupName, i);
                    string text = settingJson.GetMotionText(groupName, i);
                    // Path.GetFileNameWithoutExtension returns null for a null path, so the key
                    // falls back to the sound name and then the text. For example, a null motion
                    // with sound "voice/a01.mp3" gives the key "a01".
                    string key = Path.GetFileNameWithoutExtension(motionFile) ?? Path.GetFileNameWithoutExtension(soundFile) ?? Path.GetFileNameWithoutExtension(text);
                    string state = CreateStateDictionary(motionFile, soundFile, text);

                    motionGroupTree.AddChild(new UITreeData(key, state, 0));
                }
                if (!motionGroupTree.ChildNodes.Count.Equals(0))
                {
                    root.AddChild(motionGroupTree);
                }
            }
        }

        UITree.Inject(root, 1, nodeCallback());
    }

    /// <summary>
    /// Reads the current model's json from disk rather than using the json argument. Motion and
    /// sound files named in the json are marked in copies of the model's lists, and whatever is
    /// left unmarked goes under "--otherMotion" and "--otherSound". With no current model name, it
    /// returns after setting keys and leaves the tree unchanged.
    /// </summary>
    public void PopulateRelatedFile(UITree UITree, string json)
    {
        // Returns the first element that contains the name as a substring, or -1 for a null name
        // or no match. For example, the name "idle_01" in ["m/idle_01.mtn", "m/idle_01b.mtn"]
        // gives 0.
        int FindIndexInFileArray(string[] files, string curFileName)
        {
            if (curFileName == null)
            {
                return -1;
            }
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].Contains(curFileName))
                {
                    return i;
                }
            }
            return -1;
        }

        UITree.SetKey(KeyCode.JoystickButton9, KeyCode.JoystickButton8);
        if (this.config.currentModel.name == null)
        {
            return;
        }
        UITree.gameObject.SetActive(true);
        // Empty defaults let the leftover loops below run zero times when the model has no motion
        // or sound list.
        string[] motionGather = new string[0];
        string[] soundGather = new string[0];
        if (this.config.currentModel.motionFiles is not null)
        {
            motionGather = new string[this.config.currentModel.motionFiles.Length];
        }

        if (this.config.currentModel.soundFiles is not null)
        {
            soundGather = new string[this.config.currentModel.soundFiles.Length];
        }
        // Copying into new arrays keeps the "inJson" markers out of the config's own motionFiles
        // and soundFiles.
        if (this.config.currentModel.motionFiles is not null)
            Array.Copy(this.config.currentModel.motionFiles, motionGather, motionGather.Length);
        if (this.config.currentModel.soundFiles is not null)
            Array.Copy(this.config.currentModel.soundFiles, soundGather, soundGather.Length);
        UITreeData root = new UITreeData("MotionGroups", new List<UITreeData>(), 0);
        string modelJsonFile = this.config.currentModel.modelJsonFile;

        if (File.Exists(modelJsonFile))
        {
            ModelSettingJson settingJson = new ModelSettingJson(File.ReadAllText(modelJsonFile, Encoding.UTF8));
            string[] motionGroupNames = settingJson.GetMotionGroupNames();
            if (motionGroupNames is not null && motionGroupNames.Length != 0)
            {
                foreach (string groupName in motionGroupNames)
                {
                    UITreeData motionGroupTree = new UITreeData("motion_" + groupName, new List<UITreeData>(), 0);
                    int motionNum = settingJson.GetMotionNum_InGroupX(groupName);
                    for (int i = 0; i < motionNum; i++)
                    {
                        string motionFile = settingJson.GetMotionFile(groupName, i);
                        string soundFile = settingJson.GetMotionSound(groupName, i);
                        string text = settingJson.GetMotionText(groupName, i);
                        int motionIndex = FindIndexInFileArray(motionGather, Path.GetFileNameWithoutExtension(motionFile));
                        int soundIndex = FindIndexInFileArray(soundGather, Path.GetFileNameWithoutExtension(soundFile));
                        if (motionIndex >= 0)
                        {
                            // The marker takes this file out of the leftover lists; a later json
                            // entry with the same name then matches the next element that contains
                            // it, if any.
                            motionGather[motionIndex] = "inJson";
                        }
                        if (soundIndex >= 0)
                        {
                            soundGather[soundIndex] = "inJson";
                        }
                        string state = CreateStateDictionary(motionFile, soundFile, text);
                        string key = Path.GetFileNameWithoutExtension(motionFile) ?? Path.GetFileNameWithoutExtension(soundFile) ?? Path.GetFileNameWithoutExtension(text);

                        motionGroupTree.AddChild(new UITreeData(key, state, 0));
                    }
                    if (motionGroupTree.ChildNodes.Count > 0)
                    {
                        root.AddChild(motionGroupTree);
                    }
                }
            }
        }

        UITreeData otherMotions = new UITreeData("--otherMotion", new List<UITreeData>(), 0);
        for (int i = 0; i < motionGather.Length; i++)
        {
            // Null or empty slots and files already marked as referenced by the json are skipped.
            if (!string.IsNullOrEmpty(motionGather[i]) && motionGather[i] != "inJson")
            {
                string state = CreateStateDictionary(motionGather[i], null, null);
                otherMotions.AddChild(new UITreeData(Path.GetFileNameWithoutExtension(motionGather[i]), state, 0));
            }
        }

        if (otherMotions.ChildNodes.Count > 0)
        {
            root.AddChild(otherMotions);
        }

        UITreeData otherSounds = new UITreeData("--otherSound", new List<UITreeData>(), 0);
        for (int i = 0; i < soundGather.Length; i++)
        {
            if (!string.IsNullOrEmpty(soundGather[i]) && soundGather[i] != "inJson")
            {
                string state = CreateStateDictionary(null, soundGather[i], null);
                otherSounds.AddChild(new UITreeData(Path.GetFileNameWithoutExtension(soundGather[i]), state, 0));
            }
        }

        if (otherSounds.ChildNodes.Count > 0)
        {
            root.AddChild(otherSounds);
        }

        UITree.Inject(root, 1, nodeCallback());
    }

    /// <summary>
    /// Both motion trees share this handler. A state of exactly "{}" gets neither icons nor
    /// selection. Each FromDictionary call parses the state again.
    /// </summary>
    private Action<UITreeNode, bool> nodeCallback()
    {
        return (UITreeNode treeNode, bool isHover) =>
        {
            //hover: motion soundFile + text + effect(lower? && pic?)
            if (isHover)
            {
                string state = treeNode.treeData.state;
                if (state == "{}")
                    return;

                string motionFile = FromDictionary(state, "motionFile");
                string soundFile = FromDictionary(state, "soundFile");
                string text = FromDictionary(state, "text");
                // A motion among the model's motion files gets the anim icon, one missing from them the
                // missing icon, and an entry without a motion neither.
                if (!string.IsNullOrEmpty(motionFile))
                {
                    if (this.config.currentModel.motionFiles != null
                        && !this.config.currentModel.motionFiles.Any(f => f.Contains(Path.GetFileNameWithoutExtension(motionFile))))
                    {
                        treeNode.togImg.gameObject.SetActive(true);
                        treeNode.togImg.sprite = treeNode.missIcon;
                    }
                    else
                    {
                        treeNode.togImg.gameObject.SetActive(true);
                        treeNode.togImg.sprite = treeNode.animIcon;
                    }
                }

                // Unlike the motion check, this compares whole elements of the sound list against
                // the bare name without extension, not substrings.
                if (soundFile != null
                    && this.config.currentModel.soundFiles != null
                    && !this.config.currentModel.soundFiles.Contains(Path.GetFileNameWithoutExtension(soundFile)))
                {
                    treeNode.icon1.gameObject.SetActive(true);
                    treeNode.icon1.sprite = treeNode.soundIcon;
                }
                if (text != null)
                {
                    treeNode.icon2.gameObject.SetActive(true);
                    treeNode.icon2.sprite = treeNode.textIcon;
                }


            }
            else
            {
                //click: motion + sound
                string state = treeNode.treeData.state;
                // A click forwards all three values to ConfigController, nulls included, so a
                // sound-only entry passes a null motion.
                if (state == "{}")
                    return;
                string motionFile = FromDictionary(state, "motionFile");
                string soundFile = FromDictionary(state, "soundFile");
                string text = FromDictionary(state, "text");

                ConfigController.Instance.OnSelectMotion(motionFile);
                ConfigController.Instance.OnSelectSound(soundFile);
                ConfigController.Instance.OnSelectText(text);
            }
        };
    }


    public GameObject unpackLpkBtn;
    public LpkUnpaker3 lpkLoader2;
    /// <summary>
    /// Unpacks the first entry key of lpkLoader2 as last set by __OpenLpk_LoadModel, after stopping
    /// any other coroutine on this component.
    /// </summary>
    public void __OnUnpackLpk()
    {
        StopAllCoroutines();
        StartCoroutine(__UnpackPackger(config, lpkLoader2.entries.Keys.ToArray()[0]));
    }

    /// <summary>
    /// The output folder is the moc file's folder plus its name without extension. For example,
    /// "C:/m/pack.lpk" gives "C:/m/pack". Once progress reaches 1, Explorer opens that folder, and
    /// the quotes keep paths with spaces as one argument.
    /// </summary>
    public IEnumerator __UnpackPackger(ViewerConfig config, string entry)
    {
        yield return null;
        string outputFolder = Path.GetDirectoryName(config.currentModel.mocFile);
        outputFolder = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(config.currentModel.mocFile) ?? "");
        config.UnpackSubPackger(entry, outputFolder);
        while (config.GetLpkLoderProces() < 1f)
        {
            yield return null;
        }
        Process.Start("explorer.exe", "\"" + outputFolder + "\"");
    }

    #endregion UnpackArchive

    #region prop as json

    /// <summary>
    /// Newtonsoft keeps null values by default, so each state has all three keys, as in
    /// {"motionFile":"a.mtn","soundFile":null,"text":null}, and this method never produces "{}".
    /// </summary>
    private string CreateStateDictionary(string motionFile, string soundFile, string text)
    {
        var stateDictionary = new Dictionary<string, string>();
        stateDictionary.Add("motionFile", motionFile);
        stateDictionary.Add("soundFile", soundFile);
        stateDictionary.Add("text", text);
        return JsonConvert.SerializeObject(stateDictionary);
    }

    /// <summary>
    /// Returns null when the state does not parse as a string dictionary or lacks the key; a JSON
    /// null value also comes back as null.
    /// </summary>
    private string FromDictionary(string state, string key)
    {
        Dictionary<string, string> motionState = null;
        try
        {
            motionState = JsonConvert.DeserializeObject<Dictionary<string, string>>(state);
        }
        catch (Exception)
        {
            return null;
        }
        if (motionState.TryGetValue(key, out string value))
        {
            return value;
        }
        return null;
    }

    #endregion prop as json



    /// <summary>
    /// Holds the running loop so that starting it again stops the previous run first.
    /// </summary>
    private Coroutine loopAllCharacters;
    public void OnLoopAllCharacters()
    {
        if (loopAllCharacters != null) StopCoroutine(loopAllCharacters);
        loopAllCharacters = StartCoroutine(PlayAllCharacterAnims());
    }

    /// <summary>
    /// Selects each model by index, waits until SpineCreateControl reports load progress of 1 or
    /// more, plays all its animations and waits until they finish before the next model. With no
    /// models it ends at once.
    /// </summary>
    private IEnumerator PlayAllCharacterAnims()
    {
        if (config.modelConfigs == null || config.modelConfigs.Length < 1)
        {
            yield break;
        }

        for (int i = 0; i < config.modelConfigs.Length; i++)
        {
            // Progress is reset before selecting so the wait below does not end at once on the
            // previous model's finished value.
            SpineCreateControl.Instance.process = 0;
            ConfigController.Instance.OnSelectModel_i(i);
            while (SpineCreateControl.Instance.process < 1f)
                yield return null;
            SpineCreateControl.Instance.PlayAllAnims();
            while (!SpineCreateControl.Instance.IsAllAnimsFinished())
                yield return null;
        }
    }
}

using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The hub the scene joins: builds the config from rootFolder, turns FileCtrl's selections into
/// loads and sounds, and fills the animation, skin, shader and slot lists once a skeleton is loaded.
/// </summary>
public class ConfigController : MonoSingleton<ConfigController>
{
    public string rootFolder;
    public ViewerConfig config;
    public UnityEvent<ViewerConfig, Live2DViewerConfigChangeType> onConfigChanged = new UnityEvent<ViewerConfig, Live2DViewerConfigChangeType>();
    public ListType2 animList, skinList, shaderList, slotList;
    public Text motionText;

    private IEnumerator Start()
    {
        config = new ViewerConfig(rootFolder);
        SpineCreateControl.Instance.onSkelAnimLoaded += OnSkelAnimLoaded;
        // FileCtrl adds its listener in its own Start: wait a frame so it hears this change.
        yield return null;
        onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.ConfigFileNameChanged);
    }

    /// <summary>
    /// True for a package, which FileCtrl then opens. A Spine skeleton is loaded; a Live2D model
    /// only becomes the base its sounds are found from.
    /// </summary>
    public bool OnSelectModel_i(int i)
    {
        Live2DModelConfig model = config.currentModel = config.modelConfigs[i];
        string extension = Path.GetExtension(model.mocFile).ToLowerInvariant();
        if (extension == ".lpk" || extension == ".wpk")
        {
            return true;
        }
        if (model.modelJsonFile == null)
        {
            SpineCreateControl.Instance.LoadSpine(model.mocFile, null, null);
        }
        else
        {
            SpineCreateControl.Instance.curSkelPath = model.modelJsonFile;
        }
        return false;
    }

    public void OnSelectModel2(string entry)
    {
        SpineCreateControl.Instance.FileByteDict = config.lpkLoader2.GetEntryFiles(entry);
        SpineCreateControl.Instance.curSkelPath = entry;
    }

    public void OnSelectSound(string file)
    {
        if (string.IsNullOrEmpty(file)) return;
        SpineCreateControl.Instance.PlaySound(file);
    }

    public void OnSelectText(string text)
    {
        motionText.text = text ?? "";
    }

    public void OnSelectMotion(string file)
    {
        if (string.IsNullOrEmpty(file)) return;
        // Only a loaded Spine skeleton plays motions; the project holds no Live2D player.
        if (config.currentModel.mocFile == SpineCreateControl.Instance.curSkelPath)
        {
            SpineCreateControl.Instance.SelectAnim(Path.GetFileNameWithoutExtension(file));
        }
        else
        {
            Debug.Log("Live2D motion: " + file);
        }
    }

    private void OnSkelAnimLoaded()
    {
        SpineCreateControl spine = SpineCreateControl.Instance;
        if (spine.anims2 == null) return;
        animList.PopulateData(spine.anims2, spine.SelectAnim);
        skinList.PopulateData(spine.skins2, spine.SelectSkin);
        shaderList.PopulateData(spine.GetShaderNames(), spine.SelectShader);
        slotList.PopulateSliderData(spine.slotNames, spine.curControl.SetSlots());
    }
}

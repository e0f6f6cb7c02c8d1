/*
 * Holds the shared state of a Spine skeleton viewer: source assets, name lists, selected names and
 * indices, scale and speed factors, and loading flags. The public LoadSpine overload stores the
 * assets, takes the shader from the material, clears both flags and then calls the parameterless
 * virtual LoadSpine. Nearly every other member is an empty virtual hook whose behaviour comes
 * entirely from overrides.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;

public class SpineControlBase
{
    public System.Action onSkelAnimCreate;

    public Shader[] shaders;

    public List<string> anims2;
    public List<string> skins2;
    public List<string> slotNames;
    /// <summary>
    /// Shader.Find runs when the object is constructed; LoadSpine later replaces this with the
    /// material's shader.
    /// </summary>
    public Shader tmpShader = Shader.Find("Spine/Skeleton");
    public string selectedAnim;
    public string selectedSkin;
    public string selectedShader;
    public int curAnimIndex;
    public int skinIndex;
    public int shaderIndex;
    public float process;
    public float animSizeScal = 1f;
    public float animSpeedScal = 1f;
    public bool loopSingleAnim = true;
    public Material material;
    public TextAsset atlasText;
    public Texture2D[] textures2;
    public TextAsset skeletonJson;
    public byte[] bytes_Skel;
    public Transform parentTF;
    public Transform curSpineAnimTF;
    public bool loading;
    /// <summary>
    /// True from PlayAllAnims until the last animation ends or another skeleton loads.
    /// </summary>
    public bool playingAllAnims;

    public void LoadSpine(TextAsset atlasText, Texture2D[] textures, TextAsset skeletonJson, byte[] bytes_Skel, Material material, Shader[] shaders, Transform transform)
    {
        this.atlasText = atlasText;
        this.textures2 = textures;
        this.skeletonJson = skeletonJson;
        this.bytes_Skel = bytes_Skel;
        this.material = material;
        this.shaders = shaders;
        this.parentTF = transform;
        // The material must be non-null here, or the call throws before any loading begins.
        this.tmpShader = this.material.shader;
        // Both flags are reset before the overridable LoadSpine runs, so it starts from a fresh
        // state.
        loading = false;
        playingAllAnims = false;
        // In this class the parameterless LoadSpine is empty, so without an override only the
        // fields above are set.
        LoadSpine();
    }

    /// <summary>
    /// 加载动画
    /// </summary>
    public virtual void LoadSpine()
    {
    }

    /// <summary>
    /// 重置动作
    /// </summary>
    public virtual void ResetAnim()
    {

    }

    public virtual void FixScale(float radio2)
    {

    }

    public virtual void FixScale()
    {

    }

    /// <summary>
    /// 修改速度
    /// </summary>
    public virtual void FixAnimSpeed(float radio)
    {

    }

    public virtual void SelectSkin(string name)
    {

    }

    public virtual void SelectAnim(string name)
    {

    }

    public virtual void LoopAnim(bool loop)
    {
        // An override that does not call base leaves loopSingleAnim unchanged.
        loopSingleAnim = loop;
    }

    public virtual void SelectShader(string name)
    {
    }

    public virtual void PlayAllAnims()
    {

    }

    public virtual Transform GetSpineAnimTransform()
    {
        // This class never assigns curSpineAnimTF, so it is null until something else sets it.
        return curSpineAnimTF;
    }

    public virtual void SetSlots(string name, float alpha)
    {

    }

    public System.Action<string, float> SetSlots()
    {
        // The delegate binds the virtual two-argument overload, so invoking it runs the subclass
        // override.
        return new System.Action<string, float>(SetSlots);
    }

    /// <summary>
    /// 合并皮肤
    /// </summary>
    public virtual void CombineSkin(List<string> SkinNames)
    {

    }

    public virtual void CombineAnim(List<string> SkinNames)
    {

    }

    public virtual void Add_SkeletonGraphic(GameObject obj, string skinName)
    {
    }
}

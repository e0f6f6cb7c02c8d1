/*
 * Loads a Spine 4.2 skeleton at runtime from the atlas text, textures, material and skeleton data
 * held by the base class, places it under a parent transform, and then drives it. It picks skins
 * and animations, combines skins, stacks animations on tracks, sets slot alpha, swaps shaders,
 * scales the skeleton to the camera view and plays every animation in turn. LoadSpine must run
 * first: it builds the atlas and data assets and fills the name lists (anims2, skins2, slotNames)
 * that the selection methods check against. ResetAnim rebuilds those assets in place and restores
 * the skin, slot alphas and the play-all handler, and SelectShader calls it.
 */
using Spine42;
using Spine42.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Material = UnityEngine.Material;

public class SpineCreateControl42 : SpineControlBase
{
    [Header("SkeletonAnimation")]
    public Spine42.Unity.SkeletonAnimation spineAnimation;
    public Spine42.ExposedList<Spine42.Animation> anims;
    public Spine42.ExposedList<Spine42.Skin> skins;

    public override void LoadSpine()
    {
        // The static pachedBytes is assigned before CreateRuntimeInstance and GetSkeletonData run
        // for this skeleton.
        Spine42.Unity.SkeletonDataAsset.pachedBytes = bytes_Skel;
        atlasAsset = Spine42.Unity.SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = Spine42.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name+"_SkeletonData";

        // An already assigned SkeletonAnimation is reused; either way it is re-parented and
        // initialized with the new data asset.
        if (spineAnimation == null)
        {
            spineAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }
        // For an object with no parent, localPosition equals world position, and SetParent keeps
        // world position by default, so the skeleton lands on the parent's position.
        spineAnimation.gameObject.transform.localPosition = this.parentTF.position;
        spineAnimation.gameObject.transform.SetParent(this.parentTF);
        spineAnimation.gameObject.name = runtimeSDA.name;

        curSpineAnimTF = spineAnimation.gameObject.transform;
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);

        spineAnimation.loop = loopSingleAnim;
        // The name lists are rebuilt on every load, so selections saved from an earlier rig are
        // checked against this one.
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;
        anims2 = new List<string>();
        skins2 = new List<string>();
        foreach (var anim in anims)
        {
            anims2.Add(anim.Name);
        }
        foreach (var skin in skins)
        {
            skins2.Add(skin.Name);
        }
        // An empty stored name, or one this rig lacks, falls back to the first animation.
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
        {
            // A rig with no skins makes skins2[0] below throw.
            if (anims2.Count > 0) SelectAnim(anims2[0]);
        }
        else
        {
            SelectAnim(selectedAnim);
        }
        if (string.IsNullOrEmpty(selectedSkin) || !skins2.Contains(selectedSkin))
        {
            SelectSkin(skins2[0]);
        }
        else
        {
            SelectSkin(selectedSkin);
        }

        // FixScale measures the MeshRenderer bounds, so it runs only after a skin and an animation
        // have been applied.
        FixScale(animSizeScal);
        FixAnimSpeed(animSpeedScal);

        GetSlotNames();

        loading = true;
        if (onSkelAnimCreate != null)
        {
            onSkelAnimCreate();
        }
    }
    /// <summary>
    /// Collects slot names in the order of skeleton.Slots.
    /// </summary>
    private void GetSlotNames()
    {
        slotNames = new List<string>();
        var SpineSlots = spineAnimation.skeleton.Slots;
        if (SpineSlots.Count > 0)
        {
            foreach (var s in SpineSlots)
            {
                slotNames.Add(s.Data.Name);
            }
        }
    }
    /// <summary>
    /// The name must be an existing slot: FindSlot returns null otherwise and the assignment
    /// throws.
    /// </summary>
    public override void SetSlots(string name, float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }
    public override void ResetAnim()
    {
        // The old slots and skin are captured before Initialize(true) replaces the skeleton, so
        // their alphas can be copied onto the new slots by name.
        var slots = spineAnimation.skeleton.Slots;
        var skin = spineAnimation.skeleton.Skin;
        atlasAsset = Spine42.Unity.SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = Spine42.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new AtlasAssetBase[1] { atlasAsset };
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        runtimeSDA.GetSkeletonData(false);
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        // The rebuilt skeleton takes back the chosen skin, or the combined one made anew from the
        // new data, and the slot alphas, and the new state a running play-all.
        if (characterSkin != null && skin == characterSkin) CombineSkin(combinedSkins); else SelectSkin(selectedSkin);
        foreach (var slot in slots) SetSlots(slot.Data.Name, slot.A);
        if (playingAllAnims) spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// Stores the speed for reloads, sets the time scale, then steps the state forward by 0.2 so
    /// the change shows at once.
    /// </summary>
    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    private SkeletonDataAsset runtimeSDA;
    private SpineAtlasAsset atlasAsset;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    public void OptimizeSkin()
    {
        var s = spineAnimation.Skeleton.Skin;
        if (runtimeMaterial)
            UnityEngine.Object.Destroy(runtimeMaterial);

        if (runtimeAtlas)
            UnityEngine.Object.Destroy(runtimeAtlas);

        //v4.2 
        var repackedSkin = Spine42.Unity.AttachmentTools.AtlasUtilities.GetRepackedSkin(s, "Repacked skin", spineAnimation.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial, out runtimeMaterial, out runtimeAtlas, 1024, 2, TextureFormat.RGBA32, false, true, false);

        // The old skin is emptied only after GetRepackedSkin has read its attachments, and only
        // when it is not one of the skeleton data's own skins, which stay selectable.
        if (!spineAnimation.Skeleton.Data.Skins.Contains(s)) s.Clear();

        // The repacked skin only shows after the setup pose is reset and the current animation is
        // applied again.
        spineAnimation.Skeleton.Skin = repackedSkin;
        spineAnimation.Skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.Skeleton);
        Spine42.Unity.AttachmentTools.AtlasUtilities.ClearCache();
        Resources.UnloadUnusedAssets();

    }


    /// <summary>
    /// Linear search by shader name; an unknown name returns with shaderIndex at -1 and the
    /// material untouched.
    /// </summary>
    public override void SelectShader(string name)
    {
        shaderIndex = -1;
        for (int i = 0; i < shaders.Length; ++i)
        {
            if (shaders[i].name == name)
            {
                shaderIndex = i;
                break;
            }
        }
        if (shaderIndex < 0)
        {
            return;
        }
        material.shader = shaders[shaderIndex];
        ResetAnim();
        // ResetAnim rebuilt the atlas with the shared material, and the renderer's material array
        // is also given the shader and assigned back.
        MeshRenderer skelMeshRenderer = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (skelMeshRenderer != null)
        {
            Material[] materialArray = skelMeshRenderer.materials;
            for (int i = 0; i < materialArray.Length; i++)
            {
                if (materialArray[i] != null)
                {
                    materialArray[i].shader = shaders[shaderIndex];
                }
            }
            skelMeshRenderer.materials = materialArray;
        }
        spineAnimation.AnimationState.Update(0f);
    }


    private Skin characterSkin = null;
    private List<string> combinedSkins;

    /// <summary>
    /// The list reference is kept so ResetAnim can rebuild the combined skin from new data;
    /// "&lt;empty&gt;" entries add nothing.
    /// </summary>
    public override void CombineSkin(List<string> SkinNames)
    {
        Skeleton Skeleton = spineAnimation.Skeleton;
        Spine42.SkeletonData SkeletonData = Skeleton.Data;

        characterSkin = new Skin("CombinedSkin");
        combinedSkins = SkinNames;
        foreach (var SkinName in SkinNames)
        {
            if (SkinName != "<empty>")
                characterSkin.AddSkin(SkeletonData.FindSkin(SkinName));
        }

        Skeleton.SetSkin(characterSkin);
        Skeleton.SetSlotsToSetupPose();
    }
    /// <summary>
    /// Clears all tracks, then puts each name looping on its own track; only the first eight reach
    /// tracks 0 to 7, so with ten names the last two are ignored.
    /// </summary>
    public override void CombineAnim(List<string> AnimNames)
    {
        spineAnimation.AnimationState.SetEmptyAnimations(0f);

        for (int i = 0; i < AnimNames.Count; i++)
        {
            if (i < 8)
            {
                spineAnimation.state.SetAnimation(i, AnimNames[i], true);
            }
        }
    }

    /// <summary>
    /// Empty or unknown names are ignored silently, leaving the current skin.
    /// </summary>
    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;

        if (!skins2.Contains(name))
            return;

        spineAnimation.Skeleton.SetSkin(name);
        spineAnimation.Skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.Skeleton);
    }

    public override void SelectAnim(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;

        if (anims2.Contains(name))
        {
            // Clearing the name first makes the next assignment start the animation again even
            // when it equals the current one.
            spineAnimation.AnimationName = "";
            spineAnimation.AnimationName = name;
        }
    }


    public override void FixScale()
    {
        FixScale(animSizeScal);

    }

    /// <summary>
    /// Scales so the renderer's height fills the camera view, times radio2. A skeleton spanning
    /// 0.25 of the viewport height gives radio1 = 4, so a y scale of 1 becomes 4 × radio2. Below
    /// 0.1 of the view, radio1 exceeds 10 and both factors fall back to 1, leaving scale radio2.
    /// </summary>
    public override void FixScale(float radio2)
    {
        animSizeScal = radio2;
        MeshRenderer ms = spineAnimation.GetComponent<MeshRenderer>();
        Vector3 max = ms.bounds.center + ms.bounds.extents;
        Vector3 min = ms.bounds.center - ms.bounds.extents;
        Vector3 maxp = Camera.main.WorldToViewportPoint(max);
        Vector3 minp = Camera.main.WorldToViewportPoint(min);
        float radio1 = 1f / Mathf.Abs(maxp.y - minp.y);
        float curScaleY = spineAnimation.transform.localScale.y;
        if (radio1 > 10f)
        {
            radio1 = 1f;
            curScaleY = 1f;
        }
        spineAnimation.transform.localScale = radio1 * radio2 * Vector3.one * curScaleY;
        // Shifts the object by the offset between the renderer's bounds center and the parent's
        // position.
        spineAnimation.transform.position -= ms.bounds.center - parentTF.position;
    }

    /// <summary>
    /// The flag is kept so play-all can restore looping when it ends.
    /// </summary>
    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }
    /// <summary>
    /// The handler is removed before it is added, so repeated calls never subscribe it twice.
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        playingAllAnims = true;
        // Clearing the name keeps the first animation from being skipped as already playing.
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// Recurses past an entry equal to the current name; after the last index it unsubscribes and
    /// restores the single-animation loop setting.
    /// </summary>
    private void PlayNextAnimation()
    {
        if (curAnimIndex < anims2.Count)
        {
            string curAnim = anims2[curAnimIndex];
            if (spineAnimation.AnimationName == curAnim)
            {
                curAnimIndex++;
                PlayNextAnimation();
            }
            else
            {
                spineAnimation.AnimationName = curAnim;
                spineAnimation.loop = false;
            }
        }
        else
        {
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
            playingAllAnims = false;
            spineAnimation.loop = loopSingleAnim;
        }
    }

    /// <summary>
    /// Each Complete event from the state moves play-all to the next animation.
    /// </summary>
    private void OnAnimationComplete(TrackEntry trackEntry)
    {
        curAnimIndex++;
        PlayNextAnimation();
    }

    public override void Add_SkeletonGraphic(GameObject obj, string skinName)
    {

        try
        {
            // The "default" skin adds no component; otherwise a SkeletonGraphic sharing this data
            // asset is added and fitted to its parent.
            if (skinName == "default") return;
            Spine42.Unity.SkeletonGraphic skg = obj.AddComponent<Spine42.Unity.SkeletonGraphic>();
            skg.skeletonDataAsset = spineAnimation.skeletonDataAsset;
            skg.initialSkinName = skinName;
            skg.layoutScaleMode = Spine42.Unity.SkeletonGraphic.LayoutMode.FitInParent;
        }
        catch (System.Exception)
        {
            throw;
        }

    }
}

/*
 * Creates a Spine skeleton at runtime from the inherited atlas text, textures, material and
 * skeleton JSON, attaches it to parentTF, and offers control of animation, skin, shader, speed,
 * scale and slot alpha. LoadSpine must come first, since it creates spineAnimation and builds
 * anims2, skins2 and slotNames, the lists that SelectAnim, SelectSkin and PlayNextAnimation test
 * names against. SelectShader puts the shader on the shared material and calls ResetAnim, which
 * rebuilds the data and carries skin, slot alphas and any play-all run over to the new skeleton.
 * PlayAllAnims moves through anims2 one animation per Complete event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine41.Unity;
using Spine41;

public class SpineCreateControl41 : SpineControlBase
{
    /// <summary>
    /// Taken by LoadSpine from the loaded skeleton data; their names go into anims2 and skins2 for
    /// lookups.
    /// </summary>
    public ExposedList<Spine41.Animation> anims;
    public ExposedList<Skin> skins;

    /// <summary>
    /// Reused when already assigned; LoadSpine makes a new GameObject only when it is null.
    /// </summary>
    public SkeletonAnimation spineAnimation;
    SpineAtlasAsset atlasAsset;
    SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;

    /// <summary>
    /// Written by CombineSkin; ResetAnim checks characterSkin by reference against the skin on show
    /// and, if it matches, merges combinedSkins (the list object the caller passed) again from the
    /// rebuilt data.
    /// </summary>
    Spine41.Skin characterSkin;
    List<string> combinedSkins;

    public override void LoadSpine()
    {
        SkeletonDataAsset.pachedBytes = bytes_Skel;
        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true, null);
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        if (spineAnimation == null)
        {
            spineAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }

        // Takes parentTF's world position before parenting, and parenting keeps the world
        // position; FixScale then centers the bounds on parentTF regardless.
        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = runtimeSDA.name;
        curSpineAnimTF = spineAnimation.transform;

        // Initialize(true) builds the skeleton and animation state from runtimeSDA, so the reads
        // after it see the new skeleton.
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);

        spineAnimation.loop = loopSingleAnim;
 
        // skins2[0] below throws if the skeleton has no skins.
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;

        anims2 = new List<string>();
        skins2 = new List<string>();
 
        foreach (var item in anims)
        {
            anims2.Add(item.Name);
        }
        foreach (var item in skins)
        {
            skins2.Add(item.Name);
        }
        // A saved name is reused only when the new data still has it; otherwise the first
        // animation is chosen, or none if the list is empty. Skins follow the same rule.
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
        {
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

        // Applied after the pose is set because FixScale measures the rendered bounds.
        FixScale(animSizeScal);
        FixAnimSpeed(animSpeedScal);
        GetSlotNames();

        // The loading flag is set before the onSkelAnimCreate callback.
        loading = true;
        if (onSkelAnimCreate!=null)
        {
            onSkelAnimCreate();
        }
    }

    /// <summary>
    /// Rebuilds slotNames in skeleton slot order on every call; no slots leaves it empty.
    /// </summary>
    void GetSlotNames()
    {
        slotNames = new List<string>();
        var slots = spineAnimation.skeleton.Slots;
        if (slots.Count > 0)
        {
            foreach (var item in slots)
            {
                slotNames.Add(item.Data.Name);
            }
        }
    }

    /// <summary>
    /// Changes the alpha of the slot's color; the name must match a slot of the current skeleton.
    /// </summary>
    public override void SetSlots(string name, float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    /// <summary>
    /// 更新材质、贴图
    /// </summary>
    public override void ResetAnim()
    {
        // Read before the rebuild, because Initialize(true) replaces the skeleton; the old slots
        // hold the alphas and the old skin tells whether the merged skin was on show.
        var slots = spineAnimation.skeleton.Slots;
        var skin = spineAnimation.skeleton.Skin;
        // Rebuilds atlas and data so the new shader applies.
        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true,null);
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new AtlasAssetBase[] { atlasAsset };
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        runtimeSDA.GetSkeletonData(false);

        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        // The rebuilt skeleton takes back the chosen skin, or the combined one made anew from the
        // new data, and the slot alphas, and the new state a running play-all.
        if (characterSkin != null && skin == characterSkin) CombineSkin(combinedSkins); else SelectSkin(selectedSkin);
        // Copies each old slot's alpha onto the new skeleton's slot of the same name.
        foreach (var slot in slots) SetSlots(slot.Data.Name, slot.A);
        if (playingAllAnims) spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    public override void FixAnimSpeed(float radio)
    {
        // Saved in animSpeedScal so the next LoadSpine sets the same speed.
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        //必须调用一下，spine播放的时针不同步。设置spineAnimation.timeScale却不会生效的问题。
        spineAnimation.AnimationState.Update(0.2f);
    }
    /// <summary>
    /// 校正骨骼动画的缩放和位置
    /// </summary>
    /// <param name="radio2"></param>
    public override void FixScale(float radio2)
    {
        // Fits the skeleton to the main camera height: bounds spanning 0.2 of the viewport with
        // localScale.y of 1 give scal 5 and a uniform scale of 5 × animSizeScal; the current y
        // scale is multiplied in because the bounds already reflect it.
        animSizeScal = radio2;
        MeshRenderer meshRenderer = spineAnimation.GetComponent<MeshRenderer>();

        //右上角的世界坐标 
        Vector3 MaxPos = meshRenderer.bounds.center + meshRenderer.bounds.extents;
        //左下角的世界坐标
        Vector3 MinPos = meshRenderer.bounds.center - meshRenderer.bounds.extents;

        //相机里的坐标(标准化的)
        Vector3 MaxView = Camera.main.WorldToViewportPoint(MaxPos);
        Vector3 MinView = Camera.main.WorldToViewportPoint(MinPos);

        var scal = 1 / Mathf.Abs(MaxView.y - MinView.y);
        var ty = spineAnimation.transform.localScale.y;
        // Bounds spanning under a tenth of the viewport (0.08 gives scal 12.5) are not used, and
        // the scale becomes animSizeScal alone.
        if (scal > 10)
        {
            scal = 1;
            ty = 1;
        }
        spineAnimation.transform.localScale = scal * animSizeScal * Vector3.one * ty;
        // Shifts the object by the offset from parentTF to the renderer's bounds center, placing
        // that center on the parent's position.
        spineAnimation.transform.position -= meshRenderer.bounds.center - parentTF.position;
    }

    public override void FixScale()
    {
        FixScale(animSizeScal);
    }

    public override void SelectSkin(string name)
    {
        // Null, empty and unknown names are ignored and the skin stays as it is.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (!skins2.Contains(name))
        {
            return;
        }
        spineAnimation.skeleton.SetSkin(name);
        // Resetting slots to setup pose brings in the new skin's attachments; applying the
        // animation state afterwards restores the animated pose for the current frame.
        spineAnimation.skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
    }
    public override void SelectAnim(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        // Assigning an empty name first makes the next assignment a change, so choosing the
        // current animation restarts it.
        if (anims2.Contains(name))
        {
            spineAnimation.AnimationName = "";
            spineAnimation.AnimationName = name;
        }
    }
    public override void SelectShader(string name)
    {
        // Looks up the shader by name in array order; if none matches, shaderIndex stays -1 and
        // nothing is changed.
        shaderIndex = -1;
        for (int i = 0; i < shaders.Length; i++)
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
        // The shared material gets the shader first so ResetAnim's rebuilt atlas uses it;
        // afterwards the renderer's material copies are updated and assigned back, and Update(0)
        // reapplies the state with no time passing.
        material.shader = shaders[shaderIndex];
        ResetAnim();
        MeshRenderer meshRenderer = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            Material[] materials = meshRenderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] != null)
                {
                    materials[i].shader = shaders[shaderIndex];
                }
            }
            meshRenderer.materials = materials;
        }
        spineAnimation.AnimationState.Update(0);
    }

    public Shader tmpShader = Shader.Find("Spine41/Skeleton");

    public override void LoopAnim(bool loop)
    {
        // Saved so the end of a play-all run can restore it.
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }

    public override void PlayAllAnims()
    {
        // Clearing AnimationName keeps the first entry from matching the current name and being
        // skipped; the handler is removed before being added so calling again leaves one
        // subscription.
        curAnimIndex = 0;
        playingAllAnims = true;

        // 清空当前动画并重置为 empty 状态
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        // 订阅动画播放完的事件
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }
    /// <summary>
    /// For anims2 = [idle, attack, die]: index 0 plays idle once, each Complete raises the index
    /// and plays the next, and after die the index is 3, past the end, so the handler is removed
    /// and loopSingleAnim restored. An entry equal to the current name is skipped by recursing with
    /// the next index.
    /// </summary>
    private void PlayNextAnimation()
    {
        if (curAnimIndex < anims2.Count)
        {
            string animationName = anims2[curAnimIndex];
            if (spineAnimation.AnimationName == animationName)
            {
                curAnimIndex++;
                PlayNextAnimation();
                return;
            }

            else
            {
                spineAnimation.AnimationName = animationName;
                spineAnimation.loop = false;
            }
        }
        else
        {
            // 取消订阅事件，避免内存泄漏
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
            playingAllAnims = false;
            spineAnimation.loop = loopSingleAnim;
        }
    }
    /// <summary>
    /// Raised for any completing track entry of the state; with loop off each animation in the run
    /// completes once and advances the index by one.
    /// </summary>
    private void OnAnimationComplete(TrackEntry trackEntry)
    {
        curAnimIndex++;
        PlayNextAnimation(); // 播放下一个动画
    }
    
    /// <summary>
    /// Each call makes a new merged skin from the listed skins in order, skipping entries equal to
    /// "&lt;empty&gt;".
    /// </summary>
    public override void CombineSkin(List<string> SkinNames)
    {
        var skeleton = spineAnimation.Skeleton;
        //创建一个skeleton data用了找各个skin
        var skeletonData = skeleton.Data;
        //创建一个新的skin用于合并成一个skin
        characterSkin = new Spine41.Skin("CombinedSkin");
        combinedSkins = SkinNames;
        //具体合并什么样的skin可以通过界面选出图层
        foreach (var item in SkinNames)
        {
            if (item != "<empty>")
            {
                characterSkin.AddSkin(skeletonData.FindSkin(item));
            }
        }
        //并设置当前的skin覆盖当初spine里面从skins->default
        skeleton.SetSkin(characterSkin);
        //再次刷新使skin有效
        skeleton.SetSlotsToSetupPose();
    }
    public override void CombineAnim(List<string> AnimNames)
    {
        // Clears every track with zero mix time, then places the names one per track on tracks 0
        // to 7, each looping; given 12 names, the last four are not played.
        spineAnimation.AnimationState.SetEmptyAnimations(0f);
        for (int i = 0; i < AnimNames.Count; i++)
        {
            if (i > 7)
            {
                //spine最多叠加8个动画
                break;
            }
            spineAnimation.state.SetAnimation(i, AnimNames[i], true);
        }
    }
}

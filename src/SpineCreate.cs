/*
 * Drives one runtime-loaded Spine skeleton per instance, in three parallel classes for the
 * Spine35, Spine36 and Spine37 runtimes that override the same inherited members. LoadSpine builds
 * an atlas and skeleton data from inherited text assets and textures. It then creates or reuses a
 * SkeletonAnimation under parentTF, fills the name lists anims2, skins2 and slotNames, and
 * restores the chosen animation, skin, scale and speed before raising onSkelAnimCreate.
 * SelectShader rebuilds the data through ResetAnim, which puts back the skin, slot alphas and
 * play-all wiring. LoadSpine has to run first, since the other overrides work on the
 * spineAnimation and lists it sets up.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ExposedList35 = Spine35.ExposedList<Spine35.Animation>;
using ExposedList35S = Spine35.ExposedList<Spine35.Skin>;

using ExposedList36 = Spine36.ExposedList<Spine36.Animation>;
using ExposedList36S = Spine36.ExposedList<Spine36.Skin>;

using ExposedList37 = Spine37.ExposedList<Spine37.Animation>;
using ExposedList37S = Spine37.ExposedList<Spine37.Skin>;
using NAudio.Wave;

/// <summary>
/// Spine35 controller; it builds its atlas from the inherited tmpShader rather than from material,
/// so a shader change has to update tmpShader before the rebuild.
/// </summary>
public class SpineCreateControl35 : SpineControlBase
{
    /// <summary>
    /// Animations and skins of the loaded data; anims2 and skins2 hold just their names, and
    /// selections are checked against those lists.
    /// </summary>
    public ExposedList35 anims;
    public ExposedList35S skins;
    /// <summary>
    /// The rendered skeleton; the first LoadSpine creates its GameObject, and later loads reuse it
    /// and only swap its data asset.
    /// </summary>
    public Spine35.Unity.SkeletonAnimation spineAnimation;
    /// <summary>
    /// Atlas asset and data asset are made anew by each LoadSpine and ResetAnim, the data asset
    /// built on the atlas asset made just before it.
    /// </summary>
    private Spine35.Unity.AtlasAsset atlasAsset;
    private Spine35.Unity.SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    private Spine35.Skin characterSkin;


    /// <summary>
    /// Order matters: runtime assets, then the skeleton object, then the name lists, then
    /// selections, sizing and speed. SelectAnim and SelectSkin ignore names missing from anims2 and
    /// skins2, so they only work once the lists are filled.
    /// </summary>
    public override void LoadSpine()
    {
        // A static field, so every control of this runtime shares it; it is set ahead of creating
        // the data asset below.
        Spine35.Unity.SkeletonDataAsset.pachedBytes = bytes_Skel;
        atlasAsset = Spine35.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2,tmpShader, true);
        // The last argument is the skeleton scale: 0.01 turns 100 skeleton units into one Unity
        // unit.
        runtimeSDA = Spine35.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson,  atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        if (spineAnimation == null)
        {
            // Only the first load creates a GameObject; a reload keeps the object, its transform
            // and its scale.
            spineAnimation = Spine35.Unity.SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }
        // SetParent keeps world position by default, so a new unparented object ends up at
        // parentTF's world position.
        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = runtimeSDA.name;
        curSpineAnimTF = spineAnimation.transform;
        spineAnimation.skeletonDataAsset = runtimeSDA;
        // Initialize(true) rebuilds skeleton and animation state from the data asset just
        // assigned; the lists read below come from that new skeleton.
        spineAnimation.Initialize(true);
        spineAnimation.loop = loopSingleAnim;
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;
        // The name lists are made new on each load, so names from an earlier skeleton don't
        // linger.
        anims2 = new List<string>();
        skins2 = new List<string>();
        foreach (var item in anims)
        {
            anims2.Add(item.Name);
        }
        foreach (var sk in skins)
        {
            skins2.Add(sk.Name);
        }
        // skins2[0] assumes the data has at least one skin. A previous choice is kept only if the
        // new data still contains that name.
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
        {
            // With an empty animation list nothing is selected here.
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
        // FixScale measures the renderer bounds, so it runs once skeleton, animation and skin are
        // in place; both calls reapply the stored animSizeScal and animSpeedScal to the new
        // object.
        FixScale(animSizeScal);
        FixAnimSpeed(animSpeedScal);
        GetSlotNames();
        // loading is set and onSkelAnimCreate raised last, so listeners see filled anims2, skins2
        // and slotNames.
        loading = true;
        onSkelAnimCreate?.Invoke();
    }


    /// <summary>
    /// Lists slot names in the order of skeleton.Slots; a skeleton with no slots gives an empty
    /// list rather than leaving the old one.
    /// </summary>
    private void GetSlotNames()
    {
        slotNames = new List<string>();
        Spine35.ExposedList<Spine35.Slot> allSlots = spineAnimation.skeleton.Slots;
        if (allSlots.Count > 0)
        {
            foreach (Spine35.Slot item in allSlots)
            {
                slotNames.Add(item.Data.Name);
            }
        }        
    }

    /// <summary>
    /// Writes the alpha straight to the slot's A on the current skeleton, so name must match a slot
    /// there. ResetAnim uses it to copy old alphas onto a rebuilt skeleton.
    /// </summary>
    public override void SetSlots(string name,float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    /// <summary>
    /// Rebuilds atlas and data asset from the same source assets and reinitializes the existing
    /// object in place, so its transform and name stay as they were.
    /// </summary>
    public override void ResetAnim()
    {
        // Read before Initialize replaces the skeleton; these old Slot objects still carry the
        // alphas that are copied over by name.
        var slots = spineAnimation.skeleton.Slots;
        atlasAsset = Spine35.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);
        runtimeSDA = Spine35.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        // The data asset is pointed at only the new atlas before its skeleton data is read.
        runtimeSDA.atlasAssets = new Spine35.Unity.AtlasAsset[] { atlasAsset };
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        runtimeSDA.GetSkeletonData(false);
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        // The rebuilt skeleton takes back the chosen skin and the slot alphas, and the new state a
        // running play-all.
        SelectSkin(selectedSkin);
        foreach (var slot in slots) SetSlots(slot.Data.Name, slot.A);
        if (playingAllAnims) spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// Stores radio as animSpeedScal so reloads reapply it; timeScale multiplies playback speed, so
    /// 0.5 plays at half speed. The Update call also steps the state by a delta of 0.2.
    /// </summary>
    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    /// <summary>
    /// Scales the skeleton so its height is radio2 of the viewport height, then recentres it on
    /// parentTF. Example: bounds spanning 0.25 of the view with localScale.y 1 give gap 4, so
    /// radio2 0.5 gives scale 2 and a height of half the view. A span under 0.1, zero included,
    /// where 1/0 is Infinity, makes gap exceed 10; gap and trueY then fall back to 1 and the scale
    /// is radio2 alone.
    /// </summary>
    public override void FixScale(float radio2)
    {
        animSizeScal = radio2;
        MeshRenderer mr = spineAnimation.GetComponent<MeshRenderer>();
        Vector3 up = mr.bounds.center + mr.bounds.extents;
        Vector3 down = mr.bounds.center - mr.bounds.extents;
        Vector3 upView = Camera.main.WorldToViewportPoint(up); 
        Vector3 downView = Camera.main.WorldToViewportPoint(down);
        // Reciprocal of the skeleton's height as a fraction of viewport height.
        float gap = 1 / Mathf.Abs(upView.y - downView.y);
        // The current scale is multiplied in because the measured bounds already include it.
        float trueY = spineAnimation.transform.localScale.y;
        if (gap > 10)
        {
            gap = 1;
            trueY = 1;
        }
        spineAnimation.transform.localScale = (gap * radio2) * Vector3.one * trueY;
        // Moves the object by the offset between the renderer's bounds centre and parentTF, so the
        // mesh centre, not the pivot, lands on parentTF.
        spineAnimation.transform.position -= (mr.bounds.center - parentTF.position);
    }

    /// <summary>
    /// Reapplies the stored animSizeScal against the current bounds and camera.
    /// </summary>
    public override void FixScale()
    {
        FixScale(animSizeScal);
    }

    /// <summary>
    /// Ignores empty names and names missing from skins2, so a stale name leaves the skin as it is;
    /// it doesn't store selectedSkin. After SetSkin the slots return to setup pose and the current
    /// animation is applied again, so attachments keyed by the animation override the skin's
    /// defaults.
    /// </summary>
    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (skins2.Contains(name))
        {
            spineAnimation.skeleton.SetSkin(name);
            spineAnimation.skeleton.SetSlotsToSetupPose();
            spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
        }
    }

    /// <summary>
    /// Ignores empty or unknown names. Setting AnimationName to empty first clears the track, so
    /// the second assignment starts name afresh even when it is already playing.
    /// </summary>
    public override void SelectAnim(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (anims2.Contains(name))
        {
            spineAnimation.AnimationName = "";
            spineAnimation.AnimationName = name;
        }
    }

    /// <summary>
    /// Takes the first shader in shaders whose name matches; with no match shaderIndex stays -1 and
    /// nothing changes.
    /// </summary>
    public override void SelectShader(string name)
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
        if (shaderIndex < 0)
        {
            return;
        }
        // material and tmpShader are set before ResetAnim so the rebuilt atlas takes the new
        // shader.
        material.shader = shaders[shaderIndex];
        tmpShader = shaders[shaderIndex];
        ResetAnim();
        // The renderer's own material instances are switched as well; the edited array is written
        // back because materials hands out a copy of the array.
        MeshRenderer mr = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (mr != null)
        {
            Material[] mats = mr.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                if (mats[j] != null)
                {
                    mats[j].shader = shaders[shaderIndex];
                }
            }
            mr.materials = mats;
        }
        // A zero delta refreshes the state without moving playback on.
        spineAnimation.AnimationState.Update(0f);
    }

    /// <summary>
    /// Stored in loopSingleAnim so a reload and the end of a play-all restore it.
    /// </summary>
    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }

    /// <summary>
    /// Plays every name in anims2 once, in order, by chaining on Complete. Clearing AnimationName
    /// first keeps PlayNextAnimation from skipping index 0 as already playing, and the -= before +=
    /// keeps one subscription when this is called again during a run.
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        playingAllAnims = true;
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// Moves through anims2 from curAnimIndex, skipping a name equal to the one playing; loop false
    /// lets each one finish and raise Complete. Example with idle, walk, run: idle plays, each
    /// Complete moves on to walk and then run, and index 3 reaches Count, which unsubscribes and
    /// restores loopSingleAnim.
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

            // 重置当前动画状态
            spineAnimation.AnimationName = animationName;
            spineAnimation.loop = false;
        }
        else
        {
            // 所有动画播放完毕，停止播放并解除事件监听
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
            playingAllAnims = false;
            spineAnimation.loop = loopSingleAnim;
        }
    }

    /// <summary>
    /// The track entry isn't read; a completion on any track advances the index.
    /// </summary>
    private void OnAnimationComplete(Spine35.TrackEntry trackEntry)
    {
        curAnimIndex++;
        PlayNextAnimation();
    }

    public override void CombineSkin(List<string> SkinNames)
    {
    }

    /// <summary>
    /// Clears every track with zero mix time, then loops one name per track from track 0, up to
    /// eight; with ten names the last two are dropped. Names must exist in the data, and higher
    /// tracks apply over lower ones where they key the same properties.
    /// </summary>
    public override void CombineAnim(List<string> AnimNames)
    {
        spineAnimation.AnimationState.SetEmptyAnimations(0f);
        for (int i = 0; i < AnimNames.Count && i < 8; i++)
        {
            spineAnimation.state.SetAnimation(i, AnimNames[i], true);
        }
    }


}
/// <summary>
/// Spine36 controller; same flow as the Spine35 one, but its atlas is built from material and
/// CombineSkin merges several skins into one.
/// </summary>
public class SpineCreateControl36 : SpineControlBase
{
    public ExposedList36 anims;
    public ExposedList36S skins;
    public Spine36.Unity.SkeletonAnimation spineAnimation;
    private Spine36.Unity.AtlasAsset atlasAsset;
    private Spine36.Unity.SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    private Spine36.Skin characterSkin;
    /// <summary>
    /// Skin names last merged by CombineSkin, kept so ResetAnim can merge them again against
    /// rebuilt data.
    /// </summary>
    private List<string> combinedSkins;


    public override void LoadSpine()
    {
        Spine36.Unity.SkeletonDataAsset.pachedBytes = bytes_Skel;
        // material carries the shader into the atlas here, so SelectShader only changes
        // material.shader before rebuilding.
        atlasAsset = Spine36.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2,material, true);
        runtimeSDA = Spine36.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson,  atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        if (spineAnimation == null)
        {
            spineAnimation = Spine36.Unity.SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }
        // Placed and parented as in the Spine35 version, so the skeleton sits at parentTF's world
        // position.
        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = runtimeSDA.name;
        curSpineAnimTF = spineAnimation.transform;
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        spineAnimation.loop = loopSingleAnim;
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;
        anims2 = new List<string>();
        skins2 = new List<string>();
        foreach (var item in anims)
        {
            anims2.Add(item.Name);
        }
        foreach (var sk in skins)
        {
            skins2.Add(sk.Name);
        }
        if (string.IsNullOrEmpty(selectedAnim)|| !anims2.Contains(selectedAnim))
        {
            if (anims2.Count > 0) SelectAnim(anims2[0]);
        }
        else
        {
            SelectAnim(selectedAnim);
        }
        if (string.IsNullOrEmpty(selectedSkin)|| !skins2.Contains(selectedSkin))
        {
            SelectSkin(skins2[0]);
        }
        else
        {
            SelectSkin(selectedSkin);
        }
        // Stored animSizeScal and animSpeedScal are reapplied to the new object after skin
        // selection.
        FixScale(animSizeScal);
        FixAnimSpeed(animSpeedScal);
        GetSlotNames();
        loading = true;
        onSkelAnimCreate?.Invoke();
    }


    /// <summary>
    /// Rebuilt on each load from the skeleton's Slots order; the list feeds the per-slot alpha
    /// controls through SetSlots names.
    /// </summary>
    private void GetSlotNames()
    {
        slotNames = new List<string>();
        Spine36.ExposedList<Spine36.Slot> allSlots = spineAnimation.skeleton.Slots;
        if (allSlots.Count > 0)
        {
            foreach (Spine36.Slot item in allSlots)
            {
                slotNames.Add(item.Data.Name);
            }
        }
    }

    public override void SetSlots(string name, float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    /// <summary>
    /// Same rebuild as the Spine35 version, plus a check whether the skeleton wore a combined skin.
    /// </summary>
    public override void ResetAnim()
    {
        var slots = spineAnimation.skeleton.Slots;
        // Captured before Initialize replaces the skeleton, so it can be compared by reference
        // with characterSkin below.
        var skin = spineAnimation.skeleton.Skin;
        atlasAsset = Spine36.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = Spine36.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new Spine36.Unity.AtlasAsset[] { atlasAsset };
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

    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    public override void FixScale(float radio2)
    {
        animSizeScal = radio2;
        MeshRenderer mr = spineAnimation.GetComponent<MeshRenderer>();
        Vector3 up = mr.bounds.center + mr.bounds.extents;
        Vector3 down = mr.bounds.center - mr.bounds.extents;
        Vector3 upView = Camera.main.WorldToViewportPoint(up);
        Vector3 downView = Camera.main.WorldToViewportPoint(down);
        // Same sizing as the Spine35 version: 1 over the viewport height fraction, with the
        // fallback to 1 when it exceeds 10.
        float gap = 1 / Mathf.Abs(upView.y - downView.y);
        float trueY = spineAnimation.transform.localScale.y;
        if (gap > 10)
        {
            gap = 1;
            trueY = 1;
        }
        spineAnimation.transform.localScale = (gap * radio2) * Vector3.one * trueY;
        spineAnimation.transform.position -= (mr.bounds.center - parentTF.position);
    }

    public override void FixScale()
    {
        FixScale(animSizeScal);
    }

    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (skins2.Contains(name))
        {
            spineAnimation.skeleton.SetSkin(name);
            spineAnimation.skeleton.SetSlotsToSetupPose();
            spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
        }
    }

    public override void SelectAnim(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (anims2.Contains(name))
        {
            spineAnimation.AnimationName = "";
            spineAnimation.AnimationName = name;
        }
    }

    public override void SelectShader(string name)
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
        if (shaderIndex < 0)
        {
            return;
        }
        material.shader = shaders[shaderIndex];
        // Only material changed before this call; the atlas ResetAnim builds from material picks
        // the shader up.
        ResetAnim();
        MeshRenderer mr = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (mr != null)
        {
            Material[] mats = mr.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                if (mats[j] != null)
                {
                    mats[j].shader = shaders[shaderIndex];
                }
            }
            mr.materials = mats;
        }
        spineAnimation.AnimationState.Update(0f);
    }

    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }

    /// <summary>
    /// Same play-all chaining as the Spine35 version; curAnimIndex and playingAllAnims are the
    /// shared state ResetAnim reads.
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        playingAllAnims = true;
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    private void PlayNextAnimation()
    {
        // With anims2 empty the else branch runs at once and ends the run.
        if (curAnimIndex < anims2.Count)
        {
            string animationName = anims2[curAnimIndex];

            if (spineAnimation.AnimationName == animationName)
            {
                curAnimIndex++;
                PlayNextAnimation();
                return;
            }

            // 重置当前动画状态
            spineAnimation.AnimationName = animationName;
            spineAnimation.loop = false;
        }
        else
        {
            // 所有动画播放完毕，停止播放并解除事件监听
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
            playingAllAnims = false;
            spineAnimation.loop = loopSingleAnim;
        }
    }

    private void OnAnimationComplete(Spine36.TrackEntry trackEntry)
    {
        curAnimIndex++;
        PlayNextAnimation();
    }

    /// <summary>
    /// Builds a fresh skin named CombinedSkin from the listed skins' attachments in list order,
    /// skipping the literal &lt;empty&gt; entry, and puts it on the skeleton in setup pose. Names
    /// must exist in the data. combinedSkins keeps the caller's list itself, not a copy, so later
    /// edits to it change what ResetAnim rebuilds.
    /// </summary>
    public override void CombineSkin(List<string> SkinNames)
    {
        Spine36.Skeleton skeleton = spineAnimation.Skeleton;
        Spine36.SkeletonData data = skeleton.Data;
        characterSkin = new Spine36.Skin("CombinedSkin");
        combinedSkins = SkinNames;
        foreach (var skinName in SkinNames)
        {
            if (skinName != "<empty>")
                Spine36.Unity.Modules.AttachmentTools.SkinUtilities.Append(characterSkin, data.FindSkin(skinName));
        }
        // Unlike SelectSkin, the animation state isn't applied again after the setup pose here.
        skeleton.SetSkin(characterSkin);
        skeleton.SetSlotsToSetupPose();
    }

    public override void CombineAnim(List<string> AnimNames)
    {
        // Same layout as the Spine35 version: empty tracks first, then up to eight looping layers.
        spineAnimation.AnimationState.SetEmptyAnimations(0f);
        for (int i = 0; i < AnimNames.Count && i < 8; i++)
        {
            spineAnimation.state.SetAnimation(i, AnimNames[i], true);
        }
    }
}
/// <summary>
/// Spine37 controller; it matches the Spine36 one except that it uses SpineAtlasAsset and types the
/// data asset's atlas array as AtlasAssetBase.
/// </summary>
public class SpineCreateControl37 : SpineControlBase
{
    public ExposedList37 anims;
    public ExposedList37S skins;
    public Spine37.Unity.SkeletonAnimation spineAnimation;
    private Spine37.Unity.SpineAtlasAsset atlasAsset;
    private Spine37.Unity.SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    private Spine37.Skin characterSkin;
    private List<string> combinedSkins;
    /// <summary>
    /// Shader.Find runs when the instance is constructed and gives null if no shader of that name
    /// is in the build; LoadSpine here builds the atlas from material.
    /// </summary>
    public Shader tmpShader = Shader.Find("Spine37/Skeleton");

    public override void LoadSpine()
    {
        Spine37.Unity.SkeletonDataAsset.pachedBytes = bytes_Skel;
        // SpineAtlasAsset is this runtime's atlas type; it goes into an AtlasAssetBase array in
        // ResetAnim.
        atlasAsset = Spine37.Unity.SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = Spine37.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        if (spineAnimation == null)
        {
            spineAnimation = Spine37.Unity.SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }
        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = runtimeSDA.name;
        curSpineAnimTF = spineAnimation.transform;
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        spineAnimation.loop = loopSingleAnim;
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;
        anims2 = new List<string>();
        skins2 = new List<string>();
        foreach (var item in anims)
        {
            anims2.Add(item.Name);
        }
        foreach (var sk in skins)
        {
            skins2.Add(sk.Name);
        }
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
        {
            // The skin fallback below needs at least one skin in the loaded data.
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
        // As in the other versions, sizing follows skin selection so the measured bounds belong to
        // the current skin.
        FixScale(animSizeScal);
        FixAnimSpeed(animSpeedScal);
        GetSlotNames();
        loading = true;
        onSkelAnimCreate?.Invoke();
    }


    private void GetSlotNames()
    {
        slotNames = new List<string>();
        Spine37.ExposedList<Spine37.Slot> allSlots = spineAnimation.skeleton.Slots;
        if (allSlots.Count > 0)
        {
            foreach (Spine37.Slot item in allSlots)
            {
                slotNames.Add(item.Data.Name);
            }
        }
    }

    public override void SetSlots(string name, float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    public override void ResetAnim()
    {
        var slots = spineAnimation.skeleton.Slots;
        // Captured before Initialize, as in the Spine36 version, for the reference check against
        // characterSkin.
        var skin = spineAnimation.skeleton.Skin;
        atlasAsset = Spine37.Unity.SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = Spine37.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        // The array type is the base class here and holds only the new atlas.
        runtimeSDA.atlasAssets = new Spine37.Unity.AtlasAssetBase[] { atlasAsset };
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

    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    public override void FixScale(float radio2)
    {
        animSizeScal = radio2;
        MeshRenderer mr = spineAnimation.GetComponent<MeshRenderer>();
        Vector3 up = mr.bounds.center + mr.bounds.extents;
        Vector3 down = mr.bounds.center - mr.bounds.extents;
        Vector3 upView = Camera.main.WorldToViewportPoint(up);
        Vector3 downView = Camera.main.WorldToViewportPoint(down);
        // Example: a skeleton spanning 0.05 of the view gives gap 20, over 10, so the scale resets
        // to radio2 alone.
        float gap = 1 / Mathf.Abs(upView.y - downView.y);
        float trueY = spineAnimation.transform.localScale.y;
        if (gap > 10)
        {
            gap = 1;
            trueY = 1;
        }
        spineAnimation.transform.localScale = (gap * radio2) * Vector3.one * trueY;
        spineAnimation.transform.position -= (mr.bounds.center - parentTF.position);
    }

    public override void FixScale()
    {
        FixScale(animSizeScal);
    }

    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (skins2.Contains(name))
        {
            spineAnimation.skeleton.SetSkin(name);
            spineAnimation.skeleton.SetSlotsToSetupPose();
            spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
        }
    }

    public override void SelectAnim(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (anims2.Contains(name))
        {
            spineAnimation.AnimationName = "";
            spineAnimation.AnimationName = name;
        }
    }

    public override void SelectShader(string name)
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
        if (shaderIndex < 0)
        {
            return;
        }
        material.shader = shaders[shaderIndex];
        // The rebuilt atlas takes its shader from material; the renderer's materials are switched
        // afterwards as well.
        ResetAnim();
        MeshRenderer mr = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (mr != null)
        {
            Material[] mats = mr.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                if (mats[j] != null)
                {
                    mats[j].shader = shaders[shaderIndex];
                }
            }
            mr.materials = mats;
        }
        spineAnimation.AnimationState.Update(0f);
    }

    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }

    /// <summary>
    /// Handlers added here stay across a ResetAnim only because ResetAnim subscribes again while
    /// playingAllAnims is set.
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        playingAllAnims = true;
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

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

            // 重置当前动画状态
            spineAnimation.AnimationName = animationName;
            spineAnimation.loop = false;
        }
        else
        {
            // 所有动画播放完毕，停止播放并解除事件监听
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
            playingAllAnims = false;
            spineAnimation.loop = loopSingleAnim;
        }
    }

    /// <summary>
    /// Any completion on the state advances the index; the entry argument isn't read.
    /// </summary>
    private void OnAnimationComplete(Spine37.TrackEntry trackEntry)
    {
        curAnimIndex++;
        PlayNextAnimation();
    }

    /// <summary>
    /// Each call replaces characterSkin, so ResetAnim recognises only the latest combined skin.
    /// </summary>
    public override void CombineSkin(List<string> SkinNames)
    {
        Spine37.Skeleton skeleton = spineAnimation.Skeleton;
        Spine37.SkeletonData data = skeleton.Data;
        characterSkin = new Spine37.Skin("CombinedSkin");
        combinedSkins = SkinNames;
        foreach (var skinName in SkinNames)
        {
            if (skinName != "<empty>")
                Spine37.Unity.Modules.AttachmentTools.SkinUtilities.Append(characterSkin, data.FindSkin(skinName));
        }
        skeleton.SetSkin(characterSkin);
        skeleton.SetSlotsToSetupPose();
    }

    public override void CombineAnim(List<string> AnimNames)
    {
        // SetEmptyAnimations(0f) puts an empty animation with no mix on every track, clearing
        // earlier layers before the new ones start.
        spineAnimation.AnimationState.SetEmptyAnimations(0f);
        for (int i = 0; i < AnimNames.Count && i < 8; i++)
        {
            spineAnimation.state.SetAnimation(i, AnimNames[i], true);
        }
    }
}

/*
 * Builds and drives a Spine skeleton at runtime for three Spine runtimes, with one
 * SpineControlBase subclass per runtime and nearly the same logic in each. Loading reads the
 * skeleton JSON, atlas text, textures and shader held in base-class fields. It builds an atlas and
 * skeleton data, creates or reuses a SkeletonAnimation under parentTF, fills the anims2 and skins2
 * name lists, and restores the selected animation and skin. It then fits scale and speed and
 * raises onSkelAnimCreate. Every later SelectAnim and SelectSkin call checks those name lists, so
 * a load must come first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;
using Spine21;
using Spine30;
using Spine34;

/// <summary>
/// Spine 2.1 variant. Its load is asynchronous because it waits for the mesh to get non-zero bounds
/// before fitting the scale.
/// </summary>
public class SpineCreateControl21 : SpineControlBase
{
	public Spine21.SkeletonAnimation spineAnimation;
	Spine21.AtlasAsset atlasAsset;
	Spine21.SkeletonDataAsset runtimeSDA;
	
	/// <summary>
	/// 根据资源创建新的Spine
	/// </summary>
	public override void LoadSpine()
	{
		// The call returns at the first await, so loading and onSkelAnimCreate are only set once
		// the bounds wait below ends.
		Task task = LoadSpineAsync();
		// An error before the first await is thrown here, so the caller sees it as with the other runtimes.
		if (task.IsFaulted) task.GetAwaiter().GetResult();
	}

	public async Task LoadSpineAsync()
	{
		Spine21.SkeletonDataAsset.pachedBytes = bytes_Skel;
		atlasAsset = Spine21.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

		runtimeSDA = Spine21.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
		runtimeSDA.GetSkeletonData(false);
		runtimeSDA.name = skeletonJson.name + "_SkeletonData";

		// An existing SkeletonAnimation is reused, so a repeated load swaps its data asset instead
		// of creating another GameObject.
		if (spineAnimation == null)
		{
			spineAnimation = Spine21.SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
		}

		// This is set before SetParent, which by default keeps the world position, so a new root
		// object ends up on parentTF's world position.
		spineAnimation.transform.localPosition = parentTF.position;
		spineAnimation.transform.SetParent(parentTF);
		spineAnimation.transform.gameObject.name = runtimeSDA.name;
		curSpineAnimTF = spineAnimation.transform;
		spineAnimation.skeletonDataAsset = runtimeSDA;
		// The name is cleared before Reset, and SelectAnim below sets it again.
		spineAnimation.AnimationName = "";
		spineAnimation.Reset();
		spineAnimation.loop = loopSingleAnim;

		Spine21.SkeletonData skeletonData = spineAnimation.state.Data.skeletonData;
		// In this runtime the name lists come straight from the skeleton data rather than being
		// built from Animation and Skin objects as in the other two classes.
		anims2 = skeletonData.anims;
		skins2 = skeletonData.skins2;

		// SelectAnim repeats the membership test; this test only decides whether to fall back to
		// the first entry.
		if (!string.IsNullOrEmpty(selectedAnim) && anims2.Contains(selectedAnim))
		{
			SelectAnim(selectedAnim);
		}
		else
		{
			// This falls back to the first animation, if the skeleton has one.
			if (anims2.Count > 0) SelectAnim(anims2[0]);
		}
		if (!string.IsNullOrEmpty(selectedSkin) && skins2.Contains(selectedSkin))
		{
			SelectSkin(selectedSkin);
		}
		else
		{
			// The fallback indexes the first skin, so skins2 needs at least one entry here.
			SelectSkin(skins2[0]);
		}

		var renderer = spineAnimation.GetComponent<MeshRenderer>();
		// With zero extents FixScale would divide by a zero height: 1/0 gives infinity, which is
		// above 10 and forces the unfitted scale. The loop polls every 100 ms until the mesh has
		// width.
		while (renderer.bounds.extents.x == 0)
		{
			await Task.Run(async () =>
			{
				await Task.Delay(100);
			});
		}

		// FixScale must follow the bounds wait and the skin choice, because it measures the
		// rendered mesh.
		FixScale(animSizeScal);
		FixAnimSpeed(animSpeedScal);
		GetSlotNames();
		loading = true;
		onSkelAnimCreate?.Invoke();
	}

	void GetSlotNames()
	{
		// The list is rebuilt on each call, in the skeleton's slot order.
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

	public override void SetSlots(string name, float alpha)
	{
		// A is the alpha of the slot's color. The name has to match a slot of the current
		// skeleton.
		spineAnimation.skeleton.FindSlot(name).A = alpha;
	}

	public override void ResetAnim()
	{
		// The slots are read from the skeleton as it is before the rebuild, so their alphas can be
		// copied onto the new one below.
		var slots = spineAnimation.skeleton.Slots;
		// tmpShader feeds the atlas here, which is why SelectShader assigns it before calling this
		// method.
		atlasAsset = Spine21.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

		runtimeSDA = Spine21.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
		runtimeSDA.atlasAssets = new Spine21.AtlasAsset[] { atlasAsset };
		runtimeSDA.name = skeletonJson.name + "_SkeletonData";
		runtimeSDA.GetSkeletonData(false);
		spineAnimation.skeletonDataAsset = runtimeSDA;
		spineAnimation.Reset();
		// The rebuilt skeleton takes back the chosen skin and the slot alphas, and the new state a
		// running play-all.
		SelectSkin(selectedSkin);
		foreach (var slot in slots) SetSlots(slot.Data.Name, slot.A);
		if (playingAllAnims) spineAnimation.state.Complete += OnAnimationComplete;
	}

	/// <summary>
	/// 动画速度
	/// </summary>
	public override void FixAnimSpeed(float radio)
	{
		animSpeedScal = radio;

		spineAnimation.timeScale = radio;
		// This applies an immediate 0.2-second step to the state, so the new speed shows at once.
		spineAnimation.state.Update(0.2f);
	}

	/// <summary>
	/// 调整大小比例
	/// </summary>
	public override void FixScale(float radio2)
	{
		animSizeScal = radio2;

		var meshRenderer = spineAnimation.GetComponent<MeshRenderer>();
		// These are two opposite corners of the world-space bounding box.
		Vector3 a = meshRenderer.bounds.center + meshRenderer.bounds.extents;
		Vector3 b = meshRenderer.bounds.center - meshRenderer.bounds.extents;
		Vector3 pos1 = Camera.main.WorldToViewportPoint(a);
		Vector3 pos2 = Camera.main.WorldToViewportPoint(b);
		// radio1 is the inverse of the box's height as a fraction of the viewport. If the box
		// covers 0.25 of the height with scale 1 and radio2 0.8, the new scale is 4 * 0.8 * 1 =
		// 3.2. If the box then covers 0.8, a second call gives 1.25 * 0.8 * 3.2 = 3.2, so the
		// scale holds.
		float radio1 = 1 / Mathf.Abs(pos1.y - pos2.y);
		var y1 = spineAnimation.transform.localScale.y;
		// A box under a tenth of the viewport height, including zero height, resets both factors,
		// so the scale becomes plain radio2.
		if (radio1 > 10)
		{
			radio1 = 1;
			y1 = 1;
		}
		spineAnimation.transform.localScale = radio1 * radio2 * Vector3.one * y1;
		// This moves the object by the gap between the mesh's bounds center and parentTF,
		// centering it on the parent.
		spineAnimation.transform.position -= meshRenderer.bounds.center - parentTF.position;
	}

	public override void FixScale()
	{
		FixScale(animSizeScal);
	}

	/// <summary>
	/// 挑选皮肤
	/// </summary>
	public override void SelectSkin(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			if (skins2.Contains(name))
			{
				spineAnimation.skeleton.SetSkin(name);
				// Setup pose brings in the new skin's attachments. Applying the state then puts
				// the current animation's pose back on top.
				spineAnimation.skeleton.SetSlotsToSetupPose();
				spineAnimation.state.Apply(spineAnimation.skeleton);
			}
		}
	}

	/// <summary>
	/// 挑选动作
	/// </summary>
	public override void SelectAnim(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			if (anims2.Contains(name))
			{
				// Clearing first means assigning any name, even the one already playing, starts
				// from an empty name.
				spineAnimation.AnimationName = "";
				spineAnimation.AnimationName = name;
			}
		}
	}

	/// <summary>
	/// 挑选Shader
	/// </summary>
	public override void SelectShader(string name)
	{
		// This is a linear search taking the first shader with a matching name. An unknown name
		// leaves shader, material and skeleton untouched.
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
		tmpShader = shaders[shaderIndex];
		// The skeleton is rebuilt with the new shader. The renderer's materials are patched
		// afterwards.
		ResetAnim();

		MeshRenderer renderer = spineAnimation.transform.GetComponent<MeshRenderer>();
		if (renderer != null)
		{
			// Renderer.materials returns per-renderer instances, so they are edited and then
			// assigned back as an array.
			var mats = renderer.materials;
			for (int i = 0; i < mats.Length; i++)
			{
				if (mats[i] != null)
				{
					mats[i].shader = shaders[shaderIndex];
				}
			}
			renderer.materials = mats;
		}
		// A zero step refreshes the state without advancing time.
		spineAnimation.state.Update(0);
	}

	/// <summary>
	/// 循环播放动画
	/// </summary>
	public override void LoopAnim(bool loop)
	{
		// The stored value is what LoadSpine applies and what play-all restores when it finishes.
		loopSingleAnim = loop;
		spineAnimation.loop = loop;
	}

	public override void PlayAllAnims()
	{
		curAnimIndex = 0;
		playingAllAnims = true;
		// Clearing the name keeps PlayNextAnimation's equality check from skipping the first
		// animation if it is already playing.
		spineAnimation.AnimationName = "";
		PlayNextAnimation();
		// Removing before adding keeps a single handler when play-all is started again.
		spineAnimation.state.Complete -= OnAnimationComplete;
		spineAnimation.state.Complete += OnAnimationComplete;
	}

	void PlayNextAnimation()
	{
		if (curAnimIndex < anims2.Count)
		{
			var animName = anims2[curAnimIndex];
			// An entry equal to the current animation is skipped by recursing to the next index.
			if (spineAnimation.AnimationName == animName)
			{
				curAnimIndex++;
				PlayNextAnimation();
				return;
			}
			spineAnimation.AnimationName = animName;
			// Looping is off so each animation completes once and triggers the next.
			spineAnimation.loop = false;
		}
		else
		{
			// Past the last index, play-all ends and the user's loop setting returns.
			spineAnimation.state.Complete -= OnAnimationComplete;
			playingAllAnims = false;
			spineAnimation.loop = loopSingleAnim;
		}
	}
	/// <summary>
	/// Any completion on any track advances the index; the arguments are not used. For example,
	/// with [idle, run], idle completing starts run, and run completing ends play-all.
	/// </summary>
	void OnAnimationComplete(Spine21.AnimationState state, int trackIndex, int loopCount)
	{
		curAnimIndex++;
		PlayNextAnimation();
	}
}

/// <summary>
/// Spine 3.0 variant. It loads synchronously with no wait for bounds, and builds the name lists
/// from the skeleton data's Animation and Skin lists.
/// </summary>
public class SpineCreateControl30 : SpineControlBase
{
	/// <summary>
	/// These are the runtime's own animation and skin lists, kept public beside the anims2 and
	/// skins2 name lists.
	/// </summary>
	public Spine30.ExposedList<Spine30.Animation> anims;
	public Spine30.ExposedList<Spine30.Skin> skins;
	public Spine30.Unity.SkeletonAnimation spineAnimation;
	Spine30.Unity.AtlasAsset atlasAsset;
	Spine30.Unity.SkeletonDataAsset runtimeSDA;

	/// <summary>
	/// 根据资源创建新的Spine
	/// </summary>
	public override void LoadSpine()
	{
		Spine30.Unity.SkeletonDataAsset.pachedBytes = bytes_Skel;
		atlasAsset = Spine30.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

		runtimeSDA = Spine30.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
		runtimeSDA.GetSkeletonData(false);
		runtimeSDA.name = skeletonJson.name + "_SkeletonData";

		if (spineAnimation == null)
		{
			spineAnimation = Spine30.Unity.SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
		}

		spineAnimation.transform.localPosition = parentTF.position;
		spineAnimation.transform.SetParent(parentTF);
		spineAnimation.transform.gameObject.name = runtimeSDA.name;
		curSpineAnimTF = spineAnimation.transform;
		spineAnimation.skeletonDataAsset = runtimeSDA;

		// Initialize with true rebuilds the skeleton and state from the newly assigned data asset.
		spineAnimation.Initialize(true);

		spineAnimation.loop = loopSingleAnim;

		anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
		skins = spineAnimation.skeleton.Data.Skins;

		// The name lists are replaced on each load, so selections are checked against the current
		// skeleton only.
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
		if (!string.IsNullOrEmpty(selectedAnim) && anims2.Contains(selectedAnim))
		{
			SelectAnim(selectedAnim);
		}
		else
		{
			if (anims2.Count > 0) SelectAnim(anims2[0]);
		}
		if (!string.IsNullOrEmpty(selectedSkin) && skins2.Contains(selectedSkin))
		{
			SelectSkin(selectedSkin);
		}
		else
		{
			SelectSkin(skins2[0]);
		}

		// This runs right after setup. If the mesh has no bounds yet, the height fraction is zero,
		// the infinite ratio trips the threshold, and the scale falls back to radio2.
		FixScale(animSizeScal);
		FixAnimSpeed(animSpeedScal);
		GetSlotNames();
		loading = true;
		onSkelAnimCreate?.Invoke();
	}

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

	public override void SetSlots(string name, float alpha)
	{
		spineAnimation.skeleton.FindSlot(name).A = alpha;
	}

	public override void ResetAnim()
	{
		// The old slots are captured before Initialize replaces the skeleton, so their alphas can
		// be reapplied.
		var slots = spineAnimation.skeleton.Slots;
		atlasAsset = Spine30.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

		runtimeSDA = Spine30.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
		runtimeSDA.atlasAssets = new Spine30.Unity.AtlasAsset[] { atlasAsset };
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
	/// 动画速度
	/// </summary>
	public override void FixAnimSpeed(float radio)
	{
		animSpeedScal = radio;

		spineAnimation.timeScale = radio;
		spineAnimation.AnimationState.Update(0.2f);
	}

	/// <summary>
	/// 调整大小比例
	/// </summary>
	public override void FixScale(float radio2)
	{
		animSizeScal = radio2;

		var meshRenderer = spineAnimation.GetComponent<MeshRenderer>();
		Vector3 a = meshRenderer.bounds.center + meshRenderer.bounds.extents;
		Vector3 b = meshRenderer.bounds.center - meshRenderer.bounds.extents;
		Vector3 pos1 = Camera.main.WorldToViewportPoint(a);
		Vector3 pos2 = Camera.main.WorldToViewportPoint(b);
		// This is the same fit as in the 2.1 class: the inverse of the viewport height fraction,
		// times radio2 and the current y scale.
		float radio1 = 1 / Mathf.Abs(pos1.y - pos2.y);
		var y1 = spineAnimation.transform.localScale.y;
		if (radio1 > 10)
		{
			radio1 = 1;
			y1 = 1;
		}
		spineAnimation.transform.localScale = radio1 * radio2 * Vector3.one * y1;
		spineAnimation.transform.position -= meshRenderer.bounds.center - parentTF.position;
	}

	public override void FixScale()
	{
		FixScale(animSizeScal);
	}

	/// <summary>
	/// 挑选皮肤
	/// </summary>
	public override void SelectSkin(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			if (skins2.Contains(name))
			{
				spineAnimation.skeleton.SetSkin(name);
				spineAnimation.skeleton.SetSlotsToSetupPose();
				spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
			}
		}
	}

	public override void SelectAnim(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			if (anims2.Contains(name))
			{
				spineAnimation.AnimationName = "";//必须加上 之前动作才会结束
				spineAnimation.AnimationName = name;
			}
		}
	}

	/// <summary>
	/// 挑选Shader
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

		material.shader = shaders[shaderIndex];
		tmpShader = shaders[shaderIndex];
		// The rebuild uses tmpShader, which is set just above.
		ResetAnim();

		MeshRenderer renderer = spineAnimation.transform.GetComponent<MeshRenderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials;
			for (int i = 0; i < mats.Length; i++)
			{
				if (mats[i] != null)
				{
					mats[i].shader = shaders[shaderIndex];
				}
			}
			renderer.materials = mats;
		}
		spineAnimation.AnimationState.Update(0);
	}

	/// <summary>
	/// 循环播放动画
	/// </summary>
	public override void LoopAnim(bool loop)
	{
		loopSingleAnim = loop;
		spineAnimation.loop = loop;
	}

	public override void PlayAllAnims()
	{
		curAnimIndex = 0;
		playingAllAnims = true;
		spineAnimation.AnimationName = "";
		PlayNextAnimation();
		// This unsubscribe keeps repeated PlayAllAnims calls from stacking handlers.
		spineAnimation.AnimationState.Complete -= OnAnimationComplete;
		spineAnimation.AnimationState.Complete += OnAnimationComplete;
	}

	void PlayNextAnimation()
	{
		if (curAnimIndex < anims2.Count)
		{
			var animName = anims2[curAnimIndex];
			// If the current name equals this entry, the index moves on and the method recurses.
			if (spineAnimation.AnimationName == animName)
			{
				curAnimIndex++;
				PlayNextAnimation();
				return;
			}
			spineAnimation.AnimationName = animName;
			spineAnimation.loop = false;
		}
		else
		{
			// The handler is removed once every name has been played, and the stored loop flag is
			// restored.
			spineAnimation.AnimationState.Complete -= OnAnimationComplete;
			playingAllAnims = false;
			spineAnimation.loop = loopSingleAnim;
		}
	}

	/// <summary>
	/// The completion handler moves the play-all index forward by one whatever the track.
	/// </summary>
	void OnAnimationComplete(Spine30.AnimationState state, int trackIndex, int loopCount)
	{
		curAnimIndex++;
		PlayNextAnimation();
	}
}

/// <summary>
/// Spine 3.4 variant, with the same flow as the 3.0 class on its own runtime types.
/// </summary>
public class SpineCreateControl34 : SpineControlBase
{
	public Spine34.ExposedList<Spine34.Animation> anims;
	public Spine34.ExposedList<Spine34.Skin> skins;
	public Spine34.Unity.SkeletonAnimation spineAnimation;
	Spine34.Unity.AtlasAsset atlasAsset;
	Spine34.Unity.SkeletonDataAsset runtimeSDA;

	/// <summary>
	/// 根据资源创建新的Spine
	/// </summary>
	public override void LoadSpine()
	{
		Spine34.Unity.SkeletonDataAsset.pachedBytes = bytes_Skel;
		atlasAsset = Spine34.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

		runtimeSDA = Spine34.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
		runtimeSDA.GetSkeletonData(false);
		runtimeSDA.name = skeletonJson.name + "_SkeletonData";

		if (spineAnimation == null)
		{
			spineAnimation = Spine34.Unity.SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
		}

		spineAnimation.transform.localPosition = parentTF.position;
		spineAnimation.transform.SetParent(parentTF);
		spineAnimation.transform.gameObject.name = runtimeSDA.name;
		curSpineAnimTF = spineAnimation.transform;
		spineAnimation.skeletonDataAsset = runtimeSDA;

		// Initialize with true rebuilds the skeleton and state from the newly assigned data asset.
		spineAnimation.Initialize(true);

		spineAnimation.loop = loopSingleAnim;

		anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
		skins = spineAnimation.skeleton.Data.Skins;

		// The name lists are rebuilt from the skeleton data and gate SelectAnim and SelectSkin.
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
		if (!string.IsNullOrEmpty(selectedAnim) && anims2.Contains(selectedAnim))
		{
			SelectAnim(selectedAnim);
		}
		else
		{
			if (anims2.Count > 0) SelectAnim(anims2[0]);
		}
		if (!string.IsNullOrEmpty(selectedSkin) && skins2.Contains(selectedSkin))
		{
			SelectSkin(selectedSkin);
		}
		else
		{
			// The fallback is the first skin in the data, so at least one skin must exist.
			SelectSkin(skins2[0]);
		}

		// There is no bounds wait here. Zero bounds make the ratio infinite and the scale falls
		// back to radio2.
		FixScale(animSizeScal);
		FixAnimSpeed(animSpeedScal);
		GetSlotNames();
		loading = true;
		onSkelAnimCreate?.Invoke();
	}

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

	public override void SetSlots(string name, float alpha)
	{
		spineAnimation.skeleton.FindSlot(name).A = alpha;
	}

	public override void ResetAnim()
	{
		// Slots are read before the rebuild, so the old alphas are carried over below.
		var slots = spineAnimation.skeleton.Slots;
		atlasAsset = Spine34.Unity.AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

		runtimeSDA = Spine34.Unity.SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
		runtimeSDA.atlasAssets = new Spine34.Unity.AtlasAsset[] { atlasAsset };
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
	/// 动画速度
	/// </summary>
	public override void FixAnimSpeed(float radio)
	{
		animSpeedScal = radio;

		spineAnimation.timeScale = radio;
		spineAnimation.AnimationState.Update(0.2f);
	}

	/// <summary>
	/// 调整大小比例
	/// </summary>
	public override void FixScale(float radio2)
	{
		animSizeScal = radio2;

		var meshRenderer = spineAnimation.GetComponent<MeshRenderer>();
		Vector3 a = meshRenderer.bounds.center + meshRenderer.bounds.extents;
		Vector3 b = meshRenderer.bounds.center - meshRenderer.bounds.extents;
		Vector3 pos1 = Camera.main.WorldToViewportPoint(a);
		Vector3 pos2 = Camera.main.WorldToViewportPoint(b);
		float radio1 = 1 / Mathf.Abs(pos1.y - pos2.y);
		var y1 = spineAnimation.transform.localScale.y;
		// A box under a tenth of the viewport height resets both factors, giving a scale of
		// radio2.
		if (radio1 > 10)
		{
			radio1 = 1;
			y1 = 1;
		}
		spineAnimation.transform.localScale = radio1 * radio2 * Vector3.one * y1;
		// This recenters the mesh's bounds on parentTF's position.
		spineAnimation.transform.position -= meshRenderer.bounds.center - parentTF.position;
	}

	public override void FixScale()
	{
		FixScale(animSizeScal);
	}

	/// <summary>
	/// 挑选皮肤
	/// </summary>
	public override void SelectSkin(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			if (skins2.Contains(name))
			{
				spineAnimation.skeleton.SetSkin(name);
				spineAnimation.skeleton.SetSlotsToSetupPose();
				spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
			}
		}
	}

	public override void SelectAnim(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			if (anims2.Contains(name))
			{
				spineAnimation.AnimationName = "";//必须加上 之前动作才会结束
				spineAnimation.AnimationName = name;
			}
		}
	}

	/// <summary>
	/// 挑选Shader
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

		material.shader = shaders[shaderIndex];
		tmpShader = shaders[shaderIndex];
		// The rebuild uses tmpShader, and then the live materials get the same shader.
		ResetAnim();

		MeshRenderer renderer = spineAnimation.transform.GetComponent<MeshRenderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials;
			for (int i = 0; i < mats.Length; i++)
			{
				if (mats[i] != null)
				{
					mats[i].shader = shaders[shaderIndex];
				}
			}
			renderer.materials = mats;
		}
		spineAnimation.AnimationState.Update(0);
	}

	/// <summary>
	/// 循环播放动画
	/// </summary>
	public override void LoopAnim(bool loop)
	{
		loopSingleAnim = loop;
		spineAnimation.loop = loop;
	}

	public override void PlayAllAnims()
	{
		curAnimIndex = 0;
		playingAllAnims = true;
		// The name is cleared so the first entry is not skipped as already playing.
		spineAnimation.AnimationName = "";
		PlayNextAnimation();
		spineAnimation.AnimationState.Complete -= OnAnimationComplete;
		spineAnimation.AnimationState.Complete += OnAnimationComplete;
	}

	void PlayNextAnimation()
	{
		if (curAnimIndex < anims2.Count)
		{
			var animName = anims2[curAnimIndex];
			// Equal names are skipped by advancing the index and recursing.
			if (spineAnimation.AnimationName == animName)
			{
				curAnimIndex++;
				PlayNextAnimation();
				return;
			}
			spineAnimation.AnimationName = animName;
			spineAnimation.loop = false;
		}
		else
		{
			// Play-all ends here: the handler is removed and the user's loop choice returns.
			spineAnimation.AnimationState.Complete -= OnAnimationComplete;
			playingAllAnims = false;
			spineAnimation.loop = loopSingleAnim;
		}
	}

	/// <summary>
	/// Each completion advances to the next animation in anims2.
	/// </summary>
	void OnAnimationComplete(Spine34.AnimationState state, int trackIndex, int loopCount)
	{
		curAnimIndex++;
		PlayNextAnimation();
	}
}

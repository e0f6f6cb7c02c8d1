/*
 * Exercises the skeleton viewer against each Spine runtime build. Data.Load takes a runtime suffix
 * such as "38", matching the spine/v38 folder and hero38 files, and gives a scene with that
 * skeleton loaded. Data.Anim(scene) exposes the live animation object. scene.Run, scene.Click and
 * direct calls on scene.spine and its curControl change that object. Several tests first rewrite a
 * copy made by Data.Copy to force a case, such as a missing animations section, another version
 * string or a missing page image; Player.Frames follows LoadSpine wherever the check needs work
 * done in later frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SkeletonTests
{
    [Theory]
    [InlineData("21", "2.1.27")]
    [InlineData("30", "3.0.10")]
    [InlineData("34", "3.4.02")]
    [InlineData("35", "3.5.51")]
    [InlineData("36", "3.6.53")]
    [InlineData("37", "3.7.94")]
    [InlineData("38", "3.8.99")]
    [InlineData("40", "4.0.64")]
    [InlineData("41", "4.1.24")]
    [InlineData("42", "4.2.20")]
    public void LoadsASkeletonOfEachRuntime(string runtime, string version)
    {
        var scene = Data.Load(runtime);
        var spine = scene.spine;
        // The control class is chosen by runtime: "SpineCreateControl" + "38" for the 3.8.99
        // skeleton.
        Assert.Equal("SpineCreateControl" + runtime, spine.curControl.GetType().Name);
        Assert.Equal("Spine:" + version, spine.GetVersion());
        Assert.Equal(new[] { "idle", "walk" }, spine.anims2);
        Assert.Equal(new[] { "default", "red", "blue" }, spine.skins2);
        Assert.Equal(new[] { "body", "head" }, spine.slotNames);
        Assert.Equal("idle", (string)Data.Anim(scene).AnimationName);
        // process reaches 1 once loading is complete.
        Assert.Equal(1f, spine.process);
        // Every page's image is read beside the atlas.
        Assert.All(spine.textures2, t => Assert.Equal(32, t.height));
        // Fitted: the skeleton fills the view's height (2 * orthographicSize), centred on the viewer.
        var bounds = spine.curControl.GetSpineAnimTransform().GetComponent<MeshRenderer>().bounds;
        Assert.Equal(10f, bounds.size.y, 3);
        Assert.Equal(0f, bounds.center.y, 3);
        // Find throws for a missing label, so these lines assert that the walk animation and the
        // tint shader appear in the lists.
        scene.Find("walk");
        scene.Find("Spine/Skeleton Tint");
        // A skeleton without animations, a still pose, loads with an empty list.
        string json = Path.Combine(Data.Copy("spine/v" + runtime), "hero" + runtime + ".json");
        string text = File.ReadAllText(json);
        // Cuts the text at ,"animations" and closes the object, which assumes that section follows
        // every other top-level key.
        File.WriteAllText(json, text.Substring(0, text.IndexOf(",\"animations\"")) + "}");
        spine.LoadSpine(json, null, null);
        Player.Frames(2);
        Assert.NotNull(spine.curControl);
        Assert.Empty(spine.anims2);
    }

    [Fact]
    public void ReadsBinaryVersionsAndReportsLoadErrors()
    {
        var spine = Data.Open(Data.Path("binary")).spine;
        // Binary versions are read from the bytes alone, from a .skel or a .skel.bytes file.
        Assert.Equal("3.7.94", spine.GetVersion(null, File.ReadAllBytes(Data.Path("binary/hero37.skel"))));
        Assert.Equal("4.0.64", spine.GetVersion(null, File.ReadAllBytes(Data.Path("binary/hero40.skel.bytes"))));
        int loaded = 0;
        spine.onSkelAnimLoaded += () => loaded++;
        var errors = new List<string>();
        Debug.logged += errors.Add;
        spine.LoadSpine("", null, null);
        // Failures put their message in version: an empty path, then a json whose atlas is absent,
        // named as lonely.atlas.txt. Both still raise onSkelAnimLoaded, so loaded is 2.
        Assert.StartsWith("When loading spine", spine.version);
        spine.LoadSpine(Data.Path("binary/lonely.json"), null, null);
        Assert.Contains("lonely.atlas.txt\" file can't find", spine.version);
        Assert.Equal(2, loaded);
        // Binary data gives its version, then the runtime refuses it.
        spine.LoadSpine(Data.Path("binary/hero37.skel"), null, null);
        Assert.Equal("3.7.94 failed!", spine.version);
        spine.LoadSpine(Data.Path("binary/broken.skel"), null, null);
        // broken.skel has no readable version, so the message starts with a space.
        Assert.Equal(" failed!", spine.version);
        Assert.Null(spine.curControl);
        // An unreadable skeleton ends the load before any page texture is made.
        Player.Frames(2);
        Assert.Null(spine.textures2);
        Debug.logged -= errors.Add;
        Assert.DoesNotContain(errors, e => e.Contains("xception"));
        // A failed load leaves no skeleton shown, not the one before it.
        spine.LoadSpine(Data.Path("spine/v38/hero38.json"), null, null);
        Player.Frames(2);
        var before = spine.curControl.GetSpineAnimTransform().gameObject;
        spine.LoadSpine(Data.Path("binary/hero37.skel"), null, null);
        Player.Frames(2);
        Assert.Null(spine.curControl);
        Assert.False(before.activeSelf);
        // A 2.1 skeleton whose skin names a missing slot fails like the other runtimes.
        string folder = Data.Copy("spine/v21"), json = Path.Combine(folder, "hero21.json");
        // Points skin blue at slot "hat" instead of "head", a slot the skeleton lacks.
        File.WriteAllText(json, File.ReadAllText(json).Replace("\"blue\":{\"head\"", "\"blue\":{\"hat\""));
        spine.LoadSpine(json, null, null);
        Assert.Equal("2.1.27 failed!", spine.version);
        Assert.Null(spine.curControl);
        // A page image missing on disk leaves a blank texture.
        folder = Data.Copy("spine/v38");
        File.Delete(Path.Combine(folder, "hero38_2.png"));
        spine.LoadSpine(Path.Combine(folder, "hero38.json"), null, null);
        Player.Frames(2);
        // Loading still completes, and the deleted second page still has a texture in textures2.
        Assert.Equal(1f, spine.process);
        Assert.Equal(1920, spine.textures2[1].width);
    }

    [Fact]
    public void ReadsVersionsOnlyFromSpineData()
    {
        var spine = Data.Open(Data.Path("binary")).spine;
        Assert.Equal("2.1.27", spine.GetVersion(File.ReadAllText(Data.Path("spine/v21/hero21.json")), null));
        // Only data carrying a Spine version gives one: JSON without it, a JSON array, a broken
        // binary and arbitrary bytes all give null.
        Assert.Null(spine.GetVersion("{\"bones\": []}", null));
        Assert.Null(spine.GetVersion("[1, 2]", null));
        Assert.Null(spine.GetVersion(null, File.ReadAllBytes(Data.Path("binary/broken.skel"))));
        Assert.Null(spine.IsSpineSkeletonFile(File.ReadAllBytes(Data.Path("sound/noise.bin"))));
    }

    [Fact]
    public void DispatchesByVersionAndReusesEachRuntime()
    {
        string folder = Data.Copy("spine/v34");
        string json = Path.Combine(folder, "hero34.json");
        // The version becomes 3.3.07, which is dispatched to the 3.4 runtime's control.
        File.WriteAllText(json, File.ReadAllText(json).Replace("3.4.02", "3.3.07"));
        var scene = Data.Load("38");
        var spine = scene.spine;
        var first = spine.curControl;
        var firstObject = first.GetSpineAnimTransform().gameObject;
        spine.LoadSpine(json, null, null);
        Assert.Equal("SpineCreateControl34", spine.curControl.GetType().Name);
        Assert.False(firstObject.activeSelf);
        spine.LoadSpine(Data.Path("spine/v38/hero38.json"), null, null);
        // Returning to 3.8 reuses the first control and its game object, reactivated rather than
        // rebuilt.
        Assert.Same(first, spine.curControl);
        Assert.Same(firstObject, first.GetSpineAnimTransform().gameObject);
        Assert.True(firstObject.activeSelf);
    }

    [Fact]
    public void SelectsAnAnimationFromItsList()
    {
        var scene = Data.Load("30");
        scene.Click("walk");
        Assert.Equal("walk", (string)Data.Anim(scene).AnimationName);
        // The click plays the animation and records it as selectedAnim.
        Assert.Equal("walk", scene.spine.curControl.selectedAnim);
    }

    [Fact]
    public void SelectsASkinThatStaysOnReload()
    {
        var scene = Data.Load("37");
        scene.Click("red");
        Assert.Equal("red", (string)Data.Anim(scene).skeleton.Skin.Name);
        scene.spine.LoadSpine(Data.Path("spine/v37/hero37.json"), null, null);
        // Reloading the same file keeps the skin chosen before.
        Assert.Equal("red", (string)Data.Anim(scene).skeleton.Skin.Name);
    }

    [Theory]
    [InlineData("21")]
    [InlineData("30")]
    [InlineData("34")]
    [InlineData("35")]
    [InlineData("42")]
    public void ListsAndSelectsShaders(string runtime)
    {
        var scene = Data.Load(runtime);
        Assert.Equal(new[] { "Spine/Skeleton", "Spine/Skeleton Tint", "Spine/Skeleton Fill" }, scene.spine.GetShaderNames());
        scene.Click("red");
        scene.Run("slide head 0.25");
        scene.spine.PlayAllAnims();
        scene.Click("Spine/Skeleton Fill");
        // The chosen skin, the slot alpha and the running play-all outlast the rebuild.
        Assert.Equal("red", (string)Data.Anim(scene).skeleton.Skin.Name);
        Assert.Equal(0.25f, (float)Data.Anim(scene).skeleton.FindSlot("head").A);
        // Sixty frames cover play-all's 45: 0.5 s plus 1 s at 30 frames a second.
        Player.Frames(60);
        Assert.True(scene.spine.IsAllAnimsFinished());
        Assert.Equal("Spine/Skeleton Fill", scene.spine.material.shader.name);
        var renderer = scene.spine.curControl.GetSpineAnimTransform().GetComponent<MeshRenderer>();
        // Every material on the rebuilt renderer carries the chosen shader, not only
        // spine.material.
        Assert.All(renderer.materials, m => Assert.Equal("Spine/Skeleton Fill", m.shader.name));
        // An unknown name leaves the current shader in place.
        scene.spine.SelectShader("no such shader");
        Assert.Equal("Spine/Skeleton Fill", scene.spine.material.shader.name);
    }

    [Fact]
    public void SetsSpeedSizeRotationAndFit()
    {
        var scene = Data.Load("40");
        scene.Run("call SpineCreateControl SetSpeed 2");
        Assert.Equal(2f, (float)Data.Anim(scene).timeScale);
        var tf = scene.spine.curControl.GetSpineAnimTransform();
        scene.Run("call SpineCreateControl SetSize 0.5");
        Assert.Equal(0.5f, tf.localScale.y);
        scene.Run("call SpineCreateControl SetRotation 30");
        Assert.Equal(30f, tf.localRotation.eulerAngles.z);
        // The bounds take a tenth of the view: refitted to it, then 1.5 times that.
        scene.spine.FixScale(1.5f);
        var bounds = tf.GetComponent<MeshRenderer>().bounds;
        // FixScale refits before scaling, so SetSize 0.5 leaves no trace: the fitted height of 10
        // times 1.5 gives 15, still centred.
        Assert.Equal(15f, bounds.size.y, 3);
        Assert.Equal(0f, bounds.center.y, 3);
    }

    [Fact]
    public void LoopsOrNotAsChosen()
    {
        var scene = Data.Load("41");
        // Loops by default; after LoopAnim false, the next animation started does not loop.
        Assert.True((bool)Data.Anim(scene).state.GetCurrent(0).Loop);
        scene.Run("call curControl LoopAnim false");
        scene.Click("walk");
        Assert.False((bool)Data.Anim(scene).state.GetCurrent(0).Loop);
        Assert.False(scene.spine.curControl.loopSingleAnim);
    }

    [Theory]
    [InlineData("21")]
    [InlineData("35")]
    [InlineData("36")]
    [InlineData("37")]
    [InlineData("38")]
    [InlineData("40")]
    [InlineData("41")]
    [InlineData("42")]
    public void PlaysAllAnimationsAndKnowsWhenDone(string runtime)
    {
        var scene = Data.Load(runtime);
        // Started twice, the sequence still plays each animation once.
        scene.spine.PlayAllAnims();
        scene.spine.PlayAllAnims();
        var played = new List<string>();
        for (int i = 0; i < 120 && !scene.spine.IsAllAnimsFinished(); i++)
        {
            // The name is taken before each frame, so played holds one entry per frame while the
            // sequence runs.
            played.Add((string)Data.Anim(scene).AnimationName);
            Player.Frame();
        }
        Assert.True(scene.spine.IsAllAnimsFinished());
        Assert.Equal(new[] { "idle", "walk" }, played.Distinct());
        // Each runs to its end once: 0.5 s and 1 s at 30 frames a second.
        Assert.InRange(played.Count, 40, 50);
    }

    [Theory]
    [InlineData("36")]
    [InlineData("42")]
    public void CombinesSkins(string runtime)
    {
        var scene = Data.Load(runtime);
        scene.spine.curControl.CombineSkin(new List<string> { "red", "<empty>", "blue" });
        var skin = Data.Anim(scene).skeleton.Skin;
        Assert.Equal("CombinedSkin", (string)skin.Name);
        // A shader change combines the skins anew from the rebuilt data.
        scene.Click("Spine/Skeleton Fill");
        Assert.Equal("CombinedSkin", (string)Data.Anim(scene).skeleton.Skin.Name);
        // The rebuild makes a new skin object under the same name.
        Assert.NotSame(skin, Data.Anim(scene).skeleton.Skin);
    }

    [Fact]
    public void LayersAnimationsOnTracks()
    {
        var scene = Data.Load("35");
        // Each name goes on the track of its index, walk on 0 and idle on 1; a shorter list then
        // clears track 1.
        scene.spine.curControl.CombineAnim(new List<string> { "walk", "idle" });
        var state = Data.Anim(scene).state;
        Assert.Equal("walk", (string)state.GetCurrent(0).Animation.Name);
        Assert.Equal("idle", (string)state.GetCurrent(1).Animation.Name);
        scene.spine.curControl.CombineAnim(new List<string> { "idle" });
        Assert.Null(state.GetCurrent(1));
    }

    [Fact]
    public void SetsSlotAlphaThroughTheSliderList()
    {
        var scene = Data.Load("38");
        scene.Run("slide head 0.25");
        Assert.Equal(0.25f, (float)Data.Anim(scene).skeleton.FindSlot("head").A);
        // Only the named slot changes; body keeps alpha 1.
        Assert.Equal(1f, (float)Data.Anim(scene).skeleton.FindSlot("body").A);
    }

    [Fact]
    public void RepacksTheSkin()
    {
        var scene = Data.Load("42");
        var control = (SpineCreateControl42)scene.spine.curControl;
        control.OptimizeSkin();
        Assert.Equal("Repacked skin", control.spineAnimation.Skeleton.Skin.Name);
        // The repacked skin's material uses the repacked atlas as its main texture.
        Assert.Same(control.runtimeAtlas, control.runtimeMaterial.mainTexture);
        var first = control.runtimeMaterial;
        control.OptimizeSkin();
        Player.Frame();
        // The first material was live; after a second repack and a frame it compares equal to
        // null, while the new runtimeMaterial does not.
        Assert.True(first == null);
        Assert.False(control.runtimeMaterial == null);
        // The data's own skin was not emptied and still shows its attachments.
        scene.Click("default");
        Assert.Equal("body", control.spineAnimation.Skeleton.FindSlot("body").AttachmentName);
    }

    [Fact]
    public void AddsASkinGraphicToAnObject()
    {
        var scene = Data.Load("42");
        var graphic = new GameObject("Graphic");
        scene.spine.curControl.Add_SkeletonGraphic(graphic, "blue");
        scene.spine.curControl.Add_SkeletonGraphic(new GameObject("Plain"), "default");
        Player.Frame();
        Assert.Equal("blue", graphic.GetComponent<Spine42.Unity.SkeletonGraphic>().Skeleton.Skin.Name);
        // The "blue" request gets a SkeletonGraphic showing that skin, while the "default" request
        // gets none.
        Assert.Null(scene.Find("Plain").GetComponent<Spine42.Unity.SkeletonGraphic>());
    }
}

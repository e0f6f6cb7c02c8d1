/*
 * Drives the file browser and viewer end to end. Each test opens a data folder with Data.Open and
 * acts on the scene through Run commands such as click, hover, key, call, drag and pointer. Where
 * loading or list building spans frames, it advances time with Player.Frame or Player.Frames. It
 * then checks the spine controller, tree nodes, lists, cursor and tooltip. scene.Find throws
 * ArgumentException for a missing label, and Node climbs from a label to its tree node; the unpack
 * test changes PATH for the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BrowserTests
{
    /// <summary>
    /// Climbs from the object carrying the label to the nearest UITreeNode above it, so a test can
    /// read that node's tree data and icons.
    /// </summary>
    static UITreeNode Node(Scene scene, string label) => scene.Find(label).GetComponentInParent<UITreeNode>();

    [Fact]
    public void PlaysASoundFromDiskAndFromAPackage()
    {
        var spine = Data.Open(Data.Path("sound")).spine;
        // The sound path is resolved against the folder of curSkelPath, so "sounds/tap.mp3" plays
        // the mp3 beside haru.model3.json, whose 22050 Hz rate ConfigTests also checks.
        spine.curSkelPath = Data.Path("models/haru/haru.model3.json");
        spine.PlaySound("sounds/tap.mp3");
        Assert.Equal(22050, spine.asVoice.clip.frequency);
        Assert.True(spine.asVoice.isPlaying);
        spine.curSkelPath = "a/a.model.json";
        // With a package-style path, the sound is looked up in FileByteDict under the model's
        // folder "a/" joined to "sounds/wave.wav"; the bytes are hello.wav's, so 2205 samples show
        // they came from the dictionary.
        spine.FileByteDict = new Dictionary<string, byte[]> { ["a/sounds/wave.wav"] = File.ReadAllBytes(Data.Path("models/haru/sounds/hello.wav")) };
        spine.PlaySound("sounds/wave.wav");
        Assert.Equal(2205, spine.asVoice.clip.samples);
    }

    [Fact]
    public void ShowsTheModelTreeWithIcons()
    {
        var scene = Data.Open(Data.Path("models"));
        Assert.True(scene.files.modelTree.gameObject.activeSelf);
        Assert.False(scene.files.unpackLpkBtn.activeSelf);
        var leaves = new[] { "haru.moc3", "hero.json", "pack.lpk", "shizuku.moc", "single.wpk", "hero42.skel" };
        // Each leaf's state is its index in the scanned order, the order ConfigTests asserts for
        // modelConfigs: haru.moc3 is "0" and hero42.skel is "5".
        Assert.Equal(Enumerable.Range(0, 6).Select(i => i.ToString()), leaves.Select(l => Node(scene, l).treeData.state));
        // Icons are read after hovering; the .json skeleton's icon object is hidden instead of
        // given a sprite.
        scene.Hover("haru.moc3");
        scene.Hover("hero42.skel");
        scene.Hover("pack.lpk");
        scene.Hover("hero.json");
        Assert.Equal(scene.files.live2dIcon, Node(scene, "haru.moc3").togImg.sprite);
        Assert.Equal(scene.files.spineIcon, Node(scene, "hero42.skel").togImg.sprite);
        Assert.Equal(scene.files.lpkIcon, Node(scene, "pack.lpk").togImg.sprite);
        Assert.False(Node(scene, "hero.json").togImg.gameObject.activeSelf);
    }

    [Fact]
    public void SelectsAModelAndListsItsMotions()
    {
        var scene = Data.Open(Data.Path("models"));
        scene.Run("click haru.moc3");
        Assert.Equal(Data.Path("models/haru/haru.model3.json"), scene.spine.curSkelPath);
        // Show renders the scene as text with labels in quotes: "motion_" group headers with their
        // motions, then "--otherMotion" and "--otherSound" sections holding folder files such as
        // extra.motion3 and other.
        string shown = scene.Show();
        foreach (var label in new[] { "motion_Idle", "idle.motion3", "motion_Tap", "tap.motion3", "--otherMotion", "extra.motion3", "--otherSound", "other" })
            Assert.Contains("\"" + label + "\"", shown);
        scene.Run("click shizuku.moc");
        // haru's extra.motion3 is gone, so the list is rebuilt for the new model rather than
        // appended to.
        Assert.Contains("\"motion_idle\"", scene.Show());
        Assert.DoesNotContain("\"extra.motion3\"", scene.Show());
        scene.Run("click hero.json");
        Assert.Equal("Spine:3.8.99", scene.spine.GetVersion());
    }

    [Fact]
    public void HoversAndClicksAMotion()
    {
        var scene = Data.Open(Data.Path("models"));
        scene.Run("click haru.moc3");
        scene.Run("hover idle.motion3");
        var node = Node(scene, "idle.motion3");
        Assert.Equal(node.animIcon, node.togImg.sprite);
        Assert.Equal(node.textIcon, node.icon2.sprite);
        scene.Run("hover other");
        var other = Node(scene, "other");
        Assert.False(other.togImg.gameObject.activeSelf);
        Assert.False(other.icon2.gameObject.activeSelf);
        // A motion the model json names but the folder lacks.
        scene.Run("hover gone.motion3");
        // missIcon is read from another node and marks an entry whose file is absent from the
        // folder.
        Assert.Equal(other.missIcon, Node(scene, "gone.motion3").togImg.sprite);
        scene.Run("click idle.motion3");
        Assert.Equal("Hello there", scene.motionText.text);
        Assert.Equal(2205, scene.spine.asVoice.clip.samples);
        Assert.True(scene.spine.asVoice.isPlaying);
        scene.Run("click tap.motion3");
        // Tap has no text, so the earlier text is cleared to "" instead of kept, and tap.mp3 plays
        // at 22050 Hz.
        Assert.Equal("", scene.motionText.text);
        Assert.Equal(22050, scene.spine.asVoice.clip.frequency);
    }

    [Fact]
    public void OpensAPackage()
    {
        var scene = Data.Open(Data.Path("models"));
        scene.Run("click pack.lpk");
        Player.Frame();
        Assert.Equal(1f, scene.files.config.GetLpkLoderProces());
        Assert.True(scene.files.unpackLpkBtn.activeSelf);
        Assert.True(scene.files.modelInPackageTree.gameObject.activeSelf);
        scene.Run("click b.model3.json");
        Assert.Contains("\"nod.motion3\"", scene.Show());
        // Inside a package, curSkelPath is the entry key, not a disk path.
        Assert.Equal("b/b.model3.json", scene.spine.curSkelPath);
        scene.Run("click nod.motion3");
        Assert.Equal(22050, scene.spine.asVoice.clip.frequency);
        // A package of one model lists that model's motions at once.
        scene.Run("click single.wpk");
        Player.Frame();
        Assert.False(scene.files.modelInPackageTree.gameObject.activeSelf);
        Assert.Contains("\"MotionG_Smile\"", scene.Show());
    }

    [Fact]
    public void StepsThroughPackageEntriesWithKeys()
    {
        var scene = Data.Open(Data.Path("models"));
        scene.Run("click pack.lpk");
        Player.Frame();
        // With no entry chosen, M selects the first, "a/a.model.json"; a second M moves to
        // "b/b.model3.json" and J steps back.
        scene.Run("key M");
        Assert.Equal("a/a.model.json", scene.spine.curSkelPath);
        scene.Run("key M");
        Assert.Equal("b/b.model3.json", scene.spine.curSkelPath);
        scene.Run("key J");
        Assert.Equal("a/a.model.json", scene.spine.curSkelPath);
        Assert.Contains("\"MotionG_wave\"", scene.Show());
    }

    [Fact]
    public void UnpacksAPackageEntryAndShowsTheFolder()
    {
        string root = Data.Copy("models");
        string stubs = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "explorer.exe"))) stubs = Path.GetDirectoryName(stubs);
        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        var errors = new List<string>();
        // Log lines are gathered to check that no exception is logged; the handler is removed in
        // finally so later tests' logs are not collected.
        Debug.logged += errors.Add;
        try
        {
            var scene = Data.Open(root);
            scene.Run("click pack.lpk");
            Player.Frame();
            scene.Run("call FileCtrl __OnUnpackLpk");
            Player.Frames(2);
        }
        finally
        {
            Debug.logged -= errors.Add;
        }
        // Entry a's files land under a folder named after the package, without the "a/" prefix;
        // ordinal sorting keeps the comparison independent of file system order.
        var files = Directory.GetFiles(Path.Combine(root, "pack"), "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(Path.Combine(root, "pack"), f));
        Assert.Equal(new[] { "a.moc", "a.model.json", "motions/wave.mtn", "sounds/wave.wav" }, files.OrderBy(f => f, StringComparer.Ordinal));
        Assert.DoesNotContain(errors, e => e.Contains("xception"));
    }

    [Fact]
    public void PlaysEveryModelsAnimationsInTurn()
    {
        var scene = Data.Open(Data.Path("spine"));
        scene.Run("call FileCtrl OnLoopAllCharacters");
        Player.Frames(40);
        // Started again, the loop begins anew and the earlier one stops: each model loads once.
        var versions = new List<string>();
        scene.spine.onSkelAnimLoaded += () => versions.Add(scene.spine.version);
        scene.Run("call FileCtrl OnLoopAllCharacters");
        // Runs until the last skeleton, 4.2.20, has finished its animations, capped at 1000 frames
        // so a stalled loop fails instead of hanging.
        for (int i = 0; i < 1000 && !(scene.spine.version == "4.2.20" && scene.spine.IsAllAnimsFinished()); i++)
            Player.Frame();
        // Each of the ten versions appears once in order; a surviving first loop would add loads
        // and repeat versions.
        Assert.Equal(new[] { "2.1.27", "3.0.10", "3.4.02", "3.5.51", "3.6.53", "3.7.94", "3.8.99", "4.0.64", "4.1.24", "4.2.20" }, versions);
        Assert.True(scene.spine.IsAllAnimsFinished());
    }

    [Fact]
    public void FillsToggleAndSliderLists()
    {
        var scene = Data.Open(Data.Path("sound"));
        var picked = new List<string>();
        scene.animList.PopulateData(new List<string> { "one", "two" }, picked.Add);
        Player.Frames(2);
        scene.Click("one");
        scene.Click("two");
        Assert.Equal(new[] { "one", "two" }, picked);
        // Child 0 beside each label marks the chosen item: only the last clicked, "two", has it
        // active.
        Assert.True(scene.Find("two").transform.parent.GetChild(0).gameObject.activeSelf);
        Assert.False(scene.Find("one").transform.parent.GetChild(0).gameObject.activeSelf);
        scene.animList.PopulateData(new List<string> { "three" }, picked.Add);
        Player.Frames(2);
        Assert.Throws<ArgumentException>(() => scene.Find("one"));
        var slid = new List<string>();
        scene.slotList.PopulateSliderData(new List<string> { "a", "b" }, (name, value) => slid.Add(name + "=" + value));
        Player.Frames(2);
        // Index 1 sets slider "b"; the list holds only this call, so populating the sliders fires
        // no callback.
        scene.slotList.SetSliderListItem(1, 0.5f);
        Assert.Equal(new[] { "b=0.5" }, slid);
    }

    [Fact]
    public void DragsThePanel()
    {
        var scene = Data.Open(Data.Path("sound"));
        scene.Run("hover Panel");
        Assert.Equal("moveCursor", Cursor.texture.name);
        scene.Run("drag Panel 10 20");
        Assert.Equal(new Vector3(10, 20, 0).ToString(), scene.panel.transform.position.ToString());
        scene.Run("leave Panel");
        Assert.Null(Cursor.texture);
    }

    [Fact]
    public void ShowsTheTooltipBesideThePointer()
    {
        var scene = Data.Open(Data.Path("sound"));
        scene.Run("pointer 1850 100");
        scene.Run("hover ?");
        Assert.True(scene.tooltip.activeSelf);
        var text = scene.tooltip.GetComponentInChildren<Text>();
        Assert.Equal("Click a model to load it", text.text);
        var size = scene.tooltip.GetComponent<RectTransform>().sizeDelta;
        Assert.Equal(text.preferredWidth + 20, size.x);
        // Past the screen's right edge: the panel flips to the pointer's left.
        Assert.Equal(1866 - size.x - 16, scene.tooltip.transform.position.x);
        Assert.Equal(116, scene.tooltip.transform.position.y);
        scene.Run("leave ?");
        Assert.False(scene.tooltip.activeSelf);
    }
}

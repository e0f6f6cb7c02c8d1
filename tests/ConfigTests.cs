/*
 * Checks the data layer without a scene: ViewerConfig scanning a models folder, ModelSettingJson
 * reading both model json layouts, LpkUnpaker3 reading packages and FileManager.LoadASoundFromByte
 * decoding audio bytes, each built straight from files under Data.Path.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void ScansModelsSkeletonsAndPackages()
    {
        var config = new ViewerConfig(Data.Path("models"));
        // BrowserTests relies on this scan order for its tree states 0 to 5.
        Assert.Equal(new[] { "haru", "hero", "pack", "shizuku", "single", "hero42" }, config.modelConfigs.Select(m => m.name));
        var haru = config.modelConfigs[0];
        Assert.Equal(Data.Path("models/haru/haru.moc3"), haru.mocFile);
        Assert.Equal(Data.Path("models/haru/haru.model3.json"), haru.modelJsonFile);
        // Motion and sound lists are relative to the model's folder and come alphabetically.
        Assert.Equal(new[] { "motions/extra.motion3.json", "motions/idle.motion3.json", "motions/tap.motion3.json" }, haru.motionFiles);
        Assert.Equal(new[] { "sounds/hello.wav", "sounds/other.wav", "sounds/tap.mp3" }, haru.soundFiles);
        Assert.Equal(Data.Path("models/shizuku/shizuku.moc"), config.modelConfigs[3].mocFile);
        // hero, a skeleton without a model json, gets null; every mocFile is an absolute path.
        Assert.Null(config.modelConfigs[1].modelJsonFile);
        Assert.All(config.modelConfigs, m => Assert.True(Path.IsPathRooted(m.mocFile)));
    }

    [Fact]
    public void ReadsMotionsOfBothModelJsonLayouts()
    {
        var model3 = new ModelSettingJson(File.ReadAllText(Data.Path("models/haru/haru.model3.json")));
        Assert.Equal(new[] { "Idle", "Tap" }, model3.GetMotionGroupNames());
        Assert.Equal("motions/tap.motion3.json", model3.GetMotionFile("Tap", 0));
        Assert.Equal("sounds/hello.wav", model3.GetMotionSound("Idle", 0));
        Assert.Equal("Hello there", model3.GetMotionText("Idle", 0));
        Assert.Null(model3.GetMotionText("Tap", 0));
        var model = new ModelSettingJson(File.ReadAllText(Data.Path("models/shizuku/shizuku.model.json")));
        Assert.Equal(1, model.GetMotionNum_InGroupX("idle"));
        Assert.Equal("sounds/idle.wav", model.GetMotionSound("idle", 0));
        Assert.Equal("Hi", model.GetMotionText("idle", 0));
        // An unknown group counts 0 and an index past a group's end gives null; null or non-JSON
        // text yields null group names instead of throwing.
        Assert.Equal(0, model.GetMotionNum_InGroupX("none"));
        Assert.Null(model.GetMotionFile("idle", 1));
        Assert.Null(new ModelSettingJson(null).GetMotionGroupNames());
        Assert.Null(new ModelSettingJson("not json").GetMotionGroupNames());
    }

    [Fact]
    public void ReadsPackagesAndTheirEntriesFiles()
    {
        var pack = new LpkUnpaker3(Data.Path("models/pack.lpk"));
        Assert.True(pack.isLpkCollection);
        // Entries are keyed by their model json path inside the package and hold that json's text;
        // GetEntryFiles lists one entry's files under their package paths.
        Assert.Equal(new[] { "a/a.model.json", "b/b.model3.json" }, pack.entries.Keys);
        Assert.Contains("\"Nod\"", pack.entries["b/b.model3.json"]);
        Assert.Equal(new[] { "b/b.model3.json", "b/b.moc3", "b/motions/nod.motion3.json", "b/sounds/nod.mp3" }, pack.GetEntryFiles("b/b.model3.json").Keys);
        Assert.False(new LpkUnpaker3(Data.Path("models/single.wpk")).isLpkCollection);
    }

    [Fact]
    public void DecodesWavAndMp3AndRefusesOtherData()
    {
        var wav = FileManager.LoadASoundFromByte(File.ReadAllBytes(Data.Path("models/haru/sounds/hello.wav")));
        // One channel at 22050 Hz with 2205 samples is 0.1 s; a peak above 0.1 shows real samples
        // were decoded, not silence.
        Assert.Equal((1, 22050, 2205), (wav.channels, wav.frequency, wav.samples));
        var data = new float[wav.samples];
        wav.GetData(data, 0);
        Assert.True(data.Max() > 0.1f);
        var mp3 = FileManager.LoadASoundFromByte(File.ReadAllBytes(Data.Path("models/haru/sounds/tap.mp3")));
        Assert.Equal((1, 22050), (mp3.channels, mp3.frequency));
        Assert.InRange(mp3.length, 0.15f, 0.35f);
        // Data in neither format, and null, give null instead of throwing.
        Assert.Null(FileManager.LoadASoundFromByte(File.ReadAllBytes(Data.Path("sound/noise.bin"))));
        Assert.Null(FileManager.LoadASoundFromByte(null));
    }
}

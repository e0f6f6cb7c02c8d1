using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's frame loop and objects are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Data
{
    public static string Path(string relative) => System.IO.Path.Combine(AppContext.BaseDirectory, "data", relative);

    /// <summary>A copy of a data folder, for jobs that write beside their files.</summary>
    public static string Copy(string relative)
    {
        string from = Path(relative), to = Directory.CreateTempSubdirectory("viewer").FullName;
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = System.IO.Path.Combine(to, System.IO.Path.GetRelativePath(from, file));
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return to;
    }

    /// <summary>The start's scene over a folder, run until its model tree shows.</summary>
    public static Scene Open(string root)
    {
        var scene = new Scene(root);
        Player.Frames(2);
        return scene;
    }

    /// <summary>The scene with the skeleton of that runtime picked in the model tree, its lists filled.</summary>
    public static Scene Load(string version)
    {
        var scene = Open(Path("spine/v" + version));
        scene.Click("hero" + version + ".json");
        Player.Frames(2);
        return scene;
    }

    /// <summary>The current runtime's SkeletonAnimation.</summary>
    public static dynamic Anim(Scene scene) => ((dynamic)scene.spine.curControl).spineAnimation;
}

using System;

/// <summary>
/// The start: builds the scene over the models folder given on the command line, runs frames, and
/// reads one command a line from standard input until it ends.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var scene = new Scene(args.Length > 0 ? args[0] : ".");
        UnityEngine.Player.Frames(2);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Console.Write(scene.Run(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }
}

// The console start: does the engine's part for the game's scripts. It registers the scenes, loads
// the menu, then reads one command a line, runs frames and prints a status line after each.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Printed in place of the status whenever Run refuses a line.
    /// </summary>
    const string Commands = "commands: advance | start | restart | left X Z | right X Z | key K | tool | wait S";

    public static void Main()
    {
        // Makes the :0.00 formats in Status print a dot as the decimal separator whatever the
        // machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scenes.Register();
        Engine.LoadScene(0);
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null)
            Console.WriteLine(Run(line) ? Status() : Commands);
    }

    static bool Numbers(string[] words, out float[] numbers)
    {
        // Every word after the command must parse: a bad word becomes NaN and makes the result
        // false, so "left 3 x" gives [3, NaN] and is refused.
        numbers = words.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        return !numbers.Any(float.IsNaN);
    }

    /// <summary>Carries out one typed command and runs a frame after it (wait: S seconds of
    /// frames); false, with nothing changed, when the line is unknown or malformed.</summary>
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The key joins the command word and its argument count, so "left 3 -2" becomes "left/2";
        // a blank line has no words and gives "/-1", which falls to default.
        switch (words.FirstOrDefault() + "/" + (words.Length - 1))
        {
            // Menu commands work only in the menu scene, where menu is set; in the game scene the
            // line is refused.
            case "advance/0" when Scenes.menu != null:
                Scenes.menu.AdvanceMenu();
                break;
            case "start/0" when Scenes.menu != null:
                Scenes.menu.StartGame();
                break;
            // Restart is accepted only while the finish panel is showing.
            case "restart/0" when Scenes.world != null && Scenes.world.finishObject.activeSelf:
                Scenes.world.Restart();
                break;
            case "tool/0" when Scenes.world != null:
                Scenes.world.spawnStreetlightTool = !Scenes.world.spawnStreetlightTool;
                break;
            case "left/2" when Numbers(words, out float[] at):
                // X and Z go in as the screen point's x and y, which the stub camera casts
                // straight down onto world (x, z).
                Engine.PressMouse(0, new Vector3(at[0], at[1], 0));
                break;
            case "right/2" when Numbers(words, out float[] at):
                Engine.PressMouse(1, new Vector3(at[0], at[1], 0));
                break;
            case "key/1":
                Engine.PressKey(words[1]);
                break;
            case "wait/1" when Numbers(words, out float[] s) && s[0] >= 0:
                Scenes.Wait(s[0]);
                // Returns before the shared frame below, since Wait has already run its frames;
                // the guard has already refused negative seconds.
                return true;
            default:
                return false;
        }
        // One frame lets the scripts' Update see the press or change just made.
        Engine.RunFrame(Scenes.FrameLength);
        return true;
    }

    static string At(PoliceScript unit)
    {
        return $"({unit.transform.position.x:0.00}, {unit.transform.position.z:0.00})";
    }

    public static string Status()
    {
        string time = $"t={Time.time:0.00}";
        // world is null in the menu scene, so only the names of the active menu objects are
        // listed.
        if (Scenes.menu != null)
            return time + " menu shows: " + string.Join(", ", Scenes.menu.mainObjects.Concat(Scenes.menu.secondObjects).Where(g => g.activeSelf).Select(g => g.name));
        WorldManager world = Scenes.world;
        // Indices into Scenes.lamps of broken lamps, e.g. "lamps broken 1/4 [0]" when only the
        // test lamp is broken.
        int[] broken = Enumerable.Range(0, Scenes.lamps.Count).Where(i => Scenes.lamps[i].broken).ToArray();
        int[] open = Enumerable.Range(0, world.revSpawns.Count).Where(i => world.revSpawns[i].activeSelf).ToArray();
        int revolutionaries = Engine.Active<RevolutionaryScript>().Count();
        string status = $"{time} lamps broken {broken.Length}/{Scenes.lamps.Count} [{string.Join(",", broken)}] hideouts open [{string.Join(",", open)}]"
            + $" spawnCount {world.spawnCount} revolutionaries {revolutionaries} officer {At(world.policeman)} technician {At(world.technician)}";
        return world.finishObject.activeSelf ? status + " | " + world.finishText.text : status;
    }
}

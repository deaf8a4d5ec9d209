/*
 * Drives the game's scripts through the stub engine under xUnit, one scenario per fact. Each fact
 * rebuilds the game scene with Round: it registers the scenes, loads build index 1, lets the fact
 * change the WorldManager before any Start runs, and runs three frames. Calm is the usual change,
 * and it holds hideouts, stages and revolutionaries still. Input goes in through Engine.PressMouse
 * or PressKey followed by a frame, and time moves on with Scenes.Wait at 50 frames a second.
 * Engine, Time and Scenes are static and shared, so parallel runs are switched off, and Time.time
 * keeps growing from one fact to the next.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static WorldManager world => Scenes.world;

    /// <summary>Builds the game scene as the start does, lets setup change inspector values, and
    /// runs the first frames of the round.</summary>
    static void Round(Action<WorldManager> setup)
    {
        Scenes.Register();
        Engine.LoadScene(1);
        // setup runs after the scene is built and before any frame, so every Start sees its
        // values; Wait(0.06f) then runs three frames.
        setup(world);
        Scenes.Wait(0.06f);
    }

    /// <summary>No new hideouts, stages or revolutionaries; the ones put out stand still.</summary>
    static void Calm(WorldManager w)
    {
        // The 1000-second timers outlast every Wait in these tests; the speed goes on the prefab
        // that the hideouts share.
        w.spawnCreationTimer = w.difficultyInterval = w.revSpawnTimer = 1000;
        w.revSpawns[0].GetComponent<RevolutionarySpawn>().revolutionaryPrefab.GetComponent<NavMeshAgent>().speed = 0;
    }

    static void Click(int button, float x, float z)
    {
        Engine.PressMouse(button, new Vector3(x, z, 0));
        Engine.RunFrame(Scenes.FrameLength);
    }

    static GameObject[] Named(string name) => Engine.Objects.Where(g => g.name == name).ToArray();
    static int[] Open() => Enumerable.Range(0, 4).Where(i => world.revSpawns[i].activeSelf).ToArray();
    static Image Layer(StreetlightScript lamp, string name) => lamp.transform.Find(name).GetComponent<Image>();
    static float Alpha(Component unit) => unit.GetComponentInChildren<SpriteRenderer>().color.a;

    static Image Corona(StreetlightScript lamp) =>
        Named("Corona(Clone)").Single(g => Vector3.Distance(g.transform.position, lamp.transform.position) < 0.01f).GetComponent<Image>();

    [Fact]
    public void MenuAdvancesThenStartLoadsTheGameScene()
    {
        Scenes.Register();
        Engine.LoadScene(0);
        MenuManager menu = Scenes.menu;
        menu.AdvanceMenu();
        Assert.All(menu.mainObjects, g => Assert.False(g.activeSelf));
        Assert.All(menu.secondObjects, g => Assert.True(g.activeSelf));
        menu.StartGame();
        // The stub loads a requested scene only at the end of a frame, so one frame runs before
        // the check.
        Engine.RunFrame(Scenes.FrameLength);
        Assert.Equal(1, Engine.loadedLevel);
        Assert.NotNull(Scenes.world);
    }

    [Fact]
    public void RoundStartCollectsLampsAndOpensOneHideout()
    {
        Round(w => { });
        Assert.Equal(Scenes.lamps, world.streetlights.Select(s => s.GetComponent<LinkScript>().link));
        Assert.Single(Open());
        Assert.Equal(1, world.spawnCount);
        Assert.True(world.noDetail.activeSelf && world.lowDetail.activeSelf);
    }

    [Fact]
    public void HideoutsOpenOnTheTimerUpToSpawnMaxAndAStageShortensTheTimer()
    {
        Round(w => { w.spawnCreationTimer = 0.2f; w.difficultyInterval = 15; });
        // At 14 s the first 15-second stage has not come, so the timer keeps its 0.2 while the
        // open hideouts stop at 3; by 16 s a stage has passed and the timer reads 10.
        Scenes.Wait(14);
        Assert.Equal(3, Open().Length);
        Assert.Equal(3, world.spawnCount);
        Assert.Equal(0.2f, world.spawnCreationTimer);
        Scenes.Wait(2);
        Assert.Equal(10, world.spawnCreationTimer);
    }

    [Fact]
    public void HideoutPutsOutARevolutionaryEveryRevSpawnTimer()
    {
        Round(w => { w.spawnCreationTimer = w.difficultyInterval = 1000; w.revSpawnTimer = 2; });
        int[] alive = new int[3];
        for (int i = 0; i < 3; i++)
        {
            // Samples at about 1, 3 and 5 s into the round; with revSpawnTimer 2, the counts 1, 2,
            // 3 mean one revolutionary at once and one more every 2 s.
            Scenes.Wait(i == 0 ? 1 : 2);
            alive[i] = Engine.Active<RevolutionaryScript>().Count();
        }
        Assert.Equal(new[] { 1, 2, 3 }, alive);
    }

    [Fact]
    public void RevolutionaryFlashesItsLampTwiceBreaksItOnTheThirdHitThenFadesAndGoes()
    {
        Round(w => { w.spawnCreationTimer = w.difficultyInterval = w.revSpawnTimer = 1000; });
        RevolutionaryScript unit = Engine.Active<RevolutionaryScript>().Single();
        Scenes.Wait(0.1f);
        StreetlightScript lamp = unit.target.GetComponent<LinkScript>().link;
        Image hit = Corona(lamp).transform.Find("HitSprite").GetComponent<Image>();
        int flashes = 0;
        for (int i = 0; i < 1000 && !lamp.broken; i++)
        {
            float before = hit.color.a;
            Engine.RunFrame(Scenes.FrameLength);
            // A flash is a rise of over 0.5 in the hit layer's alpha within one frame; the loop
            // ends on the frame the lamp breaks, or after 1000 frames (20 s).
            if (hit.color.a > before + 0.5f)
                flashes++;
        }
        Assert.True(lamp.broken);
        Assert.Equal(2, flashes);
        Assert.True(Vector3.Distance(unit.transform.position, unit.target.position) < 0.42f);
        Scenes.Wait(0.5f);
        // Half a second after the break it is partly faded; a second later it has been destroyed.
        Assert.InRange(Alpha(unit), 0.01f, 0.99f);
        Scenes.Wait(1);
        Assert.DoesNotContain(unit.gameObject, Engine.Objects);
    }

    [Fact]
    public void DebugKeyBreaksTheTestLampWhichFadesTopLayerFirst()
    {
        Round(Calm);
        Engine.PressKey("b");
        Engine.RunFrame(Scenes.FrameLength);
        StreetlightScript lamp = Scenes.lamps[0];
        Assert.Equal(new[] { true, false, false, false }, Scenes.lamps.Select(l => l.broken));
        Assert.Same(world.brokenStreetlightHolder, lamp.transform.parent);
        Assert.Same(world.brokenLampSprite, Corona(lamp).sprite);
        Scenes.Wait(0.5f);
        // The top layer goes first: at 0.5 s it is partly faded and the low layer is full; at 1.5
        // s the top is gone, the low one is fading and the corona is still opaque.
        Assert.InRange(Layer(lamp, "MapTop0(Clone)").color.a, 0.01f, 0.99f);
        Assert.Equal(1, Layer(lamp, "MapLow0(Clone)").color.a);
        Scenes.Wait(1);
        Assert.True(Layer(lamp, "MapTop0(Clone)").color.a <= 0);
        Assert.InRange(Layer(lamp, "MapLow0(Clone)").color.a, 0.01f, 0.99f);
        Assert.Equal(1, Corona(lamp).color.a);
    }

    [Fact]
    public void UnitsAndHideoutsFadeOutAwayFromWorkingLamps()
    {
        Round(Calm);
        Scenes.Wait(1.5f);
        Image hideout = world.revSpawns[Open()[0]].GetComponent<Image>();
        // The officer at (-1, -8) is over 5 from the nearest lamp at (-3, -3) and has faded out,
        // while the open hideout stays visible until every lamp is broken.
        Assert.True(Alpha(world.policeman) <= 0);
        Assert.Equal(1, hideout.color.a);
        foreach (StreetlightScript lamp in Scenes.lamps)
            lamp.Break();
        Scenes.Wait(1.5f);
        Assert.True(hideout.color.a <= 0);
    }

    [Fact]
    public void LeftClickPlacesMarkerAndDestinationAndSendsTheOfficerButNotOnLayer8()
    {
        Round(Calm);
        Click(0, 0, -5);
        GameObject marker = Named("PoliceDestination(Clone)").Single(g => g.transform.parent == world.policeDestinationParent);
        Transform destination = marker.GetComponent<DestinationScript>().worldSpace;
        Assert.Same(world.destinationHolder, destination.parent);
        Assert.Equal(0, Vector3.Distance(destination.position, new Vector3(0, 0, -5)));
        Assert.Same(destination, world.policeman.target);
        Scenes.Wait(0.5f);
        // At speed 3 the officer covers about 1.56 of the 3.16 from (-1, -8) to (0, -5) in the
        // click frame plus 0.5 s, which leaves about 1.6.
        Assert.True(Vector3.Distance(world.policeman.transform.position, destination.position) < 2);
        Click(0, -8, 8);
        Assert.Equal(2, Named("PoliceDestination(Clone)").Length);
        Assert.Same(destination, world.policeman.target);
    }

    [Fact]
    public void StreetlightToolPlacesThePrefabWhereClicked()
    {
        Round(Calm);
        world.spawnStreetlightTool = true;
        Click(0, 4, 7);
        Assert.Equal(0, Vector3.Distance(Named("StreetlightSpawn(Clone)").Single().transform.position, new Vector3(4, 0, 7)));
        Assert.Null(world.policeman.target);
    }

    [Fact]
    public void EveryLampBrokenShowsTheTimeAndRestartBuildsTheGameAgain()
    {
        Round(Calm);
        // The round has run about 65.4 s when the lamps break; the finish text shows minutes and
        // whole seconds, 1:05.
        Scenes.Wait(65.3f);
        foreach (StreetlightScript lamp in Scenes.lamps)
            lamp.Break();
        Engine.RunFrame(Scenes.FrameLength);
        Assert.True(world.finishObject.activeSelf);
        Assert.Equal("You maintained order for 1:05", world.finishText.text);
        WorldManager old = world;
        world.Restart();
        // The reload runs at the end of a frame, so frames are run before the new manager is
        // checked.
        Scenes.Wait(0.06f);
        Assert.NotSame(old, world);
        Assert.Equal(1, world.spawnCount);
        Assert.False(world.hasFinished);
    }

    [Fact]
    public void OfficerClosesTheHideoutThenGoesHomeAndStaysThere()
    {
        Round(Calm);
        int open = Open()[0];
        // 3 - open is the diagonally opposite hideout (0 with 3, 1 with 2), opened by hand so that
        // one other stays open.
        world.revSpawns[3 - open].SetActive(true);
        int spawnCount = world.spawnCount;
        // A second officer sent along arrives after the hideout is closed and closes no other.
        PoliceScript second = UnityEngine.Object.Instantiate(world.policeman.gameObject, world.policeman.transform.position, Quaternion.identity).GetComponent<PoliceScript>();
        Vector3 at = world.revSpawns[open].GetComponent<RevolutionarySpawn>().worldSpace.position;
        // Clicks 1 east of the hideout's world point; the second unit is then sent to the
        // officer's new target.
        Click(0, at.x + 1, at.z);
        second.NewDestination(world.policeman.target);
        Scenes.Wait(25);
        Assert.Equal(new[] { 3 - open }, Open());
        Assert.Equal(spawnCount - 1, world.spawnCount);
        Assert.Empty(Named("PoliceDestination(Clone)"));
        Assert.True(Vector3.Distance(world.policeman.transform.position, world.policeman.home.position) < 0.1f);
        Scenes.Wait(10);
        Assert.Equal(new[] { 3 - open }, Open());
    }

    [Fact]
    public void TechnicianRepairsTheBrokenLampThenGoesHome()
    {
        Round(Calm);
        StreetlightScript lamp = Scenes.lamps[3];
        lamp.Break();
        Scenes.lamps[2].Break();
        // A second technician sent along arrives after the lamp is repaired and repairs no other.
        PoliceScript second = UnityEngine.Object.Instantiate(world.technician.gameObject, world.technician.transform.position, Quaternion.identity).GetComponent<PoliceScript>();
        Scenes.Wait(3);
        // Three seconds after the breaks, a right click 0.5 east of lamp 3 at (2, -3) sends the
        // technician about 5.2 from its home at (1, -8).
        Click(1, lamp.transform.position.x + 0.5f, lamp.transform.position.z);
        second.NewDestination(world.technician.target);
        Scenes.Wait(15);
        Assert.False(lamp.broken);
        Assert.True(Scenes.lamps[2].broken);
        Assert.Same(world.normalLampSprite, Corona(lamp).sprite);
        Assert.True(Layer(lamp, "MapTop3(Clone)").color.a >= 1 && Layer(lamp, "MapLow3(Clone)").color.a >= 1);
        Assert.True(Vector3.Distance(world.technician.transform.position, world.technician.home.position) < 0.1f);
    }

    [Fact]
    public void WithNothingWithin2Point5BothUnitsGoHomeAndTheirMarkersGo()
    {
        Round(Calm);
        Click(0, 0, -5);
        Click(1, 1, -5);
        Scenes.Wait(30);
        // Every hideout lies over 5 from the clicks at (0, -5) and (1, -5) and no lamp is broken,
        // so both units return and their markers are removed.
        Assert.Empty(Named("PoliceDestination(Clone)").Concat(Named("TechnicianDestination(Clone)")));
        foreach (PoliceScript unit in new[] { world.policeman, world.technician })
            Assert.True(Vector3.Distance(unit.transform.position, unit.home.position) < 0.1f);
        Assert.Single(Open());
    }

    [Fact]
    public void RepairNeedsTheTechnicianWithin0Point1AndFilesTheLampAsWorkingAgain()
    {
        Round(Calm);
        StreetlightScript lamp = Scenes.lamps[3];
        Transform technician = world.technician.transform;
        lamp.Break();
        // The first call has the technician at home, about 5.1 from the lamp, so the lamp stays
        // broken; the second puts it 0.05 away, inside 0.1.
        lamp.TechnicianCheck(lamp.transform, technician);
        Assert.True(lamp.broken);
        technician.position = lamp.transform.position + new Vector3(0.05f, 0, 0);
        lamp.TechnicianCheck(lamp.transform, technician);
        Assert.False(lamp.broken);
        Assert.Same(world.workingStreetlightHolder, lamp.transform.parent);
        Assert.Same(world.normalLampSprite, Corona(lamp).sprite);
        foreach (StreetlightScript other in Scenes.lamps.Take(3))
            other.Break();
        // With lamp 3 working again, breaking the other three still leaves one lamp, so the round
        // does not finish; the technician, moved beside it, stays fully visible.
        Scenes.Wait(1.5f);
        Assert.False(world.hasFinished);
        Assert.True(Alpha(world.technician) >= 1);
    }

    [Fact]
    public void RevolutionaryHeadsForTheNearestWorkingLampAndTurnsWhenItBreaks()
    {
        Round(Calm);
        // 2.9 from lamp 0 at (-3, 2) and 2.3 from lamp 1 at (2, 2).
        GameObject prefab = world.revSpawns[0].GetComponent<RevolutionarySpawn>().revolutionaryPrefab;
        RevolutionaryScript unit = UnityEngine.Object.Instantiate(prefab, new Vector3(-0.188f, 0, 2.709f), Quaternion.identity).GetComponent<RevolutionaryScript>();
        // BuildGame sets no worldManager on the revolutionary prefab, and the clone copies its
        // fields, so it is set here.
        unit.worldManager = world;
        Scenes.Wait(0.06f);
        Assert.Same(world.streetlights[1], unit.target);
        Scenes.lamps[1].Break();
        // Calm's speed of 0 keeps the distances fixed; after one evaluation interval plus 0.1 s
        // the unit has turned to lamp 0, the nearest one still working.
        Scenes.Wait(world.revEvaluateTimer + 0.1f);
        Assert.Same(world.streetlights[0], unit.target);
    }
}

// The console start's scenes, made in code from the game's scripts as the Unity scenes would hold
// them (no scene file): build index 0, the menu, and 1, the game. Sprites are blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Seconds per frame: 0.02 gives the 50 frames a second that Wait runs.
    /// </summary>
    public const float FrameLength = 0.02f;
    /// <summary>
    /// BuildMenu sets menu and clears world, and BuildGame does the reverse, so after a load only
    /// the current scene's manager is set.
    /// </summary>
    public static MenuManager menu;
    public static WorldManager world;
    public static List<StreetlightScript> lamps;

    public static void Register()
    {
        // A scene's place in this list is the build index LoadScene uses: 0 the menu, 1 the game.
        // Clearing first keeps repeated calls, one per test, from adding more.
        Engine.scenes.Clear();
        Engine.scenes.Add(BuildMenu);
        Engine.scenes.Add(BuildGame);
    }

    /// <summary>Runs that many seconds of frames, 50 a second.</summary>
    public static void Wait(float seconds)
    {
        // Rounds to whole frames: 14 s runs 700, 0.06 s runs 3, and anything under 0.01 s runs
        // none.
        for (int i = (int)Math.Round(seconds / FrameLength); i > 0; i--)
            Engine.RunFrame(FrameLength);
    }

    static GameObject Make(string name, Transform parent, float x = 0, float z = 0)
    {
        GameObject g = new GameObject(name);
        // The local position is kept here and the world position is set next, so x and z are world
        // coordinates even under a parent.
        g.transform.SetParent(parent, false);
        g.transform.position = new Vector3(x, 0, z);
        return g;
    }

    static void BuildMenu()
    {
        world = null;
        menu = new GameObject("MenuManager").AddComponent<MenuManager>();
        menu.mainObjects = new[] { new GameObject("Title"), new GameObject("PlayButton") };
        menu.secondObjects = new[] { new GameObject("Instructions"), new GameObject("StartButton") };
        foreach (GameObject g in menu.secondObjects)
            g.SetActive(false);
    }

    static void BuildGame()
    {
        menu = null;
        // Camera.main is the first active camera; its height of 50 is where every screen ray
        // starts.
        Make("Main Camera", null).AddComponent<Camera>().transform.position = new Vector3(0, 50, 0);
        // A flat 40 by 40 box at height 0 that clicks within 20 of the centre land on.
        Make("Ground", null).AddComponent<Collider>().size = new Vector3(40, 0, 40);
        GameObject block = Make("Block", null, -8, 8);
        block.AddComponent<Collider>().size = new Vector3(2, 2, 2);
        // Layer 8 marks this block at (-8, 8); in the tests a left click on it places no marker
        // and sends no officer.
        block.layer = 8;
        // Prefabs wait under an inactive object, out of the running scene, as assets do.
        Transform prefabs = Make("Prefabs", null).transform;
        // Only this holder is inactive: the prefabs under it stay active themselves, so their
        // clones, which copy activeSelf, come out active.
        prefabs.gameObject.SetActive(false);

        world = Make("WorldManager", null).AddComponent<WorldManager>();
        world.difficultyInterval = 30;
        world.difficultyIncrease = 1;
        world.spawnCreationTimer = 12;
        world.revSpawnTimer = 8;
        world.revEvaluateTimer = 2;
        world.hitCount = 3;
        world.cooldownTimer = 1;
        world.slowSpeed = 0.5f;
        world.wanderSpeed = 1;
        world.coronaRate = 0.5f;
        world.topRate = 1;
        world.lowRate = 1;
        world.revRate = 1;
        world.hitFadeRate = 2;
        world.fadeInRate = 1;
        world.brokenLampSprite = new Sprite { name = "BrokenLamp" };
        world.normalLampSprite = new Sprite { name = "NormalLamp" };
        world.noDetail = Make("NoDetail", null);
        world.lowDetail = Make("LowDetail", null);
        world.noDetail.SetActive(false);
        world.lowDetail.SetActive(false);
        world.streetlights = new List<Transform>();
        world.streetlightPositionHolder = Make("StreetlightPositions", null);
        world.workingStreetlightHolder = Make("WorkingStreetlights", null).transform;
        world.brokenStreetlightHolder = Make("BrokenStreetlights", null).transform;
        world.destinationHolder = Make("Destinations", null).transform;
        world.policeDestinationParent = Make("Canvas", null).transform;
        world.finishObject = Make("FinishPanel", world.policeDestinationParent);
        world.finishText = Make("FinishText", world.finishObject.transform).AddComponent<Text>();
        world.finishObject.SetActive(false);
        world.streetlightSpawnPrefab = Make("StreetlightSpawn", prefabs);
        world.streetlightSpawnPrefab.AddComponent<Collider>().size = new Vector3(0.5f, 0, 0.5f);
        world.policeDestination = Make("PoliceDestination", prefabs);
        world.policeDestination.AddComponent<DestinationScript>();
        world.technicianDestination = Make("TechnicianDestination", prefabs);
        world.technicianDestination.AddComponent<DestinationScript>();

        GameObject corona = Make("Corona", prefabs);
        corona.AddComponent<Image>().sprite = world.normalLampSprite;
        // The hit layer starts fully transparent; the tests count a jump in its alpha as a flash.
        Make("HitSprite", corona.transform).AddComponent<Image>().color = new Color(1, 1, 1, 0);
        Transform coronaHolder = Make("Coronas", null).transform;
        lamps = new List<StreetlightScript>();
        // Four (x, z) pairs; i numbers the lamp and its Streetlight, MapTop, MapLow and
        // StreetlightPosition objects alike.
        float[,] lampAt = { { -3, 2 }, { 2, 2 }, { -3, -3 }, { 2, -3 } };
        for (int i = 0; i < lampAt.GetLength(0); i++)
        {
            float x = lampAt[i, 0], z = lampAt[i, 1];
            StreetlightScript lamp = Make("Streetlight" + i, world.workingStreetlightHolder, x, z).AddComponent<StreetlightScript>();
            lamp.mapTop = Make("MapTop" + i, prefabs, x, z);
            lamp.mapTop.AddComponent<Image>();
            lamp.mapLow = Make("MapLow" + i, prefabs, x, z);
            lamp.mapLow.AddComponent<Image>();
            lamp.coronaPrefab = corona;
            lamp.coronaHolder = coronaHolder;
            lamp.worldManager = world;
            lamp.breakTest = i == 0;
            // A small collider with a LinkScript back to the lamp; the round start gathers these
            // into world.streetlights in this same order.
            GameObject position = Make("StreetlightPosition" + i, world.streetlightPositionHolder.transform, x, z);
            position.AddComponent<Collider>().size = new Vector3(0.5f, 0, 0.5f);
            position.AddComponent<LinkScript>().link = lamp;
            lamps.Add(lamp);
        }

        GameObject revolutionary = Make("Revolutionary", prefabs);
        // All four hideouts share this prefab, so Calm setting its speed to 0 halts every
        // revolutionary they put out.
        revolutionary.AddComponent<NavMeshAgent>().speed = 1;
        Make("Sprite", revolutionary.transform).AddComponent<SpriteRenderer>();
        revolutionary.AddComponent<RevolutionaryScript>();
        world.revSpawns = new List<GameObject>();
        float[,] hideoutAt = { { -7, 5 }, { 6, 5 }, { -7, -6 }, { 6, -6 } };
        for (int i = 0; i < hideoutAt.GetLength(0); i++)
        {
            // Hideouts sit under the canvas and start inactive; the round opens one at its start.
            GameObject hideout = Make("Hideout" + i, world.policeDestinationParent, hideoutAt[i, 0], hideoutAt[i, 1]);
            hideout.AddComponent<Image>();
            RevolutionarySpawn spawn = hideout.AddComponent<RevolutionarySpawn>();
            spawn.revolutionaryPrefab = revolutionary;
            spawn.worldManager = world;
            // Made at the hideout's own x and z, so it holds the hideout's place in the world; the
            // tests click beside it.
            spawn.worldSpace = Make("WorldSpace", hideout.transform, hideoutAt[i, 0], hideoutAt[i, 1]).transform;
            hideout.SetActive(false);
            world.revSpawns.Add(hideout);
        }

        // Only the flag tells the two PoliceScripts apart; both start at z -8, the officer at x -1
        // and the technician at x 1.
        world.policeman = Unit("Officer", -1, -8, false);
        world.technician = Unit("Technician", 1, -8, true);
    }

    static PoliceScript Unit(string name, float x, float z, bool technician)
    {
        GameObject g = Make(name, null, x, z);
        // Units walk at 3 a second, three times the revolutionary prefab's speed.
        g.AddComponent<NavMeshAgent>().speed = 3;
        Make("Sprite", g.transform, x, z).AddComponent<SpriteRenderer>();
        PoliceScript unit = g.AddComponent<PoliceScript>();
        unit.worldManager = world;
        unit.technician = technician;
        // Home is a separate root object at the start point, so it stays put while the unit walks.
        unit.home = Make(name + "Home", null, x, z).transform;
        return unit;
    }
}

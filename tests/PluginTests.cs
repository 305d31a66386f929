/*
 * Runs xUnit tests against the plug-in inside the stubbed game. The static constructor loads the
 * plug-in once and keeps its bound settings. Each test's constructor then restores those settings,
 * clears the shared log and starts a new save. The tests drive rooms, battles, deaths and key
 * frames through the stub game and check the result and what was printed. Console output goes into
 * one static writer, so the log assertions can search a test's printed lines.
 */
using BepInEx.Configuration;
using GlobalEnums;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static EasierGroal.EasierGroalPlugin;
using static UnityEngine.Object;

// The tests share the plug-in's static settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasierGroal.Tests;

public class PluginTests
{
    /// <summary>
    /// These are the settings as read just after load, before any test constructor overwrites them,
    /// so the defaults test sees what the plug-in bound.
    /// </summary>
    static readonly object[] bound;
    static readonly StringWriter log = new();

    // Loaded once, as the loader does: a second load would patch every method twice.
    static PluginTests()
    {
        new GameObject("BepInEx_Manager").AddComponent<EasierGroalPlugin>();
        bound = [SkipWaves.Value, GroalHpPercent.Value, RespawnAtArena.Value, SkipGroal.Value, WarpKey.Value];
        // The console is redirected only after the load, so anything printed while loading goes to
        // the real console and not into log.
        Console.SetOut(log);
    }

    public PluginTests()
    {
        // The writer is static, so clearing it leaves each test only its own output.
        log.GetStringBuilder().Clear();
        SkipWaves.Value = RespawnAtArena.Value = SkipGroal.Value = true;
        GroalHpPercent.Value = 50;
        WarpKey.Value = KeyboardShortcut.Empty;
        // The plug-in's object was made before any room, so the unload in NewGame keeps it while
        // the save, hero and room are replaced.
        GameManager.NewGame();
    }

    static GameManager Game => GameManager.instance;
    static Transform Hero => HeroController.instance.transform;
    static BattleScene Battle => FindObjectsOfType<BattleScene>()[0];
    static int GroalKills => PlayerData.instance.journalKills.GetValueOrDefault("Groal");

    /// <summary>
    /// LayOut puts door1 at x 1 and its respawn marker at x 3, and the bench at x 40.
    /// </summary>
    static void Enter() => Game.BeginSceneTransition(new() { SceneName = "Shadow_18", EntryGateName = "door1" });

    /// <summary>
    /// Groal's HealthManager sits under the last wave, which stays inactive until DoStartBattle,
    /// and FindObjectsOfType skips inactive objects, so it is looked up only after the battle
    /// starts.
    /// </summary>
    static HealthManager FightGroal()
    {
        SkipGroal.Value = false;
        Enter();
        Battle.DoStartBattle();
        return FindObjectsOfType<HealthManager>()[0];
    }

    [Fact]
    public void LoadBindsDefaultsAndPatches()
    {
        // The values are in the order bound was filled: SkipWaves, GroalHpPercent, RespawnAtArena,
        // SkipGroal, WarpKey.
        Assert.Equal(new object[] { true, 50, true, true, KeyboardShortcut.Empty }, bound);
        Assert.All(["BattleScene:Start", "BattleScene:DoStartBattle", "HealthManager:OnAwake", "GameManager:PlayerDead",
                "HeroController:LocateSpawnPoint", "HeroController:Respawn"],
            method => Assert.Contains(Id, Harmony.GetPatchInfo(AccessTools.Method(method)).Owners));
    }

    [Fact]
    public void EnteringCountsGroalBeaten()
    {
        Enter();
        Assert.Contains("Groal skipped", log.ToString());
        Assert.True(PlayerData.instance.DefeatedSwampShaman);
        Assert.Equal(1, GroalKills);
    }

    [Fact]
    public void SkipGroalSkipsBeatenGroalAndMissingRecord()
    {
        Enter();
        // With Groal already counted beaten by the first entry, the second entry must not add a
        // journal kill.
        Enter();
        Assert.Equal(1, GroalKills);

        PlayerData.instance.DefeatedSwampShaman = false;
        var groal = Battle.waves[^1].transform.Find("Swamp Shaman").gameObject;
        // With the flag cleared and the Death Hit state left with no actions, calling Start
        // directly checks the case where no journal record can be found.
        FSMUtility.LocateFSM(groal, "Control")!.Fsm.GetState("Death Hit")!.Actions = [];
        Battle.Start();
        Assert.Contains("journal kill not recorded", log.ToString());
        Assert.True(PlayerData.instance.DefeatedSwampShaman);
        Assert.Equal(1, GroalKills);
    }

    [Fact]
    public void BattleKeepsOnlyGroalsWave()
    {
        FightGroal();
        // With SkipWaves on, one wave remains, and it is the one holding Swamp Shaman; LayOut made
        // CamLock BellSequence inactive, so it must have been switched back on.
        Assert.NotNull(Assert.Single(Battle.waves).transform.Find("Swamp Shaman"));
        Assert.Contains(Battle.gameObject.scene.GetRootGameObjects(), g => g.name == "CamLock BellSequence" && g.activeSelf);
    }

    [Fact]
    public void StartedBattleKeepsWaves()
    {
        SkipWaves.Value = false;
        FightGroal();
        // SkipWaves is turned on after the battle has started, and all five waves from LayOut must
        // still be there after a second DoStartBattle.
        SkipWaves.Value = true;
        Battle.DoStartBattle();
        Assert.Equal(5, Battle.waves.Count);
    }

    [Fact]
    public void GroalHpScalesOnceBelowHundred()
    {
        var groal = FightGroal();
        // At 50 percent, 650 gives 325; a second OnAwake must leave 325 and not halve it to 162.
        Assert.Equal(325, groal.hp);
        groal.OnAwake();
        Assert.Equal(325, groal.hp);

        GroalHpPercent.Value = 100;
        Assert.Equal(650, FightGroal().hp);
    }

    [Fact]
    public void DeathRespawnsAtArenaDoor()
    {
        SkipGroal.Value = false;
        Enter();
        // The second death comes after the room, and its first marker, reloaded.
        for (var death = 0; death < 2; death++)
        {
            Game.PlayerDead();
            Assert.Equal("Shadow_18", Game.sceneName);
            // 3 is the x of the door1 respawn marker, not the door at 1 or the bench at 40.
            Assert.Equal(3, Hero.position.x);
            Assert.True(HeroController.instance.facingRight);
        }
    }

    [Fact]
    public void DeathAfterGroalSettingOffOrPermadeathGoesToBench()
    {
        void DieInGroalsRoom(Action setUp)
        {
            GameManager.NewGame();
            setUp();
            Enter();
            Game.PlayerDead();
            // A death that goes to the bench lands in the start room's RestBench at x 40, the
            // save's default respawn scene and marker.
            Assert.Equal((GameManager.StartRoom, 40f), (Game.sceneName, Hero.position.x));
        }
        // The three cases are, in order: the defaults, with Groal counted beaten on entry;
        // RespawnAtArena off; and a permadeath save marked Dead.
        DieInGroalsRoom(() => { });
        SkipGroal.Value = false;
        DieInGroalsRoom(() => RespawnAtArena.Value = false);
        RespawnAtArena.Value = true;
        DieInGroalsRoom(() => PlayerData.instance.permadeathMode = PermadeathModes.Dead);
    }

    [Fact]
    public void WarpKeyLoadsArenaDoor()
    {
        WarpKey.Value = new KeyboardShortcut(KeyCode.F8);
        MonoBehaviour.Frame(KeyCode.F8);
        Assert.Contains("Warping from Town_01 to Shadow_18 door1", log.ToString());
        // x 1 is door1's own position, not its respawn marker at 3.
        Assert.Equal(("Shadow_18", 1f), (Game.sceneName, Hero.position.x));
    }

    [Fact]
    public void WarpKeyIdleUnsetOrOutsidePlay()
    {
        void PressF8(Action setUp)
        {
            GameManager.NewGame();
            setUp();
            MonoBehaviour.Frame(KeyCode.F8);
            Assert.Equal(GameManager.StartRoom, Game.sceneName);
        }
        // The first press comes while the key is still Empty. The others set F8 and then stop the
        // warp by ignoring input, by marking a transition, or by pausing. Each set-up runs after
        // NewGame, which has left input on, the transition ended and the state at PLAYING.
        PressF8(() => { });
        WarpKey.Value = new KeyboardShortcut(KeyCode.F8);
        PressF8(() => HeroController.instance.IgnoreInput());
        PressF8(() => Game.IsInSceneTransition = true);
        PressF8(() => Game.GameState = GameState.PAUSED);
    }
}

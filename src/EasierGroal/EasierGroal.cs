/*
 * Loads as a BepInEx plugin that binds its config options and applies Harmony patches that ease
 * the Groal fight in scene Shadow_18. BattleScene patches can mark Groal defeated on load and
 * record his journal kill, or cut the battle down to its last wave. A HealthManager patch scales
 * his HP. A death in the room before he is beaten sets a shared static flag, and while it is set
 * the spawn-point lookup returns a marker built at the arena's left door. An optional key, polled
 * each frame, starts a scene transition to that door.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using HutongGames.PlayMaker.Actions;
using TeamCherry.SharedUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EasierGroal;

/// <summary>
/// Registers the plugin under Id, Name and Version; the static config entries below stay null until
/// Awake binds them.
/// </summary>
[BepInPlugin(Id, Name, Version)]
public class EasierGroalPlugin : BaseUnityPlugin
{
    public const string Id = "bridavo.skipgroal";
    public const string Name = "SkipGroal";
    public const string Version = "0.1.0";

    /// <summary>
    /// Set from Logger in Awake so the static patch code can write to the plugin's log.
    /// </summary>
    internal static ManualLogSource Log = null!;
    internal static ConfigEntry<bool> SkipWaves = null!;
    internal static ConfigEntry<int> GroalHpPercent = null!;
    internal static ConfigEntry<bool> RespawnAtArena = null!;
    internal static ConfigEntry<bool> SkipGroal = null!;
    internal static ConfigEntry<KeyboardShortcut> WarpKey = null!;

    void Awake()
    {
        Log = Logger;
        SkipWaves = Config.Bind("Groal", "SkipWaves", true,
            "Skip the five enemy waves before Groal. The fight starts with Groal himself.");
        // The acceptable range limits this to 10–100, and the scaling patch skips at 100, so 100
        // leaves Groal's HP unchanged.
        GroalHpPercent = Config.Bind("Groal", "GroalHpPercent", 50,
            new ConfigDescription("Groal's HP as a percent of normal (normal is 650).",
                new AcceptableValueRange<int>(10, 100)));
        RespawnAtArena = Config.Bind("Groal", "RespawnAtArena", true,
            "Dying in Groal's room before he is beaten wakes you at the arena's left door instead of your bench.");
        SkipGroal = Config.Bind("Groal", "SkipGroal", true,
            "Count Groal as beaten as soon as you enter his room: the bench is there and his Hunter's Journal kill is recorded.");
        WarpKey = Config.Bind("Testing", "WarpToGroalKey", KeyboardShortcut.Empty,
            "Test only: this key loads Groal's room at the arena door from any save. Leave empty to turn it off.");
        // Patching comes after every Bind so no patched method can read a config entry that is
        // still null.
        new Harmony(Id).PatchAll(typeof(GroalPatches));
        Logger.LogInfo($"Plugin {Name} ({Id}) has loaded!");
    }

    /// <summary>
    /// Polled every frame; a press starts the warp, which itself refuses to run outside normal
    /// play.
    /// </summary>
    void Update()
    {
        if (WarpKey.Value.IsDown())
        {
            GroalRoom.WarpToArenaDoor();
        }
    }
}

/// <summary>
/// Holds the scene, object and flag names the patches match against, plus the respawn state shared
/// by the death and spawn patches.
/// </summary>
internal static class GroalRoom
{
    internal const string GroalScene = "Shadow_18";
    internal const string GroalName = "Swamp Shaman";
    internal const string DefeatedBool = "DefeatedSwampShaman";
    internal const string BellCamLock = "CamLock BellSequence";
    internal const string ArenaDoor = "door1"; // left door into Groal's room from the arena
    internal const string RegisteredRespawnPoint = "RestBench";

    /// <summary>
    /// Set when the player dies in Groal's room before beating him, read by the spawn-point
    /// postfix, and cleared as Respawn begins.
    /// </summary>
    internal static bool PendingArenaRespawn;
    /// <summary>
    /// Cached marker; Unity's object check treats it as missing once its scene unloads, so
    /// ArenaDoorMarker builds a new one.
    /// </summary>
    static RespawnMarker arenaDoorMarker = null!;

    /// <summary>
    /// Both must match: the battle sets DefeatedSwampShaman when it ends and sits in Shadow_18.
    /// </summary>
    internal static bool IsGroalBattle(BattleScene battle) =>
        (battle.setPDBoolOnEnd == DefeatedBool) && (battle.gameObject.scene.name == GroalScene);

    /// <summary>
    /// Follows last wave, Groal child, Control FSM, Death Hit state, first RecordJournalKill
    /// action, its record; any missing link only logs a warning. Expects a non-empty wave list.
    /// </summary>
    internal static void RecordGroalKill(BattleScene battle)
    {
        var groal = battle.waves[battle.waves.Count - 1].transform.Find(GroalName);
        var fsm = groal ? FSMUtility.LocateFSM(groal.gameObject, "Control") : null;
        var record = (fsm?.Fsm.GetState("Death Hit")?.Actions.OfType<RecordJournalKill>().FirstOrDefault())
            ?.Record.Value as EnemyJournalRecord;
        if (record != null)
        {
            EnemyJournalManager.RecordKill(record, true);
        }
        else
        {
            EasierGroalPlugin.Log.LogWarning("Groal's journal record not found; journal kill not recorded");
        }
    }

    internal static RespawnMarker? ArenaDoorMarker()
    {
        if (arenaDoorMarker) return arenaDoorMarker;
        // Finds the loaded transition point door1 in Groal's scene; returns null when that room is
        // not loaded.
        var door = TransitionPoint.TransitionPoints.FirstOrDefault(
            t => t.name == ArenaDoor && t.gameObject.scene.name == GroalScene);
        if (door == null) return null;
        var go = new GameObject("EasierGroal Arena Respawn");
        go.transform.SetParent(door.transform, false);
        // Uses the door's own respawn marker position when it has one, else the door's position.
        go.transform.position = door.respawnMarker ? door.respawnMarker.transform.position : door.transform.position;
        arenaDoorMarker = go.AddComponent<RespawnMarker>();
        arenaDoorMarker.respawnFacingRight = true;
        // Gives these override fields default objects when they are null on the new component.
        arenaDoorMarker.customFadeDuration ??= new OverrideFloat();
        arenaDoorMarker.overrideMapZone ??= new OverrideMapZone();
        return arenaDoorMarker;
    }

    // Test only: load Groal's room through the arena's left door, from anywhere in-game.
    internal static void WarpToArenaDoor()
    {
        var gm = GameManager.instance;
        var hero = HeroController.instance;
        // Does nothing unless both singletons exist, the state is PLAYING, no transition is
        // running and the hero accepts input.
        if (gm == null || hero == null || gm.GameState != GlobalEnums.GameState.PLAYING
            || gm.IsInSceneTransition || !hero.acceptingInput) return;
        EasierGroalPlugin.Log.LogInfo($"Warping from {gm.sceneName} to {GroalScene} {ArenaDoor}");
        // Saves the hero's leaving state and blocks input before the transition, which enters
        // through door1 after the camera fade.
        hero.RecordLeaveSceneCState();
        hero.IgnoreInput();
        gm.BeginSceneTransition(new GameManager.SceneLoadInfo
        {
            SceneName = GroalScene,
            EntryGateName = ArenaDoor,
            WaitForSceneTransitionCameraFade = true,
            Visualization = GameManager.SceneLoadVisualizations.Default,
            AlwaysUnloadUnusedAssets = true,
        });
    }

    /// <summary>
    /// Searches every root and all descendants, inactive ones included, and returns the first
    /// transform with that name or null.
    /// </summary>
    internal static Transform FindInScene(Scene scene, string name) =>
        scene.GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<Transform>(true))
            .FirstOrDefault(t => t.name == name);
}

[HarmonyPatch]
internal static class GroalPatches
{
    /// <summary>
    /// Before BattleScene.Start; skipped when the option is off, the battle is not Groal's or he is
    /// already defeated, so the kill is recorded only once.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(BattleScene), nameof(BattleScene.Start))]
    static void SkipGroalOnLoad(BattleScene __instance)
    {
        if (!EasierGroalPlugin.SkipGroal.Value || !GroalRoom.IsGroalBattle(__instance)
            || PlayerData.instance.DefeatedSwampShaman) return;
        GroalRoom.RecordGroalKill(__instance);
        PlayerData.instance.DefeatedSwampShaman = true;
        EasierGroalPlugin.Log.LogInfo("Groal skipped");
    }

    /// <summary>
    /// Skipped if the battle already started or has fewer than two waves, since then nothing can be
    /// dropped.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(BattleScene), nameof(BattleScene.DoStartBattle))]
    static void SkipAddWaves(BattleScene __instance)
    {
        if (!EasierGroalPlugin.SkipWaves.Value || __instance.started || __instance.waves.Count < 2
            || !GroalRoom.IsGroalBattle(__instance)) return;
        // DoStartBattle's fadeOutBeforeStart tail locks the camera on the group of bells revealed when
        // the battle ends. Leaving only Groal's wave, it points at empty floor unless the bells stand.
        GroalRoom.FindInScene(__instance.gameObject.scene, GroalRoom.BellCamLock)?.gameObject.SetActive(true);
        // Keeps only the final wave, Groal's; six waves become a list holding the old waves[5].
        __instance.waves = new List<BattleWave> { __instance.waves[__instance.waves.Count - 1] };
        EasierGroalPlugin.Log.LogInfo("Groal add waves skipped");
    }

    [HarmonyPrefix, HarmonyPatch(typeof(HealthManager), nameof(HealthManager.OnAwake))]
    static void ScaleGroalHp(HealthManager __instance)
    {
        var percent = EasierGroalPlugin.GroalHpPercent.Value;
        // Skips objects already awake so HP is scaled once, and anything not named Swamp Shaman in
        // Shadow_18.
        if (__instance.hasAwaken || percent >= 100 || __instance.gameObject.name != GroalRoom.GroalName
            || __instance.gameObject.scene.name != GroalRoom.GroalScene) return;
        var from = __instance.hp;
        // The product is integer math before dividing by 100f: 650 at 50 gives 325, and 650 at 10
        // gives 65; Max keeps HP at least 1.
        __instance.hp = Mathf.Max(1, Mathf.RoundToInt(from * percent / 100f));
        EasierGroalPlugin.Log.LogInfo($"Groal HP {from} -> {__instance.hp}");
    }

    [HarmonyPrefix, HarmonyPatch(typeof(GameManager), nameof(GameManager.PlayerDead))]
    static void SendDeathToArena(GameManager __instance)
    {
        var pd = __instance.playerData;
        // Acts only when the option is on, the death is in Groal's room, Groal is not beaten and
        // the save is not a finished permadeath run.
        if (!EasierGroalPlugin.RespawnAtArena.Value || __instance.sceneName != GroalRoom.GroalScene
            || pd.DefeatedSwampShaman || pd.permadeathMode == GlobalEnums.PermadeathModes.Dead) return;
        // Points the temporary respawn at Groal's scene and its RestBench marker so that room
        // loads; the flag then lets the spawn-point postfix swap in the arena door marker.
        pd.tempRespawnScene = GroalRoom.GroalScene;
        pd.tempRespawnMarker = GroalRoom.RegisteredRespawnPoint;
        pd.tempRespawnType = 0;
        GroalRoom.PendingArenaRespawn = true;
        EasierGroalPlugin.Log.LogInfo("Died in Groal's room; respawning at the arena door");
    }

    [HarmonyPostfix, HarmonyPatch(typeof(HeroController), "LocateSpawnPoint")]
    static void SpawnAtArenaDoor(ref Transform __result)
    {
        // Leaves the game's spawn point unchanged when no arena respawn is pending or the door
        // marker can't be built.
        if (!GroalRoom.PendingArenaRespawn) return;
        var marker = GroalRoom.ArenaDoorMarker();
        if (marker != null) __result = marker.transform;
    }

    /// <summary>
    /// Clears the flag as Respawn begins, so later respawns use normal spawn points.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(HeroController), nameof(HeroController.Respawn))]
    static void ClearPendingRespawn() => GroalRoom.PendingArenaRespawn = false;
}

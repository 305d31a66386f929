// The start: plays the mod loader's and the game's part around the plug-in and prints what happens.
using EasierGroal;
using UnityEngine;
using static UnityEngine.Object;

new GameObject("BepInEx_Manager").AddComponent<EasierGroalPlugin>();
var game = GameManager.NewGame();
Show("New save");
// An active object sends Awake as soon as a behaviour is added, so the plug-in wakes here, before
// any save or game manager exists.
var key = EasierGroalPlugin.WarpKey.Value.MainKey;
// An unset shortcut holds KeyCode.None, and GetKeyDown(None) would match a frame pressing None, so
// that case runs a frame with nothing pressed.
MonoBehaviour.Frame(key == KeyCode.None ? null : key);
if (game.sceneName != "Shadow_18") game.BeginSceneTransition(new() { SceneName = "Shadow_18", EntryGateName = "door1" });
Show("Entered Shadow_18");
if (!game.playerData.DefeatedSwampShaman)
{
    FindObjectsOfType<BattleScene>()[0].DoStartBattle();
    Show("Battle started");
    game.PlayerDead();
    Show("Died and respawned");
}

void Show(string step)
{
    var hero = HeroController.instance;
    // The list patterns give the wave count and Groal's HP only when exactly one active battle or
    // health manager exists, else 0 or a dash.
    Console.WriteLine($"== {step}: {game.sceneName}, Groal beaten {game.playerData.DefeatedSwampShaman}, " +
        $"journal kills {game.playerData.journalKills.GetValueOrDefault("Groal")}, " +
        $"waves {(FindObjectsOfType<BattleScene>() is [var battle] ? battle.waves.Count : 0)}, " +
        $"Groal HP {(FindObjectsOfType<HealthManager>() is [var groal] ? groal.hp : "-")}, " +
        $"hero at x={hero.transform.position.x} facing {(hero.facingRight ? "right" : "left")}");
}

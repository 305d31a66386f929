// Stand-in for the game's assemblies: what the plug-in uses, and a plain model of the game around it.
using GlobalEnums;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using TeamCherry.SharedUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerData
{
    public static PlayerData instance = null!;
    public bool DefeatedSwampShaman;
    public PermadeathModes permadeathMode;
    public string tempRespawnScene = GameManager.StartRoom, tempRespawnMarker = "RestBench";
    public int tempRespawnType;
    // Hunter's Journal kills by record name.
    public readonly Dictionary<string, int> journalKills = [];
}

public class GameManager : MonoBehaviour
{
    public const string StartRoom = "Town_01";
    public static GameManager instance = null!;
    static readonly EnemyJournalRecord groalRecord = new() { name = "Groal" };
    public PlayerData playerData = null!;
    public string sceneName = "";
    public GameState GameState;
    public bool IsInSceneTransition;

    // Host side: a fresh save, hero and game manager, in the start room.
    public static GameManager NewGame()
    {
        Scene.Unload();
        instance = new GameObject("_GameManager").AddComponent<GameManager>();
        instance.playerData = PlayerData.instance = new PlayerData();
        HeroController.instance = new GameObject("Hero").AddComponent<HeroController>();
        instance.BeginSceneTransition(new SceneLoadInfo { SceneName = StartRoom });
        return instance;
    }

    /// <summary>
    /// This runs synchronously here: the room is cleared, laid out, entered and started within this
    /// one call, where the game's transition runs over later frames.
    /// </summary>
    public void BeginSceneTransition(SceneLoadInfo info)
    {
        IsInSceneTransition = true;
        Scene.Unload();
        Scene.active = new Scene { name = sceneName = info.SceneName };
        LayOut();
        var hero = HeroController.instance;
        var gate = TransitionPoint.TransitionPoints.FirstOrDefault(t => t.name == info.EntryGateName);
        if (gate != null) hero.transform.position = gate.transform.position;
        FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.scene == Scene.active).ToList().ForEach(b => b.Send("Start"));
        IsInSceneTransition = false;
        hero.acceptingInput = true;
    }

    // The game's death: back to the save's respawn room and marker.
    public void PlayerDead()
    {
        BeginSceneTransition(new SceneLoadInfo { SceneName = playerData.tempRespawnScene });
        HeroController.instance.Revive();
    }

    // Every room has its bench; Groal's is laid out as the plug-in expects.
    void LayOut()
    {
        Add<RespawnMarker>("RestBench", 40);
        if (sceneName != "Shadow_18") return;
        var door = Add<TransitionPoint>("door1", 1);
        door.respawnMarker = Add<RespawnMarker>("door1 respawn", 3, door.transform);
        var battle = Add<BattleScene>("Battle Scene", 20);
        battle.setPDBoolOnEnd = "DefeatedSwampShaman";
        for (var i = 1; i <= 5; i++)
        {
            battle.waves.Add(Add<BattleWave>($"Wave {i}", 20, battle.transform));
            battle.waves[^1].gameObject.SetActive(false);
        }
        var groal = Add<HealthManager>("Swamp Shaman", 25, battle.waves[^1].transform);
        groal.hp = 650;
        var fsm = groal.gameObject.AddComponent<PlayMakerFSM>();
        fsm.FsmName = "Control";
        fsm.Fsm.States = [new() { Name = "Death Hit", Actions = [new RecordJournalKill { Record = { Value = groalRecord } }] }];
        new GameObject("CamLock BellSequence").SetActive(false);
    }

    static T Add<T>(string name, float x, Transform? parent = null) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0, 0);
        go.transform.SetParent(parent, true);
        return go.AddComponent<T>();
    }

    public class SceneLoadInfo
    {
        public string SceneName = "", EntryGateName = "";
        public bool WaitForSceneTransitionCameraFade, AlwaysUnloadUnusedAssets;
        public SceneLoadVisualizations Visualization;
    }

    public enum SceneLoadVisualizations { Default }
}

public class HeroController : MonoBehaviour
{
    public static HeroController instance = null!;
    public bool acceptingInput, facingRight;

    // The hero's state on leaving a room isn't modelled.
    public void RecordLeaveSceneCState() { }

    // Input stays off until the next room has loaded.
    public void IgnoreInput() => acceptingInput = false;

    internal void Revive() => Respawn(LocateSpawnPoint());

    Transform LocateSpawnPoint() =>
        FindObjectsOfType<RespawnMarker>().First(m => m.name == PlayerData.instance.tempRespawnMarker).transform;

    public void Respawn(Transform spawnPoint)
    {
        transform.position = spawnPoint.position;
        facingRight = spawnPoint.gameObject.components.OfType<RespawnMarker>().First().respawnFacingRight;
        acceptingInput = true;
    }
}

public class BattleScene : MonoBehaviour
{
    public string setPDBoolOnEnd = "";
    public List<BattleWave> waves = [];
    public bool started;

    // The battle's own set-up isn't modelled; the plug-in acts before it.
    public void Start() { }

    // The hero walked into the arena: the waves come in one after another.
    public void DoStartBattle()
    {
        started = true;
        waves.ForEach(wave => wave.gameObject.SetActive(true));
    }
}

public class BattleWave : MonoBehaviour;

public class HealthManager : MonoBehaviour
{
    public int hp;
    public bool hasAwaken;

    void Awake() => OnAwake();

    public void OnAwake() => hasAwaken = true;
}

public class TransitionPoint : MonoBehaviour
{
    public static List<TransitionPoint> TransitionPoints => FindObjectsOfType<TransitionPoint>().ToList();
    public RespawnMarker respawnMarker = null!;
}

public class RespawnMarker : MonoBehaviour
{
    public bool respawnFacingRight;
    public OverrideFloat? customFadeDuration;
    public OverrideMapZone? overrideMapZone;
}

public class EnemyJournalRecord : ScriptableObject;

public static class EnemyJournalManager
{
    public static void RecordKill(EnemyJournalRecord record, bool showPopup) =>
        PlayerData.instance.journalKills[record.name] = PlayerData.instance.journalKills.GetValueOrDefault(record.name) + 1;
}

public static class FSMUtility
{
    public static PlayMakerFSM? LocateFSM(GameObject go, string fsmName) =>
        go.components.OfType<PlayMakerFSM>().FirstOrDefault(f => f.FsmName == fsmName);
}

public class PlayMakerFSM : MonoBehaviour
{
    public string FsmName = "";
    public Fsm Fsm = new();
}

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public FsmState[] States = [];

        public FsmState? GetState(string name) => States.FirstOrDefault(s => s.Name == name);
    }

    public class FsmState
    {
        public string Name = "";
        public FsmStateAction[] Actions = [];
    }

    public class FsmStateAction;

    public class FsmObject { public UnityEngine.Object? Value; }
}

namespace HutongGames.PlayMaker.Actions
{
    public class RecordJournalKill : FsmStateAction { public FsmObject Record = new(); }
}

namespace TeamCherry.SharedUtils
{
    public class OverrideFloat;
    public class OverrideMapZone;
}

namespace GlobalEnums
{
    public enum GameState { PLAYING, PAUSED }
    public enum PermadeathModes { Off, On, Dead }
}

// Stand-in for Unity's scenes: a room's objects, destroyed when it unloads.

namespace UnityEngine.SceneManagement;

public class Scene
{
    public string name = "DontDestroyOnLoad";
    static readonly Scene persistent = new();
    internal static Scene active = persistent;

    public GameObject[] GetRootGameObjects() => GameObject.all.Where(g => g.scene == this && !g.transform.parent).ToArray();

    // Host side: destroys the loaded room's objects; those made before any room persist.
    internal static void Unload()
    {
        if (active != persistent) GameObject.all.Where(g => g.scene == active).ToList().ForEach(g => g.Destroy());
        active = persistent;
    }
}

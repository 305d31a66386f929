// Stand-in for BepInEx's log: prints to the console as the loader does.

namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
    public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

    public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
}

// The host's part for one launch, as Unity would play it: the scene's objects are made, then frames run until
// the map scene opens or 20 seconds pass. A consent dialog, when one shows, is answered as a player would.
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

new GameObject("Game").AddComponent<Game>();
GameManager manager = new GameObject("GameManager").AddComponent<GameManager>(m =>
{
    m.TipText = new GameObject("TipText").AddComponent<Text>();
    m.VersionText = new GameObject("VersionText").AddComponent<Text>();
    m.ProgressBarBackground = new GameObject("ProgressBarBackground").AddComponent<RectTransform>(r => r.sizeDelta = new Vector2(400, 20));
    m.ProgressBarPerecent = new GameObject("ProgressBarPercent").AddComponent<RectTransform>();
});

Stopwatch clock = Stopwatch.StartNew();
float last = 0;
while (SceneManager.GetActiveScene().name != "1" && clock.Elapsed.TotalSeconds < 20)
{
    Thread.Sleep(16);
    float now = (float)clock.Elapsed.TotalSeconds;
    Engine.Step(now - last);
    last = now;
    if (manager.ConsentDialog)
    {
        Console.WriteLine("The player accepts the consent dialog");
        manager.ConsentResponded();
    }
}

Console.WriteLine();
Console.WriteLine("Tip: " + manager.TipText.text);
Console.WriteLine("Version: " + manager.VersionText.text);
Console.WriteLine("Levels: " + manager.Levels.Count);
foreach (WorldType world in manager.WorldSet)
{
    Console.WriteLine("World " + world.Number + " " + world.Name + ": levels " + world.StartingLevel + "-" + world.EndLevel);
}
Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name + " " + string.Join(", ", Scenes.Parameters ?? new Dictionary<string, string>()));

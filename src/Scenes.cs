using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Opens a scene and keeps the parameters handed to it, for the scene it opens to read.
/// </summary>
public static class Scenes
{
    public static Dictionary<string, string> Parameters { get; private set; }

    public static void Load(string sceneName, Dictionary<string, string> parameters)
    {
        Parameters = parameters;
        SceneManager.LoadScene(sceneName);
    }
}

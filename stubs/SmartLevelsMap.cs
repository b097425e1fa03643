// Stand-in for the SmartLevelsMap plug-in: the level selector and the progress the map keeps in PlayerPrefs.
using UnityEngine;

namespace Assets.Plugins.SmartLevelsMap.Scripts
{
    public class LevelSelector : MonoBehaviour
    {
    }

    public interface IMapProgressManager
    {
        int LoadLevelTime(int number);
    }

    /// <summary>A level's best time in seconds; 0 when it has not been beaten.</summary>
    public class PlayerPrefsMapProgressManager : IMapProgressManager
    {
        public int LoadLevelTime(int number) => PlayerPrefs.GetInt("Level." + number + ".Time");
    }
}

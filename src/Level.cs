using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// A level: its number, its tile layout (one array of positions a layer) and its times in seconds.
    /// </summary>
    public class Level
    {
        public int levelNumber;
        public Vector2[][] layout;
        public int topTime;
        public int avgTime;

        public Level(int levelNumber, Vector2[][] layout, int avgTime, int topTime)
        {
            this.levelNumber = levelNumber;
            this.layout = layout;
            this.avgTime = avgTime;
            this.topTime = topTime;
        }
    }
}

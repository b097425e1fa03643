using System.Linq;

/// <summary>
/// The bundled worlds: five worlds of 30 levels, levels 1-30 to 121-150.
/// </summary>
public static class WorldCollection
{
    // Made anew on each read, so a GameManager that changes its worlds leaves the bundled ones alone.
    public static WorldType[] WorldSet
    {
        get { return Enumerable.Range(0, 5).Select(i => new WorldType("World " + (i + 1), i * 30 + 1, i * 30 + 30, i + 1)).ToArray(); }
    }
}

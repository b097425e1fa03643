using SimpleJSON;

/// <summary>
/// A world of the level map: its name, its first and last level and its number.
/// </summary>
public class WorldType
{
    public string Name { get; set; }
    public int StartingLevel { get; set; }
    public int EndLevel { get; set; }
    public int Number { get; set; }

    public WorldType(string name, int startingLevel, int endLevel, int number)
    {
        Name = name;
        StartingLevel = startingLevel;
        EndLevel = endLevel;
        Number = number;
    }

    /// <summary>
    /// A world sent by the server.
    /// </summary>
    public WorldType(JSONNode world) : this(world["name"], world["startingLevel"].AsInt, world["endLevel"].AsInt, world["number"].AsInt)
    {
    }
}

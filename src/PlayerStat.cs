/// <summary>
/// A player event, sent to Kochava with its type.
/// </summary>
public class PlayerStat
{
    public string type;

    public void SendEvent(string eventName)
    {
        Kochava.Tracker.SendEvent(eventName, type);
    }
}

/*
 * Usage counter for one named service: a current count, a limit and an availability flag, stored
 * exactly as given, with no comparison between current and limit.
 */
namespace RensaRix.Models;

public class TrackerLimitModel
{
    public string name;
    public int current;
    public bool available;
    public int limit;
    public TrackerLimitModel(string name, int current, bool available, int limit)
    {
        this.name = name;
        this.current = current;
        this.available = available;
        this.limit = limit;
    }
}

/// <summary>
/// A daily event that happened, as the journal lists it.
/// </summary>
public class DailyEvent
{
    /// <summary>
    /// The day it happened.
    /// </summary>
    public int Day;
    public string Title = string.Empty;
    public string Description = string.Empty;
}

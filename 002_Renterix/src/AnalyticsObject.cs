namespace RenterixPlugin.Model
{
    /// <summary>
    /// Imported by the game with `using static`; the game uses none of its members.
    /// </summary>
    public class AnalyticsObject
    {
    }
}

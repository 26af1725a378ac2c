/// <summary>
/// Power-up kinds a Bot holds, in the order Bot.AddGAFs takes them.
/// </summary>
public enum GAF
{
    WEATHER_GAF,
    EXTRA_FUEL,
    TURBO_GEAR,
    TURBO_SPEED,
    TURBO_BRAKE,
    OVER_STEERING,
    REPAIR_MOTORBOX,
    REMOVE_CURB,
    EXTRA_TURN
}

/// <summary>
/// Strat part kinds used in races. NONE is the default of an unset field. The names also travel as
/// text (moves sent to spectators); the server calls WEATHER "WEATHER_PART".
/// </summary>
public enum StratPiece
{
    NONE,
    WEATHER,
    REPAIR_MOTOR,
    REMOVE_CURB,
    DOUBLE_TURN,
    TURBO_GEAR,
    TURBO_SPEED,
    TURBO_BRAKE,
    EXTRA_TURN,
    EXTRA_FUEL
}

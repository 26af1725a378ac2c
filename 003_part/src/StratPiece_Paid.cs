/// <summary>
/// Strat part kinds bought in the shops; same names as StratPiece.
/// </summary>
public enum StratPiece_Paid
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

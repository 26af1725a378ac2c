/// <summary>
/// GameTester datapoint numbers passed to GT_Datapoint_Call.
/// </summary>
public enum GT_DP
{
    MIRROR_LEFT = 94
}

/// <summary>
/// Value of the Photon player property "type": 1 for a racing player (a spectator sends 2).
/// </summary>
public enum TourneyType
{
    Player = 1
}

using UnityEngine;

/// <summary>
/// Marks a placed track piece with its number along the track. GPE_TrackPieceSettings adds
/// tap-to-undo on top of it, so a search for TrackPieceSettings finds those pieces too.
/// </summary>
public class TrackPieceSettings : MonoBehaviour
{
    public int pieceNumber;
    public bool destroy;

    /// <summary>
    /// Sector pieces sit at piece 7 (sector 1) and piece 12 (sector 2); every other piece counts
    /// as the last sector, which the callers number 0.
    /// </summary>
    public int sectorNumber
    {
        get
        {
            if (pieceNumber == 7)
            {
                return 1;
            }
            if (pieceNumber == 12)
            {
                return 2;
            }
            return 0;
        }
    }

    public void SetPeice(GameObject track, Vector3 position)
    {
        transform.parent = track.transform;
        transform.position = position;
    }

    public void destroyMe()
    {
        destroy = true;
    }

    public void ResetColor()
    {
        try
        {
            transform.Find("red").gameObject.SetActive(false);
            transform.Find("green").gameObject.SetActive(false);
        }
        catch (System.Exception) { }
    }
}

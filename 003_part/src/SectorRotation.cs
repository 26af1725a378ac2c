using UnityEngine;
public class SectorRotation : MonoBehaviour
{
    public GameObject previousPiece;
    public GameObject nextPiece;
    public GameObject sectorPiece;


    [SerializeField] private float previousAngle;
    [SerializeField] private float nextAngle;
    [SerializeField] private float tempDirection;
    [SerializeField] private float previousPieceDirection;

    void Update()
    {
        // Space recomputes the sector rotation from the current positions of the two neighbour
        // pieces.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            CheckRotation();
        }
    }

    void CheckRotation() 
    {
        previousAngle = previousPiece.transform.eulerAngles.y;
        if (previousAngle < 0f)
        {
            previousAngle += 360f;
        }
        nextAngle = nextPiece.transform.eulerAngles.y;
        if (nextAngle < 0f)
        {
            nextAngle += 360f;
        }

        previousAngle = Mathf.RoundToInt(previousAngle);
        nextAngle = Mathf.RoundToInt(nextAngle);

        Vector3 dirVector = nextPiece.transform.position - previousPiece.transform.position;
        // Vector3.SignedAngle around the up axis runs from -180 to 180, so a turn to the left is
        // negative and a turn to the right is positive.
        tempDirection = Vector3.SignedAngle(previousPiece.transform.forward, dirVector, Vector3.up);

        // Snaps to 60° steps: 95° gives 1.58, which rounds to 2, giving 120°. Mathf.Round sends
        // halves to even, so 90° gives 120° and 150° also gives 120°.
        previousPieceDirection = Mathf.Round(tempDirection/60)*60;

        // Sets the world rotation and zeroes x and z. The snapped turn is added to the previous piece's heading.
        sectorPiece.transform.eulerAngles = new Vector3(0, previousAngle + previousPieceDirection, 0);
    }
}

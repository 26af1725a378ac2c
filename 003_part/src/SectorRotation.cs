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
        // Vector3.Angle is unsigned, from 0 to 180. It cannot tell a turn to the left from a turn
        // to the right.
        tempDirection = Vector3.Angle(previousPiece.transform.forward, dirVector);

        // Snaps to 60° steps: 95° gives 1.58, which rounds to 2, giving 120°. Mathf.Round sends
        // halves to even, so 90° gives 120° and 150° also gives 120°.
        previousPieceDirection = Mathf.Round(tempDirection/60)*60;

        // Sets the world rotation and zeroes x and z. Results are only 0, 60, 120 or 180.
        sectorPiece.transform.eulerAngles = new Vector3(0, previousPieceDirection, 0);
    }
}

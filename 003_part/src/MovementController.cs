using UnityEngine;

/// <summary>
/// Drives one car of a replay: each recorded move puts the car at its start and drives it to its
/// end at the bots' speed, scaled by the replay speed, turning it towards the recorded heading.
/// </summary>
public class MovementController : MonoBehaviour
{
    private const float speed = 3.5f;
    private Vector3 targetPosition;
    private Quaternion targetRotation;
    private bool isMoving;

    public void MoveFromTo(Vector3 from, Vector3 to)
    {
        transform.position = from;
        targetPosition = to;
        targetRotation = transform.rotation;
        isMoving = true;
    }

    public void RotateTo(Quaternion target)
    {
        targetRotation = target;
    }

    void Update()
    {
        if (!isMoving)
        {
            return;
        }

        float step = Time.deltaTime * speed * GameSequenceManager.replaySpeed;
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, step);
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, step * 2);

        // The heading is settled on arrival, so a short move still ends facing the recorded way.
        if (transform.position == targetPosition)
        {
            transform.rotation = targetRotation;
            isMoving = false;
        }
    }
}

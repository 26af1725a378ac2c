using UnityEngine;

/// <summary>
/// Holds a room name and per-room player limit as inspector fields; its Unity callbacks are empty.
/// </summary>
public class Pun2_GameController : MonoBehaviour
{
    public string roomName = "test123";
    public int maxPlayersPerRoom = 4;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

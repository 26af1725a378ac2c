using UnityEngine;

/// <summary>
/// Empty component; it carries no data or behaviour.
/// </summary>
public class GridPeice : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

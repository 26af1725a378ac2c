/*
 * Turns one set of billboards to face the player once at start, and on request puts the shared
 * InfoControl.OpenX_Ad texture onto another set's mesh materials.
 */
using UnityEngine;

public class OpenX_BillBoards : MonoBehaviour
{
    [Header("OpenX BillBoards")]
    public GameObject[] BillBoards;

    [Header("Looking BillBoards")]
    public GameObject[] Look_BillBoards;
    public Transform Player;

    private void Start()
    {
        Look_OpenX();
    }

    public void Look_OpenX() {
        for (int i = 0; i < Look_BillBoards.Length; i++)
        {
            Look_BillBoards[i].transform.LookAt(Player);
        }
    }

    public void Activate_OpenX()
    { 
        for (int i = 0; i < BillBoards.Length; i++)
        {
            // Reading .material gives this renderer its own material instance, so objects that
            // share the original material keep their texture.
            BillBoards[i].GetComponent<MeshRenderer>().material.mainTexture = Communication.InfoControl.OpenX_Ad;
        }
    }
}

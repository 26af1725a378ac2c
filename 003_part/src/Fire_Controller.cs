/*
 * Places a disabled copy of Fire half a unit above each Fire_Path point. Activate_Fire then
 * switches the copies on one at a time, ExpireTime seconds apart, in path order, and deactivate
 * hides all of them and stops the chain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fire_Controller : MonoBehaviour
{
    public static Fire_Controller ins;
    public int Fire_Btn_Count;
    public GameObject Fire;
    public GameObject[] Fire_Path;
    public int CurruntChild;
    public int LastChild;
    float Timer;
    public float ExpireTime;
    bool StopFire;
    void Awake()
    {
        // Only the first instance becomes ins; later ones leave it unchanged.
        if (ins == null)
        {
            ins = this;
        }
    }

    private void Start()
    {
        LastChild = Fire_Path.Length;
        CurruntChild = 0;
        for (int i = 0; i < LastChild; i++)
        {
            GameObject _fire = Instantiate(Fire);
            _fire.SetActive(false);
            // Fire_Call's GetChild relies on these copies being this object's children in creation
            // order.
            _fire.transform.parent = gameObject.transform;
            _fire.transform.position = new Vector3(Fire_Path[i].transform.position.x, Fire_Path[i].transform.position.y + 0.5f, Fire_Path[i].transform.position.z);
        }
    }
    public void deactivate()
    {
        StopFire = true;
        CurruntChild = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    public void Activate_Fire()
    {
        StopFire = false;
        StartCoroutine(Fire_Call());
    }
    IEnumerator Fire_Call()
    {
        yield return new WaitForSeconds(ExpireTime);
        if (!StopFire)
        {
            // Each call turns on one copy and schedules the next, and the chain ends once all
            // LastChild copies are on.
            if (CurruntChild < LastChild)
            {
                transform.GetChild(CurruntChild).gameObject.SetActive(true);
                CurruntChild++;
                StartCoroutine(Fire_Call());
            }
        }
    }
}

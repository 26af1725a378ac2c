/*
 * Holds an inspector reference to a purchase panel and has no behavior of its own.
 */
using UnityEngine;

public class L15_Buy_StratParts : MonoBehaviour
{
    public GameObject Buy_Panel;
}

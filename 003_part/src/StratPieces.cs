/*
 * Serializable entry with a title, sprite icon and description, edited in a 3-to-10-line text box.
 */
using UnityEngine;

[System.Serializable]
public class StratPieces {

    public string title;
    public Sprite icon;
    [TextArea(3,10)]
    public string description;
}

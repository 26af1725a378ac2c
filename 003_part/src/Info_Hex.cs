/*
 * Fills an info panel: tints its base Image with the given color and writes the fuel, name, gear
 * and position strings into four Text fields, wrapping each value in <b> rich-text tags.
 */
using UnityEngine;
using UnityEngine.UI;


public class Info_Hex : MonoBehaviour
{

    public Image BaseHex_MeshR;
    public Text Fuel_TextMesh;
    public Text PlayerName_TextMesh;
    public Text Gear_TextMesh;
    public Text Position_TextMesh;

    public void UpdateInfoHex(Color oppColor,string oppFuel,string oppName, string oppGear,string oppPosition)
    {
        BaseHex_MeshR.color = oppColor;
        Fuel_TextMesh.text = "Fuel: <b>"+oppFuel+"</b>";
        PlayerName_TextMesh.text = "<b>"+oppName+"</b>";
        Gear_TextMesh.text = "Gear: <b>"+oppGear+"</b>";
        Position_TextMesh.text = "Pos: <b>"+oppPosition+"</b>";

    }

}

/*
 * Fills a popup's two text labels and its editable link field, and on request copies whatever the
 * link field holds to the system clipboard.
 */
using UnityEngine;
using TMPro;

public class GD_Popups : MonoBehaviour
{

    [SerializeField] TMP_Text TopText;
    [SerializeField] TMP_Text BottomText;
    [SerializeField] TMP_InputField URL;

    void OnEnable()
    {
        
    }

    public void ShowPopup(string top,string url,string bottom)
    {
        TopText.text = top;
        URL.text = url;
        BottomText.text = bottom;
    }

    public void CopyText()
    {
        GUIUtility.systemCopyBuffer = URL.text;
    }
}

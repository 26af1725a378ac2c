using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// A tab button that passes pointer click, enter and exit to its ShopController. When told to
/// select or deselect, it moves itself in the sibling order and recolours its label. Start caches
/// the label and the original sibling index and registers with the group, so Select and Deselect
/// rely on Start having run.
/// </summary>
public class ShopTabItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public ShopController tabGroup;
    public int buttonID;
    public Image bg;
    TMP_Text text;
    public UnityEvent OnSelect;
    public UnityEvent OnDeselect;

    int pId;

    public void OnPointerClick(PointerEventData eventData)
    {
        tabGroup.OnTabSelected(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        tabGroup.OnTabEnter(this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tabGroup.OnTabExit(this);
    }

    private void Start()
    {
        bg = GetComponent<Image>();
        text = transform.GetChild(0).GetComponent<TMP_Text>();
        pId = transform.GetSiblingIndex();
        tabGroup.Subscribe(this);
    }

    public void Select()
    {
        // Moving to the last sibling draws the selected tab over the other tabs. Deselect puts it
        // back at the index recorded in Start.
        transform.SetSiblingIndex(transform.parent.childCount - 1);
      
        text.color = Color.white;
        if (OnSelect != null) OnSelect.Invoke();


    }
    public void Deselect()
    {
        transform.SetSiblingIndex(pId);
        text.color = Color.black;
        if (OnDeselect != null) OnDeselect.Invoke();

    }
}

/*
 * Shows a pop-up message through an Animator and hides it about five seconds after it was last
 * shown. A message that arrives while the pop-up is visible is appended on a new line and sets the
 * flash state. Instance is assigned in Start, so it is null until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class Information_PopUp : MonoBehaviour
{
    public static Information_PopUp Instance;
    Animator anim;
    Text Message_txt;

    public bool AnimState;
    float timer;

    void Start()
    {
        Instance = this;
        anim = GetComponent<Animator>();
        Message_txt = transform.GetChild(0).transform.GetChild(0).GetComponent<Text>();

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B))
            ShowMessage("<color=#ffa500>Player One</color> overtake <color=#ffa500>Player Two</color> & got reward of 100000", true);


        // timer counts up to just over 5, and then deactive_btn stops it by setting it to 6.
        // ShowMessage with show true resets it to 0; since it also starts at 0, the first hide
        // runs about five seconds after start.
        if (timer < 6)
        {
            timer += Time.deltaTime;

            if (timer > 5)
            {
                deactive_btn();
            }
        }
    }

    public void ShowMessage(string message, bool show)
    {
        timer = 6;

        if (AnimState)
        {
            anim.SetBool("flash", true);
            Message_txt.text += "\n" + message;
        }
        else
            Message_txt.text = message;

        anim.SetBool("in", show);
        AnimState = show;

        if (show)
            timer = 0;
    }

    public void deactive_btn()
    {
        timer = 6;
        anim.SetBool("flash", false);
        ShowMessage("", false);
    }
    public void deactive_Blink_Anim()
    {
        anim.SetBool("flash", false);
    }
}

/*
 * Drives the local copy of a remote racer: RPC handlers set targetPos and targetAngle, and Update
 * eases the car toward them each frame on the ground plane. index holds the remote actor number,
 * which Name and PhotonPlayerRef look up in PhotonNetwork.PlayerList. When infoObjRef is set,
 * InitSettings creates a clickable info panel on the canvas. The panel follows the car on screen
 * and shows the player's race properties, replaced for two seconds by an image after
 * ShowStratPart. The car and panel are hidden while the car is within 0.3 units of the local car.
 */
using UnityEngine;
using Photon.Realtime;
using UnityEngine.UI;
using Photon.Pun;

public class TR_MultiplayerOpponent : MonoBehaviour
{
    /// <summary>
    /// Actor number of the represented player. Name returns an empty string and PhotonPlayerRef
    /// returns null when no listed player matches it.
    /// </summary>
    public int index;

    public bool isTimeTrial;

    public Vector3 targetPos;
    public float targetAngle;
    /// <summary>
    /// Progress count written by PositionUpdate as lap*maxTiles + tile.
    /// </summary>
    public int NodeNum;
    

    public TextMesh OpName;

    public GameObject infoObjRef;
    private GameObject infoObject;

    private GameObject infoPopup;
    private GameObject spObject;

    public Sprite stratPartImg;

    private float speed = 3f;

    /// <summary>
    /// Seconds since the last ShowStratPart. The starting value of 3 means no image shows until
    /// ShowStratPart resets it to 0.
    /// </summary>
    public float stratPartTime = 3f;

    public bool isInnerView;

    public bool isVisible = true;
    

    void Awake()
    {
        // Child 0 must carry the TextMesh. The targets start at the spawn pose so the car stays
        // put until the first update.
        OpName = transform.GetChild(0).GetComponent<TextMesh>();
        targetPos = transform.position;
        targetAngle = transform.eulerAngles.y;
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    public void InitSettings()
    {
        // Uses the first Canvas found. The panel's child 0 must be the popup with a "Text" child,
        // and child 1 the strategy-part holder.
        GameObject MCanvas = FindObjectOfType<Canvas>().gameObject;
        if (infoObjRef != null)
        {
            infoObject = Instantiate(infoObjRef, transform.position, Quaternion.identity, MCanvas.transform);
            infoObject.SetActive(true);
            infoPopup = infoObject.transform.GetChild(0).gameObject;
            infoPopup.transform.Find("Text").GetComponent<Text>().text = Name;
            infoObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                infoPopup.SetActive(!infoPopup.activeSelf);
            });
            spObject = infoObject.transform.GetChild(1).gameObject;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Closes the fraction Time.deltaTime*speed of the remaining gap each frame while keeping
        // the current height; at 60 fps that is 3/60 = 5%. Rotation closes at twice that rate.
        transform.position = Vector3.Lerp(transform.position, new Vector3(targetPos.x, transform.position.y, targetPos.z), Time.deltaTime * speed);
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, targetAngle, 0), Time.deltaTime * speed * 2);

        UpdateInfoPosition();
        if (isInnerView)
        {
            HideOuter();
        }
        else
        {
            ShowOuter();
        }
        // Within 0.3 units of the local car everything is hidden; otherwise it is shown again, and
        // in inner view HideOuter re-hides the children that Show just enabled.
        if (Vector3.Distance(transform.position, TR_CarController.ins.transform.position) < 0.3f)
        {
            Hide();
        }
        else
        {
            Show();
            if (isInnerView)
            {
                HideOuter();
            }
        }
    }

    public void UpdatePositionImmediate(Vector3 newPos)
    {
        // Keeps this car's own height and takes only x and z from the reported position.
        targetPos = new Vector3(newPos.x, transform.position.y, newPos.z);
        transform.position = targetPos;
    }

    public void UpdateRotationImmediate(float newAngle)
    {
        targetAngle = newAngle;
        transform.rotation = Quaternion.Euler(0, newAngle, 0);
    }

    public void StayAtPosition()
    {
        targetPos = transform.position;
    }

    public bool IsOnDestination(float dist = 0.2f)
    {
        return Vector3.Distance(transform.position, targetPos) < dist;
    }

    public bool IsOnDestination(Vector3 dest)
    {
        return Vector3.Distance(transform.position, dest) < 0.1f;
    }

    public void MoveWithAction(string action)
    {
    }

    public void UpdateInfoPosition()
    {
        if (infoObject == null)
            return;
        // Places the panel at the car's screen point as seen by the main camera.
        infoObject.transform.position = Camera.main.WorldToScreenPoint(transform.position);
        UpdateInfoBox();
    }

    public void ShowStratPart(Sprite spImg)
    {
        stratPartImg = spImg;
        stratPartTime = 0f;
    }

    public void UpdateInfoBox()
    {
        if (infoObject == null)
            return;
        Player p = PhotonPlayerRef;
        if (p == null)
            return;
        string infoText = p.NickName + "\n";
        infoText += "Position: " + TR_MultiplayerGameplay.GetPlayerParamInt(p, "pos", 0) + "\n";
        // The stored lap is shifted up by one and raised to at least 1: a stored 0 shows 1, and a
        // missing property shows 1+1 = 2.
        int currentLap = TR_MultiplayerGameplay.GetPlayerParamInt(p, "lap", 1) + 1;
        if (currentLap < 1)
            currentLap = 1;
        infoText += "Lap: " + currentLap + "\n";
        infoText += "Gear: " + TR_MultiplayerGameplay.GetPlayerParamInt(p, "gear", 1) + "\n";
        infoText += "Fuel: " + TR_MultiplayerGameplay.GetPlayerParamInt(p, "fuel", 0);

        infoPopup.transform.Find("Text").GetComponent<Text>().text = infoText;

        // Strategy-part phase: at exactly 0 the image is set and the text popup hidden, then for 2
        // seconds the image shows and the method returns early. Between 2 and 3 seconds the popup
        // is shown once and the timer is pinned at 3. After that, each call only hides the image
        // holder.
        if (stratPartTime < 2)
        {
            if (stratPartTime == 0)
            {
                spObject.transform.GetChild(0).GetComponent<Image>().sprite = stratPartImg;
                infoPopup.SetActive(false);
            }
            stratPartTime += Time.deltaTime;
            spObject.SetActive(true);
            return;
        }
        else if (stratPartTime < 3)
        {
            infoPopup.SetActive(true);
            stratPartTime = 3;
        }
        spObject.SetActive(false);
    }

    public void Hide()
    {
        isVisible = false;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
        if (infoObject != null)
        {
            infoObject.SetActive(false);
        }
    }

    public void HideOuter()
    {
        // Child 0's active state serves as the flag for all children, so HideOuter and ShowOuter
        // skip the loop when already in the wanted state.
        if (!transform.GetChild(0).gameObject.activeSelf)
        {
            return;
        }
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void ShowOuter()
    {
        if (transform.GetChild(0).gameObject.activeSelf)
        {
            return;
        }
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    public void Show()
    {
        isVisible = true;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
        if (infoObject != null)
        {
            infoObject.SetActive(true);
        }
    }

    /// <summary>
    /// The panel is parented to the canvas, not to this car, so it has to be destroyed explicitly.
    /// </summary>
    public void OnDestroy()
    {
        if (infoObject != null)
        {
            Destroy(infoObject);
        }
    }

    public void OnMouseDown()
    {
        if (infoObject == null)
            return;
        // Clicking the car's collider toggles the whole panel.
        infoObject.SetActive(!infoObject.activeSelf);
    }

    public string Name 
    { get
        {
            string n = "";
            foreach (Player p in PhotonNetwork.PlayerList)
            {
                if (p.ActorNumber == index)
                {
                    n = p.NickName;
                    break;
                }
            }
            return n;
        }
    }

    public Player PhotonPlayerRef 
    {
        get
        {
            Player pr = null;
            foreach (Player p in PhotonNetwork.PlayerList)
            {
                if (p.ActorNumber == index)
                {
                    pr = p;
                    break;
                }
            }
            return pr;
        }
    }

}

/*
 * Runs a grand prix screen. It reveals one round panel per reached heat, fetches the player's
 * current heat and earlier heat results from a web service, and shows license popups and purchase
 * flows. Heats are started or restarted through the track-building controller. State is shared
 * through static InfoControl fields such as DS_LVL, DS_SUB_LVL, Has_Race_Licence and ChaseCredits,
 * which these methods both read and overwrite. Every web call takes success and failure callbacks,
 * and those callbacks hide the loading screen and refresh the notice and balance UI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Photon.Pun;
using static Communication;
using System.Collections;
using SimpleJSON;
using UnityEngine.Advertisements;


public class L8_GPController : MonoBehaviour
{


	// Panels and loading Screen
	public GameObject loadingScreen;
	public GameObject licensePopup;
	
	public GameObject GP_LicensePopup;
	public Text GP_LicensePopup_Title;
	public Text GP_LicensePopup_Disc;
	public Button GP_LicensePopup_ShopBtn;
	
	public GameObject GP_LicenseMessage;
	public Text GP_LicenseMessage_Title;
	public Text GP_LicenseMessage_Disc;

	public GameObject licenseNotice;
	public GameObject crLogo;
	

	[Header("Texts")]
	public Text txtTotalWinnings;
	public Text txtMyBalance;
	public Text txtGPMessage;
	/// <summary>
	/// Balance from the last license check response. It stays 0 until LicenseCheckResponse runs,
	/// and GetLicense compares it with the license price.
	/// </summary>
	float myBalance;
	
	[Header("Buttons")]
	public GameObject btnNextHeat;
	public GameObject btnRestartHeat;

	[Header("Buttons")]
	public GameObject MovesHistory;
	public Button Heat_1_Btn;
	public Button Heat_2_Btn;
	public Button Heat_3_Btn;
	public Button Heat_4_Btn;
	public Button Heat_5_Btn;
	public GameObject HistoryMessage;

	/// <summary>
	/// Index i is the panel for heat i+1, which is why LoadHeatSuccess reads index sub_level-1.
	/// Each panel is expected to have "position" and "prize" children holding Text.
	/// </summary>
	public List<GameObject> gpRounds = new List<GameObject>{};
	void Start()
	{
		// Activates the first DS_SUB_LVL panels. For example, a sub level of 3 activates indices
		// 0, 1 and 2, and the loop simply ends if the list is shorter.
		int cnt=0;
		foreach(GameObject rd in gpRounds)
			{
				if(cnt >= InfoControl.DS_SUB_LVL)break;
				rd.SetActive(true);
				cnt++;
			}
		if(InfoControl.DS_LVL > 6)
			LoadHeatLevel();
		txtMyBalance.text = InfoControl.ChaseCredits.ToString("F0");
		HistoryMessage.SetActive(false);
		// Invoke looks the method up by its name string, so renaming GDAd stops the ad from
		// showing without any compile error.
		Invoke("GDAd",1f);
	}
	void GDAd(){
		Advertisement.Show("video");
	}
	/// <summary>
	/// Called after every license or purchase response so the notice is swapped for the logo
	/// whatever the outcome.
	/// </summary>
	void UpdateNoticeUI()
	{
		licenseNotice.SetActive (false);
		crLogo.SetActive (true);
	}
	/// <summary>
	/// Also hides the loading screen, so callers that show a message don't need to hide it
	/// themselves.
	/// </summary>
	public void Shop_Message_UI(bool activate , string title, string message)
	{
		GP_LicenseMessage.SetActive (activate);
		GP_LicenseMessage_Title.text = title;
		GP_LicenseMessage_Disc.text = message;
		loadingScreen.SetActive(false);
		UpdateNoticeUI ();
	}
		// CALL LICENSE //
	
	IEnumerator CheckLicense()
	{
		loadingScreen.SetActive(true);
		Debug.Log("Loading license...");
		// The license request is only sent when DS_LVL is at least 6.
		yield return new WaitForSeconds(0.1f);
		try {
			if(InfoControl.DS_LVL>=6)
			InfoControl.webAPIServives.CheckLicense(LicenseCheckResponse,LoadInfoFail);
		} catch (System.Exception) {
			Debug.Log("Retrying to load license");
			// StartCoroutine runs the new coroutine up to its first yield, which shows the loading
			// screen, so the next line hides it again during the retry wait.
			StartCoroutine(CheckLicense());
			loadingScreen.SetActive(false);
        }
	}
	private void LicenseCheckResponse(string response)
	{
		Debug.Log(response);

		var N = JSON.Parse(response);
		try{
			// A non-empty error loads scene 0, but parsing of the rest of the response still
			// continues below.
			if(N["errorMessage"].Value != "")
			{
				Load_Level(0);
			}
		}catch(System.Exception){}

		// The license flag arrives as the string "True", not as a JSON boolean.
		if(N["RaceLicence"].Value=="True")
		{
			InfoControl.Has_Race_Licence= true;
			if(InfoControl.DS_LVL >= 7)
				InfoControl.webAPIServives.Check_GP_License(GP_LicenseCheckResponse,GP_LoadInfoFail);
		}else{
			InfoControl.Race_Licence_Price = float.Parse(N["LicensePrice"].Value);
		}
		myBalance = float.Parse(N["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
		InfoControl.ChaseCredits = myBalance;
		txtMyBalance.text = myBalance.ToString("F0");
		loadingScreen.SetActive(false);
		UpdateNoticeUI ();
		// Without a license, or below DS_LVL 7, progress is reset to the first heat.
		if(InfoControl.Has_Race_Licence && InfoControl.DS_LVL>6)
		{
			LoadHeatLevel();
		}else{
			InfoControl.DS_SUB_LVL = 1;
		}
	}
	private void LoadInfoFail(string msg)
	{
		loadingScreen.SetActive(false);
		// A failed license request counts as having no license.
		InfoControl.Has_Race_Licence= false;
		UpdateNoticeUI ();
	}
	private void GP_LicenseCheckResponse(string response)
	{
		Debug.Log("GP License Check Response : "+response);

		UpdateNoticeUI ();
	}
	private void GP_LoadInfoFail(string msg)
	{
		UpdateNoticeUI ();
	}
	public void Moves_History_Btn(bool show)
	{
		// DS_SUB_LVL-1 is the number of completed heats. For example, sub level 3 gives case 2 and
		// enables heats 1 and 2. Sub levels 6 and 7 enable all five, and any other value disables
		// every button.
		switch(InfoControl.DS_SUB_LVL-1)
		{
			case 1:
				Heat_1_Btn.interactable = true;
				Heat_2_Btn.interactable = false;
				Heat_3_Btn.interactable = false;
				Heat_4_Btn.interactable = false;
				Heat_5_Btn.interactable = false;
				break;
			case 2:
				Heat_1_Btn.interactable = true;
				Heat_2_Btn.interactable = true;
				Heat_3_Btn.interactable = false;
				Heat_4_Btn.interactable = false;
				Heat_5_Btn.interactable = false;
				break;
			case 3:
				Heat_1_Btn.interactable = true;
				Heat_2_Btn.interactable = true;
				Heat_3_Btn.interactable = true;
				Heat_4_Btn.interactable = false;
				Heat_5_Btn.interactable = false;
				break;
			case 4:
				Heat_1_Btn.interactable = true;
				Heat_2_Btn.interactable = true;
				Heat_3_Btn.interactable = true;
				Heat_4_Btn.interactable = true;
				Heat_5_Btn.interactable = false;
				break;
			case 5:
			case 6:
				Heat_1_Btn.interactable = true;
				Heat_2_Btn.interactable = true;
				Heat_3_Btn.interactable = true;
				Heat_4_Btn.interactable = true;
				Heat_5_Btn.interactable = true;
				break;
			default:
			Heat_1_Btn.interactable = false;
				Heat_2_Btn.interactable = false;
				Heat_3_Btn.interactable = false;
				Heat_4_Btn.interactable = false;
				Heat_5_Btn.interactable = false;
				break;
		}
		MovesHistory.SetActive(show);
	}
	public void Heat_Btn_Call(int ds_sub_lvl)
	{
		loadingScreen.SetActive(true);
		// ShowDSLVL records which heat's history the next scene should display.
		InfoControl.ShowDSLVL = ds_sub_lvl;
		InfoControl.webAPIServives.LoadGameHistory(8,ds_sub_lvl ,LoadHistorySuccess,null);
	}
	private void LoadHistorySuccess (string response)
	{
		Debug.Log(response);
        JSONNode jsonNode = JSON.Parse(response);
		if (jsonNode["status"] == "success")
		{
				// On success the history scene, scene 11, is loaded.
				Load_Level(11);
		} 
		else if (jsonNode["status"] == "error") 
		{
			Debug.Log("Error: "+jsonNode["message"].Value);
			HistoryMessage.SetActive(true);
			loadingScreen.SetActive(false);
		}	
	}
	public void Load_Level(int level)
	{
		LoadingScreenManager.LoadScene(level);
	}
		//// HEAT LEVEL

	private void LoadHeatLevel()
	{
		loadingScreen.SetActive(true);
		// LoadHeatSuccess or LoadHeatFail hides the loading screen again.
		InfoControl.webAPIServives.GetSubLevel(LoadHeatSuccess,LoadHeatFail);
	}
	private void LoadHeatSuccess(string response)
	{
		Debug.Log(response);
		loadingScreen.SetActive(false);
		// An empty response is treated as being on the first heat.
		if(response == ""){
			
			InfoControl.DS_SUB_LVL = 1;
			return;
		}
		var N = JSON.Parse(response);
		int ds_sub_lvl = int.Parse(N["mySublevel"].Value);
		// Clamps the sub level so values of 0 or below become heat 1.
		if(ds_sub_lvl <1)
			ds_sub_lvl = 1;
		Debug.Log("sub level: "+ds_sub_lvl);
		InfoControl.DS_SUB_LVL = ds_sub_lvl;
		//// PREVIOUS RESULTS
		if(ds_sub_lvl>1)
		{
			var A = N["pervious"];
			// Holds the last failing heat in iteration order, and 0 means no heat was failed.
			int failedAt=0;
			float Ptotal=0;
			foreach(JSONNode B in A.Values)
			{
				int ds=0,position =0;
				int prize =0;
				if(B["sub_level"]!=null)
					ds = int.Parse(B["sub_level"].Value);
				if(B["position_in_race"]!=null)
					position = int.Parse(B["position_in_race"].Value);
				if(B["on_complete_level_reward"]!=null)
				{
					// Rewards are parsed as whole numbers and added into a float total.
					prize = int.Parse(B["on_complete_level_reward"].Value);
					Ptotal += prize;
				}
				Debug.Log("position is race: "+position);
				// A heat is failed when the finishing place is worse than its allowed place. For
				// example, finishing 4th in heat 2, where PassingMinPos gives 3, sets failedAt to
				// 2.
				if(position>PassingMinPos(ds))
				{
					failedAt = ds;
				}
                try
                {
					Debug.Log("SubLevel: " + ds);
					int cnt = ds-1;
					// A missing panel index or child object throws here. The catch logs it, and
					// the loop moves on to the next result.
					gpRounds[cnt].SetActive(true);
					gpRounds[cnt].transform.Find("position").GetComponent<Text>().text = position.ToString();
					gpRounds[cnt].transform.Find("prize").GetComponent<Text>().text = prize.ToString();
				}
				catch(System.Exception E)
                {
					Debug.Log(E.StackTrace);
				}
				
			}
			txtTotalWinnings.text = Ptotal.ToString();
			if(failedAt>0)
			{
				Debug.Log("Failed at: "+failedAt);
				btnNextHeat.SetActive(false);
				btnRestartHeat.SetActive(true);
				// Index c is heat c+1, so the heats after the failed one are shown with zeroes.
				// For example, failedAt 2 zeroes indices 2 through 4, which are heats 3 to 5.
				for(int c=failedAt; c<5; c++)
				{
					try
					{
						gpRounds[c].SetActive(true);
						gpRounds[c].transform.Find("position").GetComponent<Text>().text = "0";
						gpRounds[c].transform.Find("prize").GetComponent<Text>().text = "0";
					}
					catch(System.Exception E)
					{
						Debug.Log(E.StackTrace);
					}
				}
			}
		}
			
		// A sub level above 5 means all five heats are done, so only a restart is offered.
		if(ds_sub_lvl > 5)
		{
				txtGPMessage.gameObject.SetActive(true);
				txtGPMessage.text = "GrandPrix Completed!";
				btnNextHeat.SetActive(false);
				btnRestartHeat.SetActive(true);
		}
		try
		{
			// Also shows the panel for the current heat. For sub level 6 the index is 5, and if
			// that panel doesn't exist the exception is caught and logged.
			int cnt = ds_sub_lvl-1;
			gpRounds[cnt].SetActive(true);
		}catch(System.Exception E)
		{
			Debug.Log(E.StackTrace);
		}
	}
	private void LoadHeatFail(string resp)
	{
		// A failed fetch resets progress to the first heat.
		InfoControl.DS_SUB_LVL=1;
		loadingScreen.SetActive(false);
	}
	//	Heat Level End
	public void Cancel_GP_Purchase()
	{
		LoadingScreenManager.LoadScene (0);
	}
	
	public void Buy_GrandPrix_Btn()
	{
	}
	public void Buy_ChaseCredits_Btn()
	{
		loadingScreen.SetActive (true);
		if (InfoControl.IsSignedIn) 
		{
			// The loading screen stays visible here and is not hidden by this method.
			InfoControl.purchaserSrc.BuyConsumable_IAP ("rl",0);
		} else 
		{
			Shop_Message_UI (true, "Buy GrandPrix Certificate", "Please SignIn to your account first. . .");
		}
	}
	public void Purchase_GP_License()
	{
		loadingScreen.SetActive (true);
		InfoControl.webAPIServives.Purchase_GP_License(true,Purchase_GP_Success,Purchase_GP_Fail);
	}
	void Purchase_GP_Success(string response)
	{
		Debug.Log(response);
		var N = JSON.Parse(response);
		// Only the status string "True" counts as success. This updates the shown balance text,
		// closes the popup and saves InfoControl.
		if(N["status"].Value == "True")
		{
			float livery = float.Parse(N["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
			txtMyBalance.text = livery.ToString("F0");
			Shop_Message_UI (true, "GrandPrix Purchase Success", "Congratulations you have purchased GP License Successfully");
			crLogo.SetActive(true);
			GP_LicensePopup.SetActive(false);
			InfoControl.Save();
		}
	}
	void Purchase_GP_Fail(string response)
	{
		loadingScreen.SetActive(false);
	}
	public void StartNextHeat()
	{
		if(InfoControl.DS_LVL == 7)
			InfoControl.maxLaps = 6;
		if (InfoControl.DS_SUB_LVL > 1) 
		{
			// Later heats reuse the stored track, and only when trackCheck is set. The first heat
			// starts track building from scratch.
			if (TrackBuildingController.self.trackCheck) 
			{
				TrackBuildingController.self.LoadMyTrack ();
			}
		} 
		else
		{
			TrackBuildingController.self.ReadyTrackBuilding();
		}
	}
	public void RestartHeat()
	{
		// Resets the time scale to 1 so a paused or slowed game runs normally before rebuilding.
		// The heat counter then returns to 1.
		Time.timeScale = 1;
		TrackBuildingController.self.ReadyTrackBuilding();
		InfoControl.DS_SUB_LVL = 1;
	}
	public void GetLicense()
	{
		if(!InfoControl.Has_Race_Licence){
			Debug.Log("RL");
			try{
				string c = "#000000";
				// Green when the balance covers the price and red when it doesn't. Black remains
				// only if neither comparison holds, as with a NaN value.
				if(myBalance >= InfoControl.Race_Licence_Price)
				{
					c="#009922";
				}else if(myBalance < InfoControl.Race_Licence_Price)
				{
					c="#ff0000";
				}
				
				GP_LicensePopup_Title.text = "Get your Race License";
				GP_LicensePopup_Disc.text = "To get your Race License, You must Accoumulate winnings of "+
				InfoControl.Race_Licence_Price.ToString() +"\nAvailable Balance: <color="+c+">"+
				myBalance.ToString("#,#")+"</color>";
				
				// Old listeners are removed first so opening the popup repeatedly doesn't stack
				// several purchase handlers.
				GP_LicensePopup_ShopBtn.onClick.RemoveAllListeners();
				GP_LicensePopup_ShopBtn.onClick.AddListener(()=> {PurchaseLicense();});
				
			}catch(System.Exception){}
		}
		UpdateNoticeUI ();
		// The popup opens even when a license is already held, just with its texts left as they
		// were.
		GP_LicensePopup.SetActive(true);
	}
	public void CancelLicenseBuy()
	{
		GP_LicenseMessage.SetActive(false);
	}
	public void PurchaseLicense()
	{
		if(GP_LicensePopup.activeSelf)
			GP_LicensePopup.SetActive(false);
		loadingScreen.SetActive(true);
		InfoControl.webAPIServives.PurchaseLicense(true,PurchaseSuccess,PurchaseFail);
	}
	void PurchaseSuccess(string response)
	{
		Debug.Log(response);
		var N = JSON.Parse(response);
		if(N["status"].Value == "True")
		{
			float livery = float.Parse(N["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
			txtMyBalance.text = livery.ToString("F0");
			// Only on a "True" status is the license flag set. Otherwise the server's "error" text
			// is shown, and the loading screen is hidden in both cases.
			InfoControl.Has_Race_Licence = true;
			Shop_Message_UI (true, "Race License Purchase Success", "Congratulations you have purchased Race License Successfully");
		}else{
			string E = N["error"].Value;
			Shop_Message_UI (true, "Race License Purchase Fail", E);
		}
		UpdateNoticeUI();
		loadingScreen.SetActive(false);
	}
	void PurchaseFail(string response){
		Shop_Message_UI (true, "Race License Purchase Fail", response);
		loadingScreen.SetActive(false);
	}
	
	/// <summary>
	/// Returns the worst finishing place that still passes a heat: 4th for heat 1, 3rd for heat 2,
	/// 2nd for heat 3, and 1st for heats 4, 5 or any other value. LoadHeatSuccess treats any place
	/// greater than this as a failure.
	/// </summary>
	private int PassingMinPos(int subLevel)
	{
		int p = 1;
			switch(subLevel)
			{
				case 1:
					p = 4;
					break;
				case 2:
					p = 3;
					break;
				case 3:
					p = 2;
					break;
				case 4:
					p = 1;
					break;
				case 5:
					p = 1;
					break;
				default: p =1;break;
			}
		return p;
	}
}

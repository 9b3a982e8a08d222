/*
 * Drives the main menu. On wake it wipes stored preferences when the stored version differs from
 * gameVersion, then applies a scaled screen resolution. On start it adds the last level's result
 * to the stored frag and fund totals and to a per-location result string, then loads the weapon
 * configuration and draws the weapon buttons. A press on a weapon either arms a two-tap purchase
 * that must be confirmed before a countdown ends, or equips the weapon, turning off other enabled
 * weapons in the same slot and saving through Constants. Most state lives in PlayerPrefs, and a
 * coroutine counts taps to flip god mode, which skips price checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	public Transform purchaseStatusWindow;
	public Text statusString;
	public Transform multiplayerIndy;
	public Transform singleIndy;
	public Transform joinBtn;
	public Transform joinList;
	public Transform leaveADS;

	public Transform SettingsWindow;
	public Transform restartButton;

	public Toggle[] resolSettings;
	public Toggle rtShadows;
	public Toggle showFPS;

	public ToggleGroup resolGroup;

	[Serializable]
	public struct WeaponStruct
	{
		public Image	Img;
		public Sprite	texEn;
		public Sprite	texDis;
		public Image	Selector;
		public Transform buyTint;
		public Transform weaponModel;
	}
	public WeaponStruct[] weapons;

	public Transform weaponsContainer;

	public Transform levelsContainer;

	public Image logo;

	public Text totalFrags;
	public Text totalFunds;
	public Text Version;

	/// <summary>
	/// Compared with the stored "Version" key in Awake; changing it makes the next launch delete
	/// every stored preference, including funds and weapon state.
	/// </summary>
	private const int	gameVersion = 1004;

	public struct WeaponConf 
	{
		public string capt;
		public bool avail;
		public bool en;
		public int slot;
		public int price;
	}

	
	/// <summary>
	/// When true, buyWeapon and buyConfirmed skip the price check and buyConfirmed takes no funds.
	/// </summary>
	public static bool godMode = false;
	public AudioClip godClip;

	/// <summary>
	/// Replaced in Start by Constants.LoadWeaponsClass; wConf is indexed with the same numbers as
	/// weapons, so it needs at least weapons.Length entries.
	/// </summary>
	Constants.WeaponsClass			wpClass = new Constants.WeaponsClass();
	private int playerSkin;

	///FPS
	private int			fpsCount;
	public Text			fps;

	//бандлы для оффлайна
	public AssetBundle Map1Bundle;
	public AssetBundle Map2Bundle;
	public AssetBundle Map3Bundle;
	public AssetBundle ZombiesBundle;

	Color col = Color.white;

	bool isMultiplayer = false;
	/// <summary>
	/// Taps counted by godModeEnabler; godModeWatch zeroes it at the start of each 3-second window.
	/// </summary>
	private int godCounter=0;

	/// <summary>
	/// Two-tap purchase state: set by buyWeapon, cleared by buyConfirmed or when buyArmedTimer
	/// ends; numArmed is -1 when nothing is armed.
	/// </summary>
	private bool buyArmed = false;
	private int numArmed = -1;
	/// <summary>
	/// Read in Awake and used by OpenSettings to pick a toggle; GraphicSetting writes only the
	/// stored value, so a new gain takes effect on the next Awake.
	/// </summary>
	private float resolGain = 0f;

	public Text autoResolutionStatus;

	private void Awake()
	{

		///TEMP    ZONE TO FIX DATA    TEMP

		int ver = PlayerPrefs.GetInt("Version",0);
		// On a version mismatch (0 on first launch), the current resolution is recorded as the
		// base that later gains multiply.
		if (ver!=gameVersion)
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetInt("Version",gameVersion);
			PlayerPrefs.SetInt("nativeWidth", Screen.currentResolution.width);
			PlayerPrefs.SetInt("nativeHeight", Screen.currentResolution.height);
			// The default gain is full resolution on iPhone and half elsewhere.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				PlayerPrefs.SetFloat("resolGain",1f);		
			else
				PlayerPrefs.SetFloat("resolGain",0.5f);		

			Debug.Log("Settings flushed. Native res: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
			PlayerPrefs.Save();		
		}
		
		int curWidth = PlayerPrefs.GetInt("nativeWidth",Screen.currentResolution.width);
		int curHeight = PlayerPrefs.GetInt("nativeHeight",Screen.currentResolution.height);

		resolGain = PlayerPrefs.GetFloat("resolGain",1f);

		Application.targetFrameRate = 60;
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

		// Example: a recorded 1920x1080 with gain 0.5 gives a 960x540 full-screen mode at 60 Hz;
		// the casts drop any fraction.
		Screen.SetResolution((int)((float)curWidth * resolGain),(int)((float)curHeight * resolGain),true,60);
		Debug.Log("ResolGain (Menu): " + PlayerPrefs.GetFloat("resolGain",1f));

		// Added before OpenSettings sets isOn, so that assignment can call these handlers when it
		// changes a toggle's value.
		rtShadows.onValueChanged.AddListener(SetRTShadows);
		showFPS.onValueChanged.AddListener(SetShowFPS);

		// Any positive stored value restores god mode and shows it in the Version label.
		if (PlayerPrefs.GetInt("godmode",0)>0)
		{
			MainMenu.godMode=true;
			Version.text="GOD mode ON";
		}
		else
		{
			MainMenu.godMode=false;
		}

	}

	private void OnDestroy() { }

	//############################################################################################################################
	//							S T A R T
	//############################################################################################################################

	void Start()	// Use this for initialization
	{
		GC.Collect();
		// The watcher loops for as long as this object runs coroutines.
		StartCoroutine(godModeWatch());

		// A positive result counts as both frags and funds; a negative one triggers the reward
		// video below.
		int locationR = PlayerPrefs.GetInt("currentLocationResult",0);
		string resStr = string.Empty;

		if (locationR>0)
		{
			PlayerPrefs.SetInt("totalFrags", PlayerPrefs.GetInt("totalFrags",0) + locationR);
			PlayerPrefs.SetInt("totalFunds", PlayerPrefs.GetInt("totalFunds",0) + locationR);

			// Results are kept per location as a semicolon-separated string, keyed by the stored
			// location name, or "null" when none is stored.
			var str = PlayerPrefs.GetString( "result_" + PlayerPrefs.GetString("locationName","null"),string.Empty);
			// The result replaces field locationNum; a missing record or field counts as "0".
			// Example: "5;0;12" with locationNum 1 and result 30 becomes "5;30;12"; none becomes "0;30".
			var temp = (str.Length > 0 ? str : "0").Split(';');
			int num = PlayerPrefs.GetInt("locationNum",0);
			if (temp.Length < num + 1) { int had = temp.Length; Array.Resize(ref temp, num + 1); for (int i = had; i <= num; i++) temp[i] = "0"; }
			temp[num] = locationR.ToString();
			for (int i=0;i<temp.Length;i++) resStr = resStr + temp[i] + ';';
			resStr = resStr.TrimEnd(';');
			PlayerPrefs.SetString( "result_" + PlayerPrefs.GetString("locationName","null"),resStr);
			Debug.Log("Level passed: " + resStr + " mapName: " + "result_" + PlayerPrefs.GetString("locationName","null"));
			PlayerPrefs.Save();
		}

		totalFrags.text = string.Empty + PlayerPrefs.GetInt("totalFrags",0);
		totalFunds.text = "Available funds:  " + PlayerPrefs.GetInt("totalFunds",0) + " z";

		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;

		// Must run before the loop below, which reads wConf for each weapon index.
		wpClass = Constants.LoadWeaponsClass(wpClass);

		// Each button starts deselected and greyed; RefreshWeaponState then shows the buy tint for
		// unowned weapons or the enabled sprite for equipped ones.
		for (int k=0;k<weapons.Length;k++)
		{
			weapons[k].Selector.enabled = false;
			weapons[k].Img.sprite = weapons[k].texDis;
			RefreshWeaponState(k);
		}

		// Shows the model of the last equipped weapon, index 5 by default; RefreshVisual does
		// nothing if that weapon's slot is not positive.
		RefreshVisual(PlayerPrefs.GetInt("lastWeapon",5));

		///Reward Video Advertising

		if (PlayerPrefs.GetInt("currentLocationResult",0)<0)
			transform.GetComponent<UnityADS>().ShowVideo(this.gameObject);

		// Zeroed so the same result is not added again the next time the menu starts.
		PlayerPrefs.SetInt("currentLocationResult",0);
		PlayerPrefs.Save();

	}

	void Update()
	{
		setSkin();
	}
	
	//############################################################################################################################
	//							SKIN PICKER
	//############################################################################################################################

	public void skinPlus()
	{
		// Skins wrap within 0 to 9: plus from 9 gives 0, minus from 0 gives 9.
		playerSkin++;
		if (playerSkin>9) playerSkin=0;
		PlayerPrefs.SetInt("playerSkin", playerSkin);
	}

	public void skinMinus()
	{
		playerSkin--;
		if (playerSkin<0) playerSkin=9;
		PlayerPrefs.SetInt("playerSkin", playerSkin);
	}

	private void setSkin()
	{

	}

	//############################################################################################################################
	//							PUBLIC
	//############################################################################################################################

	//Weapon menu
	public void OpenWeaponsContainer()
	{
		// Dims the logo to 10% alpha while a container is open.
		col.a = 0.1f;
		logo.color = col;
		levelsContainer.gameObject.SetActive(false);
		weaponsContainer.gameObject.SetActive(true);
		OpenSettings(false);
	}

	/// <summary>
	/// Single player disconnects Photon and switches it to offline mode; multiplayer turns offline
	/// mode off. The indicators show the chosen mode and the join list starts hidden.
	/// </summary>
	public void OpenLevelsContainer(bool isMult)
	{

		isMultiplayer = isMult;
		if (!isMult) PhotonNetwork.Disconnect();

		PhotonNetwork.offlineMode = !isMult;
		singleIndy.gameObject.SetActive(!isMult);
		multiplayerIndy.gameObject.SetActive(isMult);
		joinBtn.gameObject.SetActive(!isMult);
		joinBtn.gameObject.SetActive(isMult);
		joinList.gameObject.SetActive(false);

		Debug.Log("Offline mode: " + PhotonNetwork.offlineMode);

		levelsContainer.gameObject.SetActive(false);
		weaponsContainer.gameObject.SetActive(false);

		col.a = 0.1f;
		logo.color = col;
		levelsContainer.gameObject.SetActive(true);
		weaponsContainer.gameObject.SetActive(false);

		// With false, OpenSettings only hides the window and leaves its toggles untouched.
		OpenSettings(false);

	}

	public void QuitGame()
	{
        Application.Quit();
	}

	public void OnHover(int num)
	{
		Hover(num,true);
	}

	public void OnHoverExit(int num)
	{
		Hover(num,false);
	}

	/// <summary>
	/// Changes only the in-memory flag and the sprite; nothing is stored until SaveSettings.
	/// </summary>
	private void SetWeaponState(int num, bool state)
	{
		wpClass.wConf[num].en = state;
		RefreshWeaponState(num);
	}

	/// <summary>
	/// Unowned weapons get the greyed sprite and a buy tint whose nested text shows the price, e.g.
	/// 250 gives "250 z"; owned weapons hide the tint and show the sprite matching en.
	/// </summary>
	private void RefreshWeaponState(int num)
	{

		if (!wpClass.wConf[num].avail)
		{
			weapons[num].Img.sprite = weapons[num].texDis;
			weapons[num].buyTint.GetChild(0).GetChild(0).GetComponent<Text>().text = wpClass.wConf[num].price + " z";
			weapons[num].buyTint.gameObject.SetActive(true);
			return;
		}

		weapons[num].buyTint.gameObject.SetActive(false);
		if (wpClass.wConf[num].en) weapons[num].Img.sprite = weapons[num].texEn;
		else weapons[num].Img.sprite = weapons[num].texDis;

	}

	/// <summary>
	/// Only weapons with a positive slot have a model: all such models are hidden, the chosen one
	/// is shown and its index stored as lastWeapon.
	/// </summary>
	private void RefreshVisual(int num)
	{
		if (wpClass.wConf[num].slot>0)
		{
			for (int i=0;i<weapons.Length;i++)
			{
				if (wpClass.wConf[i].slot>0) weapons[i].weaponModel.gameObject.SetActive(false);
			}

			weapons[num].weaponModel.gameObject.SetActive(true);
			PlayerPrefs.SetInt("lastWeapon",num);
		}
	}

	/// <summary>
	/// The PlayerPrefs flush also persists values set earlier without a save, such as lastWeapon.
	/// </summary>
	private void SaveSettings()
	{
		Constants.SaveWeaponsClass(wpClass);	
		PlayerPrefs.Save();
	}

	/// <summary>
	/// For an unowned weapon, the first press arms a purchase and returns; a second press on the
	/// same weapon while armed goes to buyConfirmed and then continues to equip it.
	/// </summary>
	public void OnWeaponPress(int num)
	{

		if (!wpClass.wConf[num].avail)
		{
			if (numArmed == num && buyArmed) buyConfirmed(num);
			else
			{
				buyWeapon(num);
				return;
			}
		}

		// Disables every enabled weapon sharing this slot, including this one, before enabling it,
		// so it ends as the only enabled weapon in the slot.
		for (int i=0;i<weapons.Length;i++)
		{
			if (wpClass.wConf[i].en == true && wpClass.wConf[i].slot == wpClass.wConf[num].slot)
				SetWeaponState(i,false);
		}
		SetWeaponState(num,true);
		RefreshVisual(num);
		SaveSettings();

	}

	//############################################################################################################################
	//							PRIVATE
	//############################################################################################################################

	private void Hover(int num,bool state = false)
	{
		weapons[num].Selector.enabled = state;
	}

	/// <summary>
	/// Arms only when funds cover the price or god mode is on, changing the tint caption and
	/// starting the countdown; returns false without arming when funds fall short.
	/// </summary>
	private bool buyWeapon(int num)
	{
		int money = PlayerPrefs.GetInt("totalFunds",0);

		if (!godMode) //ignore when god mode
		{
			if (money < wpClass.wConf[num].price) return false;
		}

		weapons[num].buyTint.GetChild(0).GetComponent<Text>().text = "Tap to confirm";
		buyArmed = true;
		numArmed = num;
		StartCoroutine(buyArmedTimer(num));
		return true;
	}	

	/// <summary>
	/// Each half second alternates the caption between dimmed and normal, counting down on each
	/// dimmed step: captions read 5, 4, 4, 3, 3, 2, 2, 1, 1 over about 4.5 seconds. Stops early
	/// once the weapon is owned, then disarms and restores the caption.
	/// </summary>
	private IEnumerator buyArmedTimer(int num)
	{
		int seconds = 5;
		bool trig = true;
		Text textCaption = weapons[num].buyTint.GetChild(0).GetComponent<Text>();

		Color c = textCaption.color;

		while (seconds>0 && wpClass.wConf[num].avail == false)
		{
			textCaption.text = "Tap to confirm, " + seconds;

			if (trig)
			{
				seconds--;
				textCaption.color = 0.75f * c;
			} 
			else 
			{
				textCaption.color = c;
			}
			trig = !trig;
			yield return new WaitForSeconds(0.5f);
		}

		numArmed = -1;
		buyArmed = false;
		textCaption.text = "BUY";
		textCaption.color = c;

	}

	/// <summary>
	/// Funds are checked again at confirm time; in god mode the balance is written back unchanged.
	/// Marks the weapon owned, saves, and redraws the button and funds label.
	/// </summary>
	private bool buyConfirmed(int num)
	{
		int newBalance = PlayerPrefs.GetInt("totalFunds",0);

		if (!godMode) //ignore when god mode
		{
			if (newBalance < wpClass.wConf[num].price) return false;
			newBalance -= wpClass.wConf[num].price;
		}

		PlayerPrefs.SetInt("totalFunds",newBalance);
		numArmed = -1;
		buyArmed = false;
		wpClass.wConf[num].avail = true;
		SaveSettings();
		RefreshWeaponState(num);
		RefreshFunds();
		return true;

	}

	private void RefreshFunds()
	{

		totalFunds.text = "Available funds:  " + PlayerPrefs.GetInt("totalFunds",0) + " z";

	}

	/// <summary>
	/// Adds amount to the stored balance and saves at once; a negative amount lowers it.
	/// </summary>
	public void AddFunds(int amount)
	{
		int newBalance = PlayerPrefs.GetInt("totalFunds",0);
	
		newBalance = newBalance + amount;
		PlayerPrefs.SetInt("totalFunds",newBalance);
		PlayerPrefs.Save();

		RefreshFunds();

		Debug.Log("100 Z eklendi");
	
	}

	//LIVE
	public void ShowPurchaseResult(string result)
	{
		purchaseStatusWindow.gameObject.SetActive(true);
		statusString.text = result;
	}

	public void OpenJREXURL()
	{
	}

	/// <summary>
	/// Quits directly once "adsPassed" is positive; otherwise shows the leave-ads panel.
	/// </summary>
	public void LeaveGame()
	{
		if (PlayerPrefs.GetInt("adsPassed",0)>0) QuitGame();
		else leaveADS.gameObject.SetActive(true);
	}

	/// <summary>
	/// godModeWatch flips god mode when more than 6 calls arrive within one 3-second window.
	/// </summary>
	public void godModeEnabler()
	{
		godCounter++;
		Debug.Log("GodCounter: " + godCounter);
	}

	/// <summary>
	/// Each cycle zeroes the tap count, waits 3 seconds, then flips god mode if more than 6 taps
	/// arrived, playing the clip when turning it on and storing the flag. Key chords are sampled
	/// only at the end of each wait, so they must be held at that moment.
	/// </summary>
	private IEnumerator godModeWatch()
	{
		while (true)
		{
			godCounter = 0;
			yield return new WaitForSeconds(3f);

			if (godCounter > 6)
			{
				godCounter = 0;
				godMode = !godMode;
				
				if (godMode==true) 
				{
					AudioSource.PlayClipAtPoint(godClip,transform.position, 1f);
					Version.text="GOD mode ON";
					PlayerPrefs.SetInt("godmode",1);
				}
				else
				{
					Version.text="GOD mode off";
					PlayerPrefs.SetInt("godmode",0);
				}
				PlayerPrefs.Save();
			}

			if (Input.GetKey(KeyCode.C) && Input.GetKey(KeyCode.R) && Input.GetKey(KeyCode.E) && Input.GetKey (KeyCode.F10))
			{
				Debug.LogError("Flush Steam stat");
			}

			// C, R, E and F11 held together delete every stored preference, including funds and
			// weapon ownership.
			if (Input.GetKey(KeyCode.C) && Input.GetKey(KeyCode.R) && Input.GetKey(KeyCode.E) && Input.GetKey (KeyCode.F11))
			{
				Debug.LogError("Flush local stat");
				PlayerPrefs.DeleteAll();
			}
		}
	}

	/// <summary>
	/// With state true, hides both containers and syncs toggles from stored values; resolSettings
	/// needs at least three toggles. A gain above 0.75 picks the first, above 0.5 the second,
	/// anything else the third; e.g. 0.75 picks the second.
	/// </summary>
	public void OpenSettings(bool state)
	{
		if (state) 
		{
			levelsContainer.gameObject.SetActive(false);
			weaponsContainer.gameObject.SetActive(false);

			resolSettings[0].isOn = false;
			resolSettings[1].isOn = false;
			resolSettings[2].isOn = false;


			if (resolGain > 0.75f)
			{
				resolSettings[0].isOn = true;
				Debug.Log("resolGain = 1f");
			}
			else if (resolGain > 0.5f)
			{
				resolSettings[1].isOn = true;
				Debug.Log("resolGain = 0.75f");
			}
			else
			{
				resolSettings[2].isOn = true;
				Debug.Log("resolGain = 0.5f");
			}
			restartButton.gameObject.SetActive(false);

			rtShadows.isOn = (PlayerPrefs.GetInt("RTShadows",0)>0) ? true : false;
			showFPS.isOn = (PlayerPrefs.GetInt("showFPS",0)>0) ? true : false;
		}

		SettingsWindow.gameObject.SetActive(state);
	}

	/// <summary>
	/// Stores the gain without applying it; the restart button appears because only the next Awake
	/// reads it.
	/// </summary>
	public void GraphicSetting(float gain)
	{
		Debug.Log("Settings resolGain: " + gain);
		PlayerPrefs.SetFloat("resolGain",gain);
		PlayerPrefs.Save();

		restartButton.gameObject.SetActive(true);

	}

	/// <summary>
	/// Stores 1 or 0 and saves; OpenSettings reads it back into the toggle.
	/// </summary>
	public void SetRTShadows(bool state)
	{
		if (state==true) PlayerPrefs.SetInt("RTShadows",1);
		else PlayerPrefs.SetInt("RTShadows",0);
		PlayerPrefs.Save();
	}

	public void SetShowFPS(bool state)
	{
		if (state==true) PlayerPrefs.SetInt("showFPS",1);
		else PlayerPrefs.SetInt("showFPS",0);
		PlayerPrefs.Save();
	}


}

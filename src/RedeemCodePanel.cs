/*
 * Redeems a code for saved progress. OkButtonClicked sends the code to PMRewardForCode.GetProfile
 * and listens for a success or failure event. On success the profile JSON is unescaped and parsed
 * into TransferData. ApplyProfileData merges it into local data, mostly by keeping the higher of
 * the saved and imported values, then saves. Each handler removes both subscriptions, so one
 * request yields one result. Awake shows the settings entry point only when the remote parameter
 * parses as true.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class RedeemCodePanel : MonoBehaviour
{
	private static RedeemCodePanel _instance;
	
	public static RedeemCodePanel Instance
	{
		get
		{
			// Falls back to a scene search when the panel is read before its Awake has run.
			if (_instance == null)
				_instance = FindObjectOfType<RedeemCodePanel>();
			return _instance;
		}
	}
	
	[SerializeField] private InputField inputField;
	[SerializeField] private Text infoMessage;
	[SerializeField] private GameObject settingsButton;
	
	private void Awake()
	{
		_instance = this;
		
		if (PluginManager.IsPluginManagerReady)
			OnPluginManagerReady();
		else
			PluginManager.PluginManagerIsReadyEvent += OnPluginManagerReady;
	}

	private void OnPluginManagerReady()
	{
		// TryParse accepts "true" in any case; a missing value or any other text leaves the button
		// hidden.
		settingsButton.SetActive(bool.TryParse(PluginManager.GetRemoteParameter("SHOW_REDEEM_CODE_PANEL"), out var result) && result);
	}

	public void Show()
	{
		infoMessage.text = string.Empty;
		inputField.text = string.Empty;
		BoardManager.Instance.SwitchBoard(BoardManager.Board.redeemCode);
	}

	[UsedImplicitly]
	public void OkButtonClicked()
	{
		string id = inputField.text;
		infoMessage.text = Translator.GetString("redeemProcessing");
		PMRewardForCode.GetProfile(id);
		// Removing before adding keeps repeated clicks from stacking duplicate handlers.
		PMRewardForCode.GetProfileSuccessEvent -= OnGetProfileSuccess;
		PMRewardForCode.FailToGetProfileEvent -= OnGetProfileFail;
		PMRewardForCode.GetProfileSuccessEvent += OnGetProfileSuccess; 
		PMRewardForCode.FailToGetProfileEvent += OnGetProfileFail;
	}

	private void OnGetProfileSuccess(string profile)
	{
		try
		{
			// Turns each backslash-quote pair into a plain quote, e.g. {\"diamonds\":5} becomes
			// {"diamonds":5}, so JsonUtility can parse it.
			profile = profile.Replace(@"\""", "\"");
			var data = JsonUtility.FromJson<TransferData>(profile);
			ApplyProfileData(data);
			infoMessage.text = Translator.GetString("redeemSuccess");
		}
		catch (Exception e)
		{
			infoMessage.text = "Error occurred while reading profile data!";
			Debug.LogError(e.Message);
		}

		PMRewardForCode.GetProfileSuccessEvent -= OnGetProfileSuccess;
		PMRewardForCode.FailToGetProfileEvent -= OnGetProfileFail;
	}
	
	private void OnGetProfileFail(string errorMessage)
	{
		// Two server codes get specific messages; any other text gets the generic cannot-verify
		// message.
		switch (errorMessage)
		{
			case "DATAPOINT_ID_INCORRECT":
				infoMessage.text = Translator.GetString("redeemInvalidCode");
				break;
			case "DATAPOINT_ALREADY_READ":
				infoMessage.text = Translator.GetString("redeemAlreadyRead");
				break;
			default:
				infoMessage.text = Translator.GetString("redeemCantVerify");
				break;
		}
		
		PMRewardForCode.GetProfileSuccessEvent -= OnGetProfileSuccess;
		PMRewardForCode.FailToGetProfileEvent -= OnGetProfileFail;
	}
	
	private void ApplyProfileData(TransferData data)
	{
		// Counters are merged upward rather than overwritten. For example, saved progress 40 with
		// imported 70 becomes 70, while saved 90 with imported 70 stays 90.
		var gdm = GameDataManager.Instance;
		
		// Diamonds
		CMPInfocCalls.CurrencyCirculation(CMPInfocCalls.CurrencyCirculationAction.produce, data.diamonds,
			CMPInfocCalls.CurrencyCirculationProduceSource.old_gamers,
			CMPInfocCalls.CurrencyCirculationConsumeSource.none);
		// Diamonds are added to the current balance, not maxed, after being reported as produced
		// currency.
		MissionsManager.Instance.missionBoardController.Diamonds += data.diamonds;
		
		// Player level
		MissionsManager.Instance.PlayerLevel = Math.Max(MissionsManager.Instance.PlayerLevel, data.playerLevel);
		
		// Hearts
		if (data.unlimitedLives)
			EnergyManager.Instance.CurrentEnergy += 500;
		
		// Progress
		for (var i = 0; i < 9; i++)
		{
			// Levels unlocked
			if (data.levelUnlocked[i])
				gdm.UnlockLevel(i);
			
			// Progress
			var levelInfo = LevelManager.Instance.GetLevelInfoWithID(i);
			// Each pair below handles normal mode (false) and the dark or extreme mode (true) for
			// the same level index.
			var saved = gdm.GetLevelProgress(i, false);
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.progress, i, Math.Max(saved, data.progress[i]));
			
			saved = gdm.GetLevelProgress(i, true);
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.progressExtreme, i, Math.Max(saved, data.progressDarkMode[i]));
			
			// Combo
			saved = gdm.GetLevelMaxCombo(i, false);
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.maxCombo, i, Math.Max(saved, data.combo[i]));
			
			saved = gdm.GetLevelMaxCombo(i, true);
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.maxComboExtreme, i, Math.Max(saved, data.comboDarkMode[i]));
			
			var savedPerfect = gdm.IsLevelPerfectCombo(i, false);
			// The perfect flag stays set if it was already set, or becomes set when the imported
			// combo equals the level's maxCombo.
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.isPerfectCombo, i, (savedPerfect || data.combo[i] == levelInfo.maxCombo) ? 1 : 0);
			
			savedPerfect = gdm.IsLevelPerfectCombo(i, true);
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.isPerfectComboExtreme, i, (savedPerfect || data.comboDarkMode[i] == levelInfo.maxCombo) ? 1 : 0);
			
			// Notes
			saved = gdm.GetLevelCrowns(i, false);
			// Imported notes are stored in the crowns preferences.
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.crowns, i, Math.Max(saved, data.notes[i]));
			
			saved = gdm.GetLevelCrowns(i, true);
			gdm.SetIntPerLevelPrefs(GameDataManager.PrefsType.crownsExtreme, i, Math.Max(saved, data.notesDarkMode[i]));
		}

		// Balls
		Shop.Instance.UnlockBalls(data.unlockedBalls);
		
		// Hats
		Shop.Instance.UnlockHats(data.unlockedHats);
		
		// Save
		GameDataManager.Instance.Save();
	}
	
	/// <summary>
	/// Serializable and public fields are what JsonUtility needs; the field names must match the
	/// JSON keys.
	/// </summary>
	[Serializable]
	private class TransferData
	{
		public int diamonds;
		
		public bool[] levelUnlocked;
		public int[] progress;
		public int[] progressDarkMode;
		public int[] combo;
		public int[] comboDarkMode;
		public int[] notes;
		public int[] notesDarkMode;

		public int[] unlockedBalls;
		public int[] unlockedHats;
		
		public int playerLevel;
		public bool unlimitedLives;
	}
}

/*
 * Fills in and animates the board shown when a level ends. Show, called directly or after a delay,
 * runs once until HandleHide clears the show flag. It reports the run through CMPInfocCalls and
 * switches BoardManager to the gameOver board with the back button blocked. It then fills in
 * progress, best score, combo text and the restart or next-level button, and starts StartAnimCor.
 * That coroutine reveals earned crowns, grants diamond rewards, then offers the chest animation or
 * the rate prompt and an ad, and finally shows the board controls and unblocks the back button.
 * The missions button group slides between its win or fail spot and x 2000, and the two
 * notifications hide themselves after five real seconds.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

using P31RestKit;

public class GameOverBoard : MonoBehaviour {

	public Text gameoverProgressTxt;
	public Image gameoverProgressImage;
	public Text gameoverBestProgressTxt;
	
	public GameObject restartButtonObject;
	public GameObject nextLevelButtonObject;
	
	public GameObject[] disableInIntroLevel;
	public GameObject[] enableInIntroLevel;
	
	/// <summary>
	/// Parallel arrays indexed by crown. Show resets every crown to its disabled image, and
	/// StartAnimCor swaps in the enabled image for each earned crown.
	/// </summary>
	public Image[] crownsDisabled;
	public Image[] crownsEnabled;
	
	public Text levelName;
	public Text longestCombo;
	public Text newBestCombo;
	public Image longestComboBg;
	
	public GuiRectAnim leftUpMissionsButton;
	
	public Transform missionsButtonsParent;
	/// <summary>
	/// Local y positions for the win and fail layouts of missionsButtonsParent. Init keeps the
	/// parent's scene x and z.
	/// </summary>
	public float missionsButtonsParentPosWin;
	public float missionsButtonsParentPosFail;
	/// <summary>
	/// Built once by Init from the y values above.
	/// </summary>
	private Vector3 missionsButtonsParentPosWinVector3;
	private Vector3 missionsButtonsParentPosFailVector3;
	
	public GameObject extremeTxt;
	
	public GuiRectAnim crownsNotification;
	public GuiRectAnim comboNotification;
	
	private static GameOverBoard instance = null;
	/// <summary>
	/// Cached after the first FindObjectOfType lookup. It returns null while no GameOverBoard
	/// exists in the scene.
	/// </summary>
	public static GameOverBoard Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType(typeof(GameOverBoard)) as GameOverBoard;
				if(instance == null)
				{
					return null;
				}
			}
			return instance;
		}
	}
	
	private bool initialized = false;
	/// <summary>
	/// Set by Show and cleared only by HandleHide, so repeated Show calls in between do nothing.
	/// </summary>
	private bool show = false;
	/// <summary>
	/// Captured in Show so StartAnimCor uses the same value that chose the combo text.
	/// </summary>
	private bool isPerfectCombo = false;

	private void Init() {
		if(initialized) {
			return;
		}
		
		initialized = true;
		
		// Copies the current localPosition so only y differs between the two stored positions.
		Vector3 tempVector = this.missionsButtonsParent.localPosition;
		tempVector.y = missionsButtonsParentPosWin;
		missionsButtonsParentPosWinVector3 = tempVector;
		
		tempVector.y = missionsButtonsParentPosFail;
		missionsButtonsParentPosFailVector3 = tempVector;
	}

	/// <summary>
	/// CancelInvoke first means only the latest delay counts. For example, Show(1) followed by
	/// Show(0.5) shows the board once, after 0.5 s.
	/// </summary>
	public void Show(float delay) {
		CancelInvoke("Show");
		Invoke("Show", delay);
	}
	
	public void Show() {
		
		if(show) {
			return;
		}
		
		show = true;
		
		// The scene is set before the MissionsSystem call that reads it.
		CMPInfocCalls.missionsSystemScene = CMPInfocCalls.MissionsSystemScene.result_page;
		{
			CMPInfocCalls.MissionsSystem((int)LevelManager.Instance.currentLevelInfo.levelID,LevelManager.Instance.currentLevelInfo.levelName, MissionsManager.Instance.PlayerLevel, CMPInfocCalls.missionsSystemScene, CMPInfocCalls.MissionsSystemComplete.complete_0, CMPInfocCalls.MissionsSystemAction.display_interface);
		}
		
		{
			string ballName   = Shop.Instance.CurrentBallName();
			string hatName    = Shop.Instance.CurrentHatName();
			string difficulty = GameManager.Instance.UseHardMode ? "extreme" : "normal";
			
			// The retry count is read here, before the increment below, so the report carries the
			// count from before this attempt.
			CMPInfocCalls.LevelData(
						(int)LevelManager.Instance.currentLevelInfo.levelID,
						LevelManager.Instance.currentLevelInfo.levelName,
						difficulty,
						MissionsManager.Instance.PlayerLevel,
						ballName,
						hatName,
						(int)GameplayProgressController.Instance.currentProgress,
						(int)PerfectTimeManager.Instance.currentMaxCombo,
						PerfectTimeManager.Instance.CrownsCount,
						CMPInfocCalls.retryAmountForLevelID((int)LevelManager.Instance.currentLevelInfo.levelID, difficulty),
						CMPInfocCalls.infocSessionID
			);
		}		
		CMPInfocCalls.retryAmountIncreaseForLevelID((int)LevelManager.Instance.currentLevelInfo.levelID, GameManager.Instance.UseHardMode ? "extreme" : "normal");
	
		// The stored win and fail positions are used a few lines down, so Init must run first.
		if(!initialized) {
			Init();
		}
				
		BoardManager.Instance.SwitchBoard(BoardManager.Board.gameOver);						
		// Stays blocked until the last line of StartAnimCor.
		BoardManager.Instance.blockBackButton = true;
		BoardManager.Instance.boards[(int)BoardManager.Board.gameOver].HideControls();
				
		extremeTxt.SetActive(GameManager.Instance.UseHardMode);
			
		MissionsManager.Instance.missionBoardController.UpdateInformationOnGameOverBoard();
				
		int currentProgress = (int)GameplayProgressController.Instance.currentProgress;
		
		// At 100 or above, the missions group uses the win layout; anything lower uses the fail
		// layout.
		if(currentProgress >= 100) {
			missionsButtonsParent.localPosition = missionsButtonsParentPosWinVector3;
			gameoverProgressTxt.color = GameColorManager.Instance.highlightTextGUIColor;
		}else{
			missionsButtonsParent.localPosition = missionsButtonsParentPosFailVector3;
			gameoverProgressTxt.color = GameColorManager.Instance.defaultTextGUIColor;
		}
		
		gameoverProgressTxt.text = currentProgress.ToString() + "%";
		// For example, 73% gives a fill of 0.73.
		gameoverProgressImage.fillAmount = currentProgress / 100.0f;
		
		int bestProgress = GameDataManager.Instance.GetLevelProgress(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
		// Below 1% the best line is blank. If the stored best is above 0 and at least the current
		// value, it shows "Highscore N%". Otherwise it shows the new-highscore text. For example,
		// current 40 and best 55 gives "Highscore 55%", while current 60 and best 55 gives the
		// new-highscore text.
		if(currentProgress < 1) {
			gameoverProgressTxt.color = GameColorManager.Instance.defaultTextGUIColor;
			gameoverBestProgressTxt.text = string.Empty;
		}else if(bestProgress > 0 && bestProgress >= currentProgress) {
			gameoverBestProgressTxt.color = GameColorManager.Instance.defaultTextGUIColor;
			gameoverBestProgressTxt.text = Translator.GetValidatedString("Highscore") + " " + bestProgress + "%";
		}else{
			gameoverBestProgressTxt.color = GameColorManager.Instance.highlightTextGUIColor;
			gameoverBestProgressTxt.text = Translator.GetValidatedString("newHighscore").ToUpper();
		}
		
		// This sets the final colour of the progress text, highlighted only at exactly 100.
		if(currentProgress == 100) {
			gameoverProgressTxt.color = GameColorManager.Instance.highlightTextGUIColor;
		}else{
			gameoverProgressTxt.color = GameColorManager.Instance.defaultTextGUIColor;
		}
		
		// Next level replaces restart only at exactly 100 and when LevelManager allows it.
		if(currentProgress == 100 && LevelManager.Instance.CanShowNextLevelButton()) {
			restartButtonObject.SetActive(false);
			nextLevelButtonObject.SetActive(true);
		}else{
			restartButtonObject.SetActive(true);
			nextLevelButtonObject.SetActive(false);
		}
		
		// AnimCrown leaves crowns scaled to 1.1, so they are reset before a new reveal.
		for(int i = 0; i < crownsEnabled.Length; i++) {
			crownsEnabled[i].transform.localScale = Vector3.one;
		}
		
		levelName.text = LevelManager.Instance.currentLevelInfo.levelNameTranslated;
		
		isPerfectCombo = PerfectTimeManager.Instance.CurrentComboIsPerfect;
		
		// An empty combo text also makes ShowComboNotification return without showing anything.
		if(PerfectTimeManager.Instance.currentMaxCombo == 0) {
			longestCombo.text = string.Empty;
			longestComboBg.enabled = false;
			newBestCombo.enabled = false;
		}else{
			
			newBestCombo.enabled = PerfectTimeManager.Instance.currentComboIsBest;
			
			if(isPerfectCombo) {
				longestCombo.color = GameColorManager.Instance.highlightTextGUIColor;
				longestCombo.text = Translator.GetValidatedString("perfectCombo") + " x " + PerfectTimeManager.Instance.currentMaxCombo;
			}else{
				longestCombo.color = GameColorManager.Instance.defaultTextGUIColor;
				longestCombo.text = Translator.GetValidatedString("Combo") + " x " + PerfectTimeManager.Instance.currentMaxCombo;
			}
			longestComboBg.enabled = true;
		}
		
		// The loop runs over crownsDisabled's length, so crownsEnabled needs at least as many
		// entries.
		for(int i = 0; i < crownsDisabled.Length; i++) {
			crownsDisabled[i].enabled = true;
			crownsEnabled[i].enabled = false;
		}
		
		StartCoroutine(StartAnimCor());
	}
	
	public void HandleHide() {
		
		if(!initialized) {
			Init();
		}
		
		show = false;
		
		comboNotification.Hide();
		crownsNotification.Hide();
	}
	
	/// <summary>
	/// The board may change during each wait, so every effect after a wait checks that gameOver is
	/// still the current board.
	/// </summary>
	private IEnumerator StartAnimCor() {
		
		// The first crown appears after a longer pause; with no crowns the wait is short.
		if(PerfectTimeManager.Instance.CrownsCount == 0) {
			yield return new WaitForSeconds(0.2f);
		}else{
			yield return new WaitForSeconds(0.8f);
		}
		
		// Reveals the first CrownsCount crowns 0.4 s apart and stops at the first unearned one.
		// With 2 crowns, crown 0 appears at about 0.8 s, crown 1 at 1.2 s, and the loop breaks at
		// 1.6 s. Only indices 0 to 2 map to diamond rewards.
		for(int i = 0; i < crownsDisabled.Length; i++) {
			if(i < PerfectTimeManager.Instance.CrownsCount) {
				crownsDisabled[i].enabled = false;
				crownsEnabled[i].enabled = true;
				
				StartCoroutine(AnimCrown(i));
				
				if(i == 0) {
					SceneDiamondsRewardManager.Instance.AddDiamondsRewardIfNeed(SceneDiamondsRewardManager.LevelDiamondRewardType.crown_1, crownsEnabled[i].transform.position);
				}else if(i == 1) {
					SceneDiamondsRewardManager.Instance.AddDiamondsRewardIfNeed(SceneDiamondsRewardManager.LevelDiamondRewardType.crown_2, crownsEnabled[i].transform.position);
				}else if(i == 2) {
					SceneDiamondsRewardManager.Instance.AddDiamondsRewardIfNeed(SceneDiamondsRewardManager.LevelDiamondRewardType.crown_3, crownsEnabled[i].transform.position);
				}
				
			}else{
				break;
			}
			yield return new WaitForSeconds(0.4f);
		}
		
		if(isPerfectCombo) {
			SceneDiamondsRewardManager.Instance.AddDiamondsRewardIfNeed(SceneDiamondsRewardManager.LevelDiamondRewardType.perfectCombo, longestCombo.transform.position);
			longestCombo.color = GameColorManager.Instance.highlightTextGUIColor;
			// The perfect-combo text becomes upper case once its reward is granted.
			longestCombo.text = Translator.GetValidatedString("perfectCombo").ToUpper() + " x " + PerfectTimeManager.Instance.currentMaxCombo;
		
			if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver) {
				ParticlesManager.Instance.ShowParticles(GameColorManager.Instance.highlightTextGUIColor, longestComboBg.transform.position, 125);
				SoundManager.Instance.Play(SoundManager.Sound.crown, 1.0f, 1.45f);	
			}
			
		}
		
		// A pending chest takes priority over the rate prompt when all missions are done.
		if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver && MissionsManager.Instance.AllMissionsAreDone && MissionsManager.Instance.WaitingForOpenChest) {
			yield return new WaitForSeconds(0.2f);
			ShowOpenChestAnim();
						
		}else if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver && GameManager.Instance.levelWin){
			yield return new WaitForSeconds(0.6f);
			GameManager.Instance.rateMeController.ShowIfNeeded();
		}
		
		if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver) {
			PluginsBinding.Instance.ShowGameEndAd(0.5f);
		}
		
		yield return new WaitForSeconds(0.5f);
		
		if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver) {
			BoardManager.Instance.boards[(int)BoardManager.Board.gameOver].Show();
		
			ScreenshotController.Instance.ShowShareButtonIfNeed();		
		}
		
		// This runs whichever board is current, so the back button is never left blocked.
		BoardManager.Instance.blockBackButton = false;
		
	}
	
	public void ShowOpenChestAnim() {
		EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_openChestAvailable, LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);
		
		{
			CMPInfocCalls.MissionsSystem((int)LevelManager.Instance.currentLevelInfo.levelID,LevelManager.Instance.currentLevelInfo.levelName, MissionsManager.Instance.PlayerLevel, CMPInfocCalls.MissionsSystemScene.result_page, CMPInfocCalls.MissionsSystemComplete.complete_4, CMPInfocCalls.MissionsSystemAction.open_chest);
		}
		
		// The chest flow only slides the missions group away; the group stays off until
		// RefreshBoard finds no chest waiting.
		StartCoroutine(AnimMissionButtonsParentToLeft());
	}
	
	/// <summary>
	/// Grows the crown from scale 1 to 1.66 at speed 10 (about 0.1 s), then settles to 1.1 at speed
	/// 15. Lerp clamps factor, so overshooting 1 does no harm.
	/// </summary>
	private IEnumerator AnimCrown(int crownIndex) {
				
		Transform targetTrans = crownsEnabled[crownIndex].transform;
		
		Vector3 scale0 = Vector3.one;
		Vector3 scale1 = scale0 * 1.66f;
		Vector3 scale2 = scale0 * 1.1f;
		float speed = 10.0f;
		
		float factor = 0;
		
		bool playParticle = true;
		
		do {
			factor += Time.deltaTime * speed;
			
			targetTrans.localScale = Vector3.Lerp(scale0, scale1, factor);
			
			// Fires once, halfway through the grow. For crowns 0, 1 and 2 it uses 50, 75 and 100
			// particles and sound pitch 1.0, 1.15 and 1.3.
			if(playParticle && factor > 0.5f) {
				playParticle = false;
				if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver) {
					ParticlesManager.Instance.ShowParticles(Color.yellow, targetTrans.position, 50 + (crownIndex * 25));
					SoundManager.Instance.Play(SoundManager.Sound.crown, 1.0f, (1.0f + (crownIndex * 0.15f)));
				}
			}
			
			yield return null;
		}while(factor < 1.0f);
		
		factor = 0;
		speed = 15.0f;
		
		do {
			factor += Time.deltaTime * speed;
			
			targetTrans.localScale = Vector3.Lerp(scale1, scale2, factor);
			
			yield return null;
		}while(factor < 1.0f);
		
	}
	
	private IEnumerator AnimMissionButtonsParentToLeft() {
		leftUpMissionsButton.Hide();
		
		Vector3 targerPos = missionsButtonsParent.localPosition;
		targerPos.x = 2000;
				
		do {
			// Each frame covers 4 × deltaTime of the remaining gap, an ease-out that slows near
			// the target. Past 1995 it snaps to exactly 2000.
			missionsButtonsParent.localPosition = Vector3.Lerp(missionsButtonsParent.localPosition, targerPos, 4.0f * Time.deltaTime);
			yield return null;
		}while(missionsButtonsParent.localPosition.x < 1995);
		
		missionsButtonsParent.localPosition = targerPos;
	}
	
	public void RefreshBoard() {
		
		// While a chest is waiting the group stays where it is; otherwise it slides back to x 0.
		if(MissionsManager.Instance.AllMissionsAreDone && MissionsManager.Instance.WaitingForOpenChest) {
			
		}else{
			StartCoroutine(AnimMissionButtonsParentToCenter());
		}
		
	}
	
	private IEnumerator AnimMissionButtonsParentToCenter() {
		leftUpMissionsButton.Show();
		
		Vector3 targerPos = missionsButtonsParent.localPosition;
		targerPos.x = 0;
		
		do {
			missionsButtonsParent.localPosition = Vector3.Lerp(missionsButtonsParent.localPosition, targerPos, 4.0f * Time.deltaTime);
			yield return null;
		}while(missionsButtonsParent.localPosition.x > 5);
		
		missionsButtonsParent.localPosition = targerPos;
	}
	
	public void ShowComboNotification() {
		if(longestCombo.text == string.Empty) {
			return;
		}
		
		if(!comboNotification.show) {
			comboNotification.Show();
		}
		
		// Coroutines started by name can be stopped by name, so each call restarts the five-second
		// hide timer. The timer counts in real seconds, unaffected by timeScale.
		StopCoroutine("HideComboNotification");
		StartCoroutine("HideComboNotification");
	}
	
	private IEnumerator HideComboNotification() {
		yield return new WaitForSecondsRealtime(5.0f);
		comboNotification.Hide();
	}
	
	public void HideComboNotificationButton() {
		// Cancels the pending timer so a later automatic hide cannot follow a manual close.
		StopCoroutine("HideComboNotification");
		comboNotification.Hide();
	}
	
	public void ShowCrownsNotification() {
		
		if(!crownsNotification.show) {
			crownsNotification.Show();
		}
		
		// Restarts the five-second real-time hide, the same way as the combo notification.
		StopCoroutine("HideCrownsNotification");
		StartCoroutine("HideCrownsNotification");
		
	}
	
	private IEnumerator HideCrownsNotification() {
		yield return new WaitForSecondsRealtime(5.0f);
		crownsNotification.Hide();
	}
	
	public void HideCrownsNotificationButton() {
		StopCoroutine("HideCrownsNotification");
		crownsNotification.Hide();
	}
	
}

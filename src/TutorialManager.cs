/*
 * Runs per-level tutorial popups and game-over protection windows, both keyed to GameTimer steps.
 * On level start HandleOnStep is subscribed only when some entry matches the current level; on
 * level end it is removed, pending hides are cancelled and completed levels are dropped. A
 * tutorial shown at its step can slow the timer until HandleInputDown hides it. Protection entries
 * show a message between fromStep and toStep, and GameOverProtection reports whether the player is
 * inside such a window. All messages share one text and one animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TutorialManager : MonoBehaviour 
{
	private static TutorialManager instance;

	public Color gameOverProtectionMessageColor;
	public string gameOverProtectionMessage;
	public TutorialInfo[] tutorialInfo;
	public GameOverProtectionInfo[] gameOverProtectionInfo;
	public GuiImageAnim tutorialMessageAnim;

	private Text tutorialMessageTxt;
	public bool gameOverProtectionToFirstInput;

	[System.Serializable]
	public class TutorialInfo
	{
		public enum Action
		{
			slowDownToStop,
			slowDown,
			message,
		}
		
		public string description;
		public int onStep;
		public Action action;
		public Color popupColor;
		public LevelManager.LevelID levelID;
	}

	[System.Serializable]
	public class GameOverProtectionInfo
	{
		public int fromStep;
		public int toStep;
		public LevelManager.LevelID levelID;
	}

	public static TutorialManager Instance
	{
		get
		{			
			// Lookup is lazy and returns null if no instance exists in the scene.
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(TutorialManager)) as TutorialManager;
				if (instance == null)
				{
					return null;
				}
			}
			return instance;
		}
	}

	public bool GameOverProtection
	{
		get
		{
			// Set on every non-hard-mode level start, this flag makes protection hold whatever the
			// step tables say.
			if (gameOverProtectionToFirstInput)
			{
				return true;
			}

			for (int i = 0; i < gameOverProtectionInfo.Length; i++)
			{
				// Both bounds are inclusive: fromStep 3 and toStep 5 protect depths 3, 4 and 5. A
				// hit also pulses the message.
				if ((int)gameOverProtectionInfo[i].levelID == GameManager.Instance.currentLevelID && 
				    PlayerMovingTowards.Instance.currentPlayerBrick.arrayDepth >= gameOverProtectionInfo[i].fromStep &&
				    PlayerMovingTowards.Instance.currentPlayerBrick.arrayDepth <= gameOverProtectionInfo[i].toStep)
				{
					BlinkGameOverProtectionMessage();
					return true;
				}
			}
			return false;
		}
	}

	void Start()
	{
		tutorialMessageTxt = tutorialMessageAnim.GetComponentInChildren<Text>();
		GameManager.Instance.OnGameStart += HandleLevelStart;
		GameManager.Instance.OnGameLevelWin += HandleLevelEnd;
		GameManager.Instance.OnGameOver += HandleLevelEnd;
		enabled = false;

		DisableTutorialsIfLevelIsDone();	
	}

	private void DisableTutorialsIfLevelIsDone()
	{
		// Entries whose level already reports progress of 100 or more get levelID none, so they
		// stop matching the level they were set up for.
		for (int i = 0; i < tutorialInfo.Length; i++)
		{
			if (tutorialInfo[i].levelID != LevelManager.LevelID.none)
			{
				if (GameDataManager.Instance.GetLevelProgress((int)tutorialInfo[i].levelID, false) >= 100)
				{
					tutorialInfo[i].levelID = LevelManager.LevelID.none;
				}
			}
		}

		for (int i = 0; i < gameOverProtectionInfo.Length; i++)
		{
			if (gameOverProtectionInfo[i].levelID != LevelManager.LevelID.none)
			{
				if (GameDataManager.Instance.GetLevelProgress((int)gameOverProtectionInfo[i].levelID, false) >= 100)
				{
					gameOverProtectionInfo[i].levelID = LevelManager.LevelID.none;
				}
			}
		}
	}

	private void HandleLevelStart()
	{
		if (GameManager.Instance.UseHardMode)
		{
			return;
		}

		bool match = false;
		// Tutorial entries are checked first; protection entries only when no tutorial matched.
		for (int i = 0; i < tutorialInfo.Length; i++)
		{
			if ((int)tutorialInfo[i].levelID == GameManager.Instance.currentLevelID)
			{
				match = true;
				break;
			}
		}

		if (!match)
		{
			for (int i = 0; i < gameOverProtectionInfo.Length; i++)
			{
				if ((int)gameOverProtectionInfo[i].levelID == GameManager.Instance.currentLevelID)
				{
					match = true;
					break;
				}
			}
		}

		if (match)
		{
			GameTimer.Instance.OnStep += HandleOnStep;
		}

		gameOverProtectionToFirstInput = true;
		// Resets the scale in case a blink was cut off mid-pulse.
		tutorialMessageAnim.transform.localScale = Vector3.one;
	}

	private void HandleLevelEnd()
	{
		// Removing the handler balances the subscription in HandleLevelStart, so handlers do not
		// pile up across levels.
		GameTimer.Instance.OnStep -= HandleOnStep;

		CancelInvoke();
		if (tutorialMessageAnim.show)
		{
			HideTutorial();
		}
		DisableTutorialsIfLevelIsDone();
	}

	private void HandleOnStep(int step)
	{
		for (int i = 0; i < tutorialInfo.Length; i++)
		{
			// An entry fires only if the brick at this step has no input yet; the first matching
			// tutorial wins and skips the protection checks.
			if (tutorialInfo[i].onStep == step && (int)tutorialInfo[i].levelID == GameManager.Instance.currentLevelID &&
				!SceneLookManager.Instance.GetBrickWithDepth(step).InputDown)
			{
				ShowTutorial(tutorialInfo[i]);
				return;
			}
		}

		for (int i = 0; i < gameOverProtectionInfo.Length; i++)
		{
			if (gameOverProtectionInfo[i].fromStep == step && (int)gameOverProtectionInfo[i].levelID == GameManager.Instance.currentLevelID &&
				!SceneLookManager.Instance.GetBrickWithDepth(step).InputDown)
			{
				// A one-step window (fromStep equal to toStep) flashes the message and hides it
				// after 0.1 s; a longer one stays until toStep hides it at once.
				if (gameOverProtectionInfo[i].fromStep == gameOverProtectionInfo[i].toStep)
				{
					ShowGameOverProtectionMessageAndHide(0.1f);
				}
				else
				{
					ShowGameOverProtectionMessage();
				}
				return;
			}
			else if (gameOverProtectionInfo[i].toStep == step && (int)gameOverProtectionInfo[i].levelID == GameManager.Instance.currentLevelID &&
			         !SceneLookManager.Instance.GetBrickWithDepth(step).InputDown)
			{
				HideImmediatelyGameOverProtectionMessage();
				return;
			}
		}
	}

	private void ShowTutorial(TutorialInfo tutorialInfo)
	{
		// Cancels a pending timed hide so it cannot close this tutorial early. The message action
		// shows text without slowing the timer.
		CancelInvoke();
		switch (tutorialInfo.action)
		{
		case TutorialInfo.Action.slowDownToStop:
			GameTimer.Instance.SlowDown(3, 0);
			break;
		case TutorialInfo.Action.slowDown:
			GameTimer.Instance.SlowDown(3, 0.1f);
			break;
		}

		enabled = true;
		// Font size is set on each show because ShowGameOverCause shrinks it to 80.
		tutorialMessageTxt.fontSize = 144;
		tutorialMessageTxt.text = tutorialInfo.description;
		tutorialMessageAnim.SetColor(tutorialInfo.popupColor);
		tutorialMessageAnim.ShowWithoutAnim();
	}

	public void HandleInputDown()
	{
		if (tutorialMessageAnim.show)
		{
			HideTutorial();
		}
	}

	private void HideTutorial()
	{
		GameTimer.Instance.DisableSlowDown();
		tutorialMessageAnim.Hide();
	}

	private void ShowGameOverProtectionMessage()
	{
		tutorialMessageTxt.fontSize = 144;
		tutorialMessageTxt.text = gameOverProtectionMessage;
		tutorialMessageAnim.SetColor(gameOverProtectionMessageColor);
		tutorialMessageAnim.ShowWithoutAnim();
	}

	private void HideImmediatelyGameOverProtectionMessage()
	{
		tutorialMessageAnim.HideImmediately();
	}

	public void ShowGameOverProtectionMessageAndHide(float duration = 0.75f)
	{
		ShowGameOverProtectionMessage();
		// Cancelling first leaves only one pending hide, so repeated calls restart the countdown.
		CancelInvoke();
		Invoke("InvokedGameOverProtectionHide", duration);
	}

	private void InvokedGameOverProtectionHide()
	{
		tutorialMessageAnim.Hide();
	}

	private void BlinkGameOverProtectionMessage()
	{
		// Stopping by name before starting restarts the pulse instead of running two at once.
		StopCoroutine("BlinkGameOverProtectionMessageCor");
		StartCoroutine("BlinkGameOverProtectionMessageCor");
	}

	private IEnumerator BlinkGameOverProtectionMessageCor()
	{
		Transform trans = tutorialMessageAnim.transform;
		Vector3 scale0 = Vector3.one;
		Vector3 scale1 = scale0 * 1.25f;
		trans.localScale = scale1;

		float factor = 0;
		do 
		{
			yield return null;
			// Scale shrinks from 1.25 to 1 over about 1/6 s, about ten frames at 60 fps.
			factor += Time.deltaTime * 6;
			trans.localScale = Vector3.Lerp(scale1, scale0, factor);
		} while(factor < 1);

		trans.localScale = scale0;
	}

	public void ShowGameOverCause()
	{
		string explanation;
		switch (ExponeaManager.Instance.endLevelParameters.deathCause)
		{
		// These causes show no message and return before any text changes.
		case ExponeaManager.EndLevelParameters.DeathCause.none:
		case ExponeaManager.EndLevelParameters.DeathCause.level_completed:
		case ExponeaManager.EndLevelParameters.DeathCause.tower_hole:
		case ExponeaManager.EndLevelParameters.DeathCause.quit:
			if (PluginsBinding.Instance.galmelorDebug)
			{
				Debug.Log("[GalmeLor] ShowGameOverCause: " + ExponeaManager.Instance.endLevelParameters.deathCause);
			}
			return;
		case ExponeaManager.EndLevelParameters.DeathCause.missed_barrier:
			explanation = "missed barrier";
			break;
		case ExponeaManager.EndLevelParameters.DeathCause.missed_jump:
			explanation = Translator.GetString("missedJump", Translator.TextFormatting.None);
			break;
		case ExponeaManager.EndLevelParameters.DeathCause.missed_teleport:
			explanation = Translator.GetString("missedTeleport", Translator.TextFormatting.None);
			break;
		case ExponeaManager.EndLevelParameters.DeathCause.missed_turn:
			explanation = Translator.GetString("missedTurn", Translator.TextFormatting.None);
			break;
		case ExponeaManager.EndLevelParameters.DeathCause.unnecessary_tap:
			explanation = Translator.GetString("unnecessaryTap", Translator.TextFormatting.None);
			break;
		default:
			explanation = "Whooops!";
			break;
		}

		// Explanations use a smaller font than the 144 of tutorials and hide after one second.
		tutorialMessageTxt.fontSize = 80;
		tutorialMessageTxt.text = explanation;
		tutorialMessageAnim.SetColor(gameOverProtectionMessageColor);
		tutorialMessageAnim.ShowWithoutAnim();
		Invoke("InvokedGameOverProtectionHide", 1f);
	}
}

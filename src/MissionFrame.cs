/*
 * Shows one mission slot on a mission board: description, progress bar, state-coloured images,
 * reward and skip-by-video button, all chosen from the mission's state. Awake looks up child UI by
 * name once, and SetIndex and UpdateView call it themselves if it has not run, so they work on
 * frames set up before activation. UpdateView stores the state that OnClick reads; a finished
 * mission collects on click, which reports tracking events, updates MissionsManager by the stored
 * index, plays effects and saves. The skip button hands the index to MissionsManager and requests
 * a video ad.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionFrame : MonoBehaviour
{
	public enum MissionFrameState
	{
		todo,
		finished,
		collected,
		skipped
	}

	/// <summary>
	/// Set by UpdateView and read by OnClick; its int value indexes stateObjects and the board's
	/// colour arrays.
	/// </summary>
	MissionFrameState myState;
	int myIndex;

	public GameObject[] stateObjects;
	public GameObject rewardObject;
	Transform rewardTrans;
	public GameObject skipVideoAdObject;

	/// <summary>
	/// The with-skip position is read from the scene in Awake; the without-skip one is a fixed
	/// local position used when no ad can be watched.
	/// </summary>
	Vector3 rewardWithSkipPos,
	rewardWithoutSkipPos = new Vector3(380, -5, 0);

	Transform trans;

	Text buttonDescription;
	Text buttonMissionProgress;
	Image frameBg, progressFill, progressFillBg;
	public Image[] colorObjects;
    public Image[] secondColorObjects;

    bool awaked = false;

    /// <summary>
    /// Checks run in priority order, with skipped before collected before done, so a skipped
    /// mission shows as skipped even if it is done.
    /// </summary>
    MissionFrameState GetState(MissionsManager.ActiveMission mission)
	{
		if (mission.isSkipped == true)
		{
			return MissionFrameState.skipped;
		}
		else if (mission.isCollected == true)
		{
			return MissionFrameState.collected;
		}
		else if (mission.isDone)
		{
			return MissionFrameState.finished;
		}
		else
		{
			return MissionFrameState.todo;
		}
	}

	void Awake()
    {
        // The guard lets SetIndex or UpdateView run this early without the lookups repeating when
        // Unity later calls Awake.
        if (awaked == true)
        {
            return;
        }

        awaked = true;
        rewardTrans = rewardObject.transform;
        rewardWithSkipPos = rewardTrans.localPosition;
        trans = transform;

        buttonDescription = trans.Find("TxtDexcription").GetComponent<Text>();

		// Progress text, fill and background are optional children; if any is missing, UpdateView
		// leaves the progress area alone.
		Transform child = trans.Find("TxtProgress");
		if (child != null)
		{
			buttonMissionProgress = child.GetComponent<Text>();
		}

        child = null;
        child = trans.Find("ProgressFill");
		if (child != null)
		{
			progressFill = child.GetComponent<Image>();
		}

		child = null;
		child = trans.Find("ProgressBg");
		if (child != null)
        {
            progressFillBg = child.GetComponent<Image>();
        }

        frameBg = GetComponent<Image>();
    }

	public void SetIndex(int index)
    {
        if (awaked == false)
        {
            Awake();
        }

        myIndex = index;
    }

    public void UpdateView(MissionsManager.ActiveMission mission)
    {
        if (awaked == false)
        {
            Awake();
        }

        myState = GetState(mission);

        buttonDescription.text = mission.GetTranslatedDescription();

		if (buttonMissionProgress == null || progressFill == null || progressFillBg == null)
		{
			//do nothing
		}
		else if (mission.triggerType == MissionsManager.TriggerType.none || mission.missionScope == MissionsManager.MissionScope._none)
		{
			// A mission with no trigger or no scope has no measurable progress, so the text is
			// cleared and the bar's background hidden.
			buttonMissionProgress.text = string.Empty;
			progressFill.fillAmount = 0;
			progressFillBg.enabled = false;
		}
		else
		{
			if (myState == MissionFrameState.todo)
			{
				// GetMissionProgress is scaled by 0.01, so a value of 40 gives a fill of 0.4.
				progressFill.fillAmount = mission.GetMissionProgress() * 0.01f;
			}
			else
			{
				progressFill.fillAmount = 0;
			}

			progressFillBg.enabled = true;
			buttonMissionProgress.text = mission.GetMissionProgressString();
		}
        
        for (int i = 0; i < colorObjects.Length; i++)
        {
            // The colour arrays are indexed by state value, so they need one entry per state in
            // enum order.
            colorObjects[i].color = MissionsManager.Instance.missionBoardController.buttonStateColors[(int)myState];
        }

        for (int i = 0; i < secondColorObjects.Length; i++)
        {
            secondColorObjects[i].color = MissionsManager.Instance.missionBoardController.buttonStateSecondColors[(int)myState];
        }

        for (int i = 0; i < stateObjects.Length; i++)
		{
			// Only the state object at the state's index stays active.
			stateObjects[i].SetActive(i == (int)myState);
		}

		switch (myState)
		{
			case MissionFrameState.todo:
				if (rewardObject != null)
				{
					rewardObject.SetActive(true);
				}

				if (skipVideoAdObject != null)
				{
					// When an ad is allowed, the reward keeps its scene position beside the skip
					// button; otherwise it moves to the fixed position.
					if (MissionsManager.Instance.missionBoardController.AllowWatchAd)
					{
						rewardTrans.localPosition = rewardWithSkipPos;
						skipVideoAdObject.SetActive(true);
					}
					else
					{
						rewardTrans.localPosition = rewardWithoutSkipPos;
						skipVideoAdObject.SetActive(false);
					}
				}
				break;
			case MissionFrameState.finished:
				if (rewardObject != null)
				{
					rewardObject.SetActive(true);
				}

				if (skipVideoAdObject != null)
				{
					skipVideoAdObject.SetActive(false);
				}

				rewardTrans.localPosition = rewardWithSkipPos;
				break;
			case MissionFrameState.collected:
				if (rewardObject != null)
				{
					rewardObject.SetActive(false);
				}

				if (skipVideoAdObject != null)
				{
					skipVideoAdObject.SetActive(false);
				}

				rewardTrans.localPosition = rewardWithSkipPos;
				break;
			case MissionFrameState.skipped:
				if (rewardObject != null)
				{
					rewardObject.SetActive(false);
				}

				if (skipVideoAdObject != null)
				{
					skipVideoAdObject.SetActive(false);
				}

				rewardTrans.localPosition = rewardWithSkipPos;
				break;
		}
	}

	public void OnClick()
	{
		switch (myState)
		{
			case MissionFrameState.todo:
				break;
			case MissionFrameState.finished:
				// Only a finished mission reacts to a click; other states do nothing.
				CollectMission(true);
				break;
			case MissionFrameState.collected:
				break;
		}
	}

	public void CollectMission(bool onClick)
	{
		// Click collections report which board they came from, while other collections report the
		// level-up event and do not save here.
		if (onClick == true)
		{
			switch (BoardManager.Instance.currentBoard)
			{
				case BoardManager.Board.missions:
					EventManager.TrackGAEvent(EventManager.GAEventType.ScrMissionScreen_CollectMission);
					EventManager.TrackGAEvent(EventManager.GAEventType.MissionSystem_collect_MissionScreen);

					CMPInfocCalls.MissionsSystem((int)LevelManager.Instance.currentLevelInfo.levelID,
											LevelManager.Instance.currentLevelInfo.levelName,
											MissionsManager.Instance.PlayerLevel,
											CMPInfocCalls.missionsSystemScene,
											CMPInfocCalls.MissionsSystemComplete.complete_0,
											CMPInfocCalls.MissionsSystemAction.collect_diamond);
						
					break;
				case BoardManager.Board.gameOver:
					EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_CollectMission, LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);
					EventManager.TrackGAEvent(EventManager.GAEventType.MissionSystem_collect_EndScreen);

					CMPInfocCalls.MissionsSystem((int)LevelManager.Instance.currentLevelInfo.levelID,
						LevelManager.Instance.currentLevelInfo.levelName,
						MissionsManager.Instance.PlayerLevel,
						CMPInfocCalls.MissionsSystemScene.enter_at_result_page,
						CMPInfocCalls.MissionsSystemComplete.complete_0,
						CMPInfocCalls.MissionsSystemAction.collect_diamond);
					break;
			}
		}
		else
		{
			EventManager.TrackGAEvent(EventManager.GAEventType.MissionSystem_collect_WithLevelUp);
		}

		SoundManager.Instance.Play(SoundManager.Sound.missionCollect, false);
		// The collection is applied through MissionsManager by slot index before effects play at
		// the reward's position.
		MissionsManager.Instance.CollectMission(myIndex);
		ParticlesManager.Instance.ShowParticles(new Color(1, 0.2f, 0f), rewardObject.transform.position, 50);
		ParticlesManager.Instance.ShowDiamondsAnim(rewardObject.transform.position, 30, true);
		
		if (onClick == true)
		{
			GameDataManager.Instance.Save();
		}
	}

	public void OnSkipVideoClick()
	{
        // Nothing happens unless the board allows watching an ad.
        if (MissionsManager.Instance.missionBoardController.AllowWatchAd)
        {
            switch (BoardManager.Instance.currentBoard)
            {
                case BoardManager.Board.missions:
                    EventManager.TrackGAEvent(EventManager.GAEventType.ScrMissionScreen_SkipMission);
                    break;
                case BoardManager.Board.gameOver:
                    EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_SkipMission, LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);
                    break;
            }

            SoundManager.Instance.Play(SoundManager.Sound.buttonDown, false);
            // The slot index is stored on MissionsManager before the video is requested with the
            // unlockMission bonus type.
            MissionsManager.Instance.missionToUnlockByVideoAd = myIndex;
            PluginsBinding.Instance.ShowVideo(PluginsBinding.BonusType.unlockMission, 0.5f);
        }
	}
}

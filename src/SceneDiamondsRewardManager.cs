/*
 * Grants diamond rewards that can each be claimed once per level: four progress diamonds on the
 * path, three crown bonuses and a perfect-combo bonus. Start builds the four path diamonds from
 * one template and hides them, and LevelManager's load and unload events show the unclaimed ones
 * or hide them all. AddDiamondsRewardIfNeed checks a saved per-level flag, adds the amount to the
 * mission board's diamonds, plays particles, logs the grant and then sets the flag, so repeating
 * the call for the same reward and level gives nothing.
 */
using UnityEngine;

public class SceneDiamondsRewardManager : MonoBehaviour
{
	/// <summary>
	/// Order matters: each value's int indexes diamondsRewardsValues and forms part of the saved
	/// flag key, and progress_1..progress_4 are 0..3, the same indices as the path diamond slots.
	/// </summary>
	public enum LevelDiamondRewardType
	{		
		progress_1,
		progress_2,
		progress_3,
		progress_4,
		crown_1,
		crown_2,
		crown_3,
		perfectCombo,		
	}

	public DiamondOnPath diamond;

	/// <summary>
	/// Path diamond slots, indexed like progress_1..progress_4; slot 0 is the scene-assigned
	/// template itself.
	/// </summary>
	DiamondOnPath[] diamonds;
	
	// rewards
	int[] diamondsRewardsValues = 
	{ 
		25, 25, 25, 25,
		20, 30, 50, 100
	};
	/// <summary>
	/// Path percent handed to each path diamond's Init; its length sets how many diamonds Start
	/// creates.
	/// </summary>
	int[] diamondsOnPercent = { 20, 40, 60, 80 };
		
	// Singleton
	static SceneDiamondsRewardManager instance = null;
	/// <summary>
	/// Found lazily with FindObjectOfType and then cached; while no instance is in the scene it
	/// returns null and searches again on every access.
	/// </summary>
	public static SceneDiamondsRewardManager Instance 
	{ 
		get 
		{
			if( instance == null ) 
			{
				instance = FindObjectOfType(typeof(SceneDiamondsRewardManager)) as SceneDiamondsRewardManager;				
				if( instance == null ) {
					return null;
				}
			}
			return instance;
		}
	}

	#region mono

	void Start()
	{
		diamonds = new DiamondOnPath[diamondsOnPercent.Length];

		for (int i = 0; i < diamonds.Length; i++)
		{
			if (i == 0)
			{
				diamonds[i] = diamond;
			}
			else
			{
				// Extra slots are clones parented here, keeping their local transform because
				// worldPositionStays is false.
				diamonds[i] = Instantiate(diamond);
				diamonds[i].transform.SetParent(transform, false);
			}
		}

		for (int i = 0; i < diamonds.Length; i++)
		{
			// Each diamond receives its percent and slot index, then stays hidden until a level
			// finishes loading.
			diamonds[i].Init(diamondsOnPercent[i], i);	
			diamonds[i].Hide();
		}
		
		LevelManager.Instance.OnLevelLoadIsDone += HandleLevelLoadIsDone;
		LevelManager.Instance.OnLevelUnload += HandleLevelUnload;		
	}

	#endregion

	#region public

	void HandleLevelLoadIsDone(int levelID)
	{
		for (int i = 0; i < diamonds.Length; i++)
		{
			// The slot index doubles as the reward ID, so a progress diamond already collected on
			// this level is not shown again.
			if(!RewardWasUsed(i))
				diamonds[i].ShowOnPath();
		}
	}

	void HandleLevelUnload()
	{
		for (int i = 0; i < diamonds.Length; i++)
		{			
			diamonds[i].Hide();
		}
	}

	/// <summary>
	/// The raw ID is cast to the enum; the valid IDs are 0–7, the positions in
	/// diamondsRewardsValues.
	/// </summary>
	public void AddDiamondOnPath(int sceneDiamondID, Vector3 particlesPosition)
	{				
		AddDiamondsRewardIfNeed((LevelDiamondRewardType)sceneDiamondID, particlesPosition);		
	}

	public void AddDiamondsRewardIfNeed(LevelDiamondRewardType type, Vector3 particlesPosition)
	{
		if(RewardWasUsed((int)type))
			return;
		
		// Example: crown_2 is index 5 and pays 30, while every progress reward pays 25.
		int rewardValue = diamondsRewardsValues[(int)type];
		// The last argument tells the particle animation whether the game-over board is the
		// current board.
		ParticlesManager.Instance.ShowDiamondsAnim(particlesPosition, rewardValue, BoardManager.Instance.currentBoard == BoardManager.Board.gameOver);

		MissionsManager.Instance.missionBoardController.Diamonds += rewardValue;

		// Only the logging differs by type: crowns and perfectCombo count as level achievements,
		// and progress diamonds count as diamonds collected in the level.
		switch (type)
		{
			case SceneDiamondsRewardManager.LevelDiamondRewardType.crown_1:
			case SceneDiamondsRewardManager.LevelDiamondRewardType.crown_2:
			case SceneDiamondsRewardManager.LevelDiamondRewardType.crown_3:
				EventManager.LogResourcessEvent(EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Source, EventManager.ResourceItemType.progression, EventManager.ResourceItemID.crown_bonus, rewardValue);
				ExponeaManager.Instance.TrackRewardEvent(ExponeaManager.RewardName.diamonds, ExponeaManager.RewardCauseType.level_crown, rewardValue);
				CMPInfocCalls.CurrencyCirculation(CMPInfocCalls.CurrencyCirculationAction.produce, rewardValue, CMPInfocCalls.CurrencyCirculationProduceSource.level_achievement, CMPInfocCalls.CurrencyCirculationConsumeSource.none);
				break;
			case SceneDiamondsRewardManager.LevelDiamondRewardType.perfectCombo:
				EventManager.LogResourcessEvent(EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Source, EventManager.ResourceItemType.progression, EventManager.ResourceItemID.perfect_bonus, rewardValue);
				ExponeaManager.Instance.TrackRewardEvent(ExponeaManager.RewardName.diamonds, ExponeaManager.RewardCauseType.level_perfect_combo, rewardValue);
				CMPInfocCalls.CurrencyCirculation(CMPInfocCalls.CurrencyCirculationAction.produce, rewardValue, CMPInfocCalls.CurrencyCirculationProduceSource.level_achievement, CMPInfocCalls.CurrencyCirculationConsumeSource.none);
				break;			
			case SceneDiamondsRewardManager.LevelDiamondRewardType.progress_1:
			case SceneDiamondsRewardManager.LevelDiamondRewardType.progress_2:
			case SceneDiamondsRewardManager.LevelDiamondRewardType.progress_3:
			case SceneDiamondsRewardManager.LevelDiamondRewardType.progress_4:
				EventManager.LogResourcessEvent(EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Source, EventManager.ResourceItemType.progression, EventManager.ResourceItemID.in_game_diamond_collect, rewardValue);
				ExponeaManager.Instance.TrackRewardEvent(ExponeaManager.RewardName.diamonds, ExponeaManager.RewardCauseType.level_progression, rewardValue);
				CMPInfocCalls.CurrencyCirculation(CMPInfocCalls.CurrencyCirculationAction.produce, rewardValue, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_in_level, CMPInfocCalls.CurrencyCirculationConsumeSource.none);
				break;
		}

		SetRewardAsUsed((int)type);
	}
	
	#endregion

	#region private

	bool RewardWasUsed(int rewardID)
	{		
		// The key is rev, the reward ID, a dash and the current level, e.g. reward 2 on level 7
		// gives rev2-7; a missing key reads as 0, meaning unclaimed.
		return GameDataManager.PlayerPrefsGetInt("rev" + rewardID + "-" + GameManager.Instance.currentLevelID, 0, true, true) == 1;
	}

	void SetRewardAsUsed(int rewardID)
	{
		GameDataManager.PlayerPrefsSetInt("rev" + rewardID + "-" + GameManager.Instance.currentLevelID, 1, true);
	}

	#endregion	
}

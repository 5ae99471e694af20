/*
 * Tracks the player's percentage through the level and places three path markers: the checkpoint
 * brick, the brick of the saved best run, and distance markers at multiples of 10%.
 * HandleLevelInit sets the finish index and best brick index that progress math uses, and
 * HandleGameStart computes the checkpoint depth. For each spawned brick, CheckBrickProgressAtSpawn
 * picks at most one marker. When the player steps on that brick, CheckBrickProgressAtPlayerOn
 * plays the effects and hides the marker. SaveProgress writes best progress, best brick, crowns
 * and combos per difficulty mode, and sends analytics events.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplayProgressController : MonoBehaviour
{
    public Text gameplayProgressTxt;

    /// <summary>
    /// Percent of the level reached, 0 to 100.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt currentProgress;
    int currentBrickIndex;
    /// <summary>
    /// Saved best brick index for this level, -1 when none is stored. SaveProgress stores it as the
    /// current index plus one.
    /// </summary>
    int currentLevelBestBrickIndex;

    public PathMarker pathMarker;
    public PathMarker pathMarkerHiscore;
    public PathMarker pathMarkerCheckpoint;

    public HiscoreParticle hiscoreParticle;
    public HiscoreParticle checkpointParticle;
    public AnimatedText hiscoreTxt;

    static GameplayProgressController instance = null;
    public static GameplayProgressController Instance
    {
        get
        {
            if ( instance == null )
            {
 				instance = FindObjectOfType( typeof( GameplayProgressController ) ) as GameplayProgressController;
 				if ( instance == null )
                {
                    // Returns null when no instance exists in the scene.
                    return null;
                }
 			}
 			return instance;
		}
	}

    void Start()
    {
        GameColorManager.Instance.OnColorChanged += HandleColorChanged;

        GameManager.Instance.OnGameOver += HideMarkers;
        GameManager.Instance.OnGameStart += HandleGameStart;
    }

    public void HideMarkers()
    {
        // The distance marker is hidden if it is visible or still tied to a brick. Clearing the
        // hiscore and checkpoint references stops their effects from firing later.
        if ( pathMarker.gameObject.activeSelf || currentPathDistanceMarkerBrick != null )
        {
            currentPathDistanceMarkerBrick = null;
            pathMarker.HideWithAnim();
        }

        currentHiscoreMarkerBrick = null;
        currentCheckpointBrick = null;

        if ( pathMarkerHiscore.gameObject.activeSelf )
        {
            pathMarkerHiscore.HideWithAnim();
        }

        if ( pathMarkerCheckpoint.gameObject.activeSelf )
        {
            pathMarkerCheckpoint.HideWithAnim();
        }
    }

    void HandleColorChanged()
    {
        gameplayProgressTxt.color = GameColorManager.Instance.GetGUIColor();
        pathMarker.ChangeColor( GameColorManager.Instance.GetGUIColorPathMarkerText(), GameColorManager.Instance.GetGUIColorPathMarkerBg(), GameColorManager.Instance.GetGUIHiscoreColor() );
        pathMarkerHiscore.ChangeColor( GameColorManager.Instance.GetGUIColorPathMarkerText(), GameColorManager.Instance.GetGUIColorPathMarkerBg(), GameColorManager.Instance.GetGUIHiscoreColor() );
        pathMarkerCheckpoint.ChangeColor( GameColorManager.Instance.GetGUIColorPathMarkerText(), GameColorManager.Instance.GetGUIColorPathMarkerBg(), GameColorManager.Instance.GetGUIHiscoreColor() );
    }

    /// <summary>
    /// -1 differs from every real percentage, so the first update after init always writes the
    /// text.
    /// </summary>
    int lastCurrentProgress = -1;
    public void HandleLevelInit()
    {
        currentPathDistanceMarkerBrick = null;
        currentHiscoreMarkerBrick = null;
        currentCheckpointBrick = null;

        lastCurrentProgress = -1;

        gameplayProgressTxt.text = string.Empty;

        // Progress math divides by this, so it must be set before bricks are checked.
        finishBrickIndex = SceneLookManager.Instance.levelBricksCount;
        currentLevelBestBrickIndex = GameDataManager.Instance.GetIntPerLevelPrefs( GameDataManager.PrefsType.bestBrickIndex, GameManager.Instance.currentLevelID, -1 );
    }

    int finishBrickIndex;
    Brick currentPathDistanceMarkerBrick = null;
    Brick currentHiscoreMarkerBrick = null;
    Brick currentCheckpointBrick = null;
    /// <summary>
    /// Depth of the checkpoint brick, computed when the game starts.
    /// </summary>
    int currentCheckpointDepth = -1;
    void HandleGameStart()
    {
        currentCheckpointDepth = GetCheckpointBrickDepth();
    }

    int GetProgressOfBrick( Brick brick )
    {
        // Rounds up, so any depth above 0 counts as at least 1%. For example, depth 37 of 200
        // gives 18.5, which becomes 19. Depths past the finish clamp to 100.
        return Mathf.CeilToInt( Mathf.Clamp01( (float)brick.arrayDepth / finishBrickIndex ) * 100 );
    }

    public void UpdateCurrentPlayerProgress()
    {
        currentProgress = GetProgressOfBrick( PlayerMovingTowards.Instance.currentPlayerBrick );
        currentBrickIndex = PlayerMovingTowards.Instance.currentPlayerBrick.arrayDepth;

        if ( currentProgress != lastCurrentProgress )
        {
            lastCurrentProgress = currentProgress;

            gameplayProgressTxt.text = currentProgress + "%";
        }

        // Updates the mission counter on each call while progress sits on a multiple of 5, so the
        // same value may be sent repeatedly.
        if ( currentProgress > 0 && currentProgress % 5 == 0 )
        {
            MissionsManager.Instance.SetMissionCounter( MissionsManager.CounterType.finishPercent, Instance.currentProgress );
        }
        
    }

    public int GetCheckpointBrickDepth()
    {
        // Rounds down. For example, 250 bricks at a 30% checkpoint gives depth 75.
        return Mathf.FloorToInt( SceneLookManager.Instance.levelBricksCount * LevelManager.Instance.currentLevelInfo.checkpointPercent/100f );
    }

    public void CheckBrickProgressAtSpawn( Brick brick )
    {
        int progress = GetProgressOfBrick( brick );
        int lastBrickProgress = -1;
        if ( brick.prevBrick != null )
        {
            lastBrickProgress = GetProgressOfBrick( brick.prevBrick );
        }

        // Shadows the field of the same name; only the brick's own depth is used here.
        int currentBrickIndex = brick.arrayDepth;

        // Checks run in priority order: checkpoint, then hiscore, then distance marker, so a brick
        // gets at most one marker.
        if ( currentCheckpointDepth == brick.arrayDepth )
        {
            pathMarkerCheckpoint.Show( brick, progress + "%" );
            checkpointParticle.ShowOnBrick( brick );
            // When continuing a game, the checkpoint is highlighted at once and not tracked, so
            // reaching it plays no effect.
            if ( GameManager.Instance.continueGame )
            {
                pathMarkerCheckpoint.HighlightCheckpoint();
                currentCheckpointBrick = null;
            }
            else
            {
                currentCheckpointBrick = brick;
            }
        }
        else if ( currentLevelBestBrickIndex > 0 && // there should be some previous hiscore
            progress > 0 &&     // hiscore is at least 1%
            progress < 100 &&   // if hiscore is 100%, that's a crown job, not hiscore!!
            currentBrickIndex == currentLevelBestBrickIndex )   // srrsly equal, yo
        {
            pathMarkerHiscore.Show( brick, progress + "%" );
            hiscoreParticle.ShowOnBrick( brick );
            currentHiscoreMarkerBrick = brick;
        }
        else if ( Mathf.Abs( LevelManager.Instance.currentLevelInfo.checkpointPercent - progress ) >= 5 && progress > 0 && progress % 10 == 0 && !pathMarker.show && lastBrickProgress != progress )
        {
            currentPathDistanceMarkerBrick = brick;
            pathMarker.Show( brick, progress + "%" );
        }
    }

    public void CheckBrickProgressAtPlayerOn( Brick brick )
    {
        if ( currentPathDistanceMarkerBrick != null && currentPathDistanceMarkerBrick == brick )
        {
            currentPathDistanceMarkerBrick = null;
            pathMarker.HideWithAnim();
        }

        if ( currentHiscoreMarkerBrick != null && currentHiscoreMarkerBrick == brick )
        {
            // With effects disabled, the reference is dropped and the method returns, which also
            // skips the checkpoint check below for this brick.
            if ( !Settings.Instance.debugEnabledEffects )
            {
                currentHiscoreMarkerBrick = null;
                return;
            }

            ScreenshotController.Instance.TakeScreenshot( 0.1f );
            SoundManager.Instance.Play( SoundManager.Sound.hiscoreSound, false );
            hiscoreTxt.SetText( "new highscore!" );
            Color hiscoreTxtColor = GameColorManager.Instance.GetGUIHiscoreColor();
            Color hiscoreTxtFadedColor = new Color( hiscoreTxtColor.r, hiscoreTxtColor.g, hiscoreTxtColor.b, 0 );
            hiscoreTxt.ShowAnim( hiscoreTxtColor, hiscoreTxtFadedColor, 1.0f, 1.66f, 1.0f, 3.0f );
            currentHiscoreMarkerBrick = null;
            pathMarkerHiscore.HideWithAnim();
            hiscoreParticle.Play();
        }

        if ( currentCheckpointBrick != null && currentCheckpointBrick == brick )
        {
            if ( !Settings.Instance.debugEnabledEffects )
            {
                currentCheckpointBrick = null;
                return;
            }

            pathMarkerCheckpoint.HighlightCheckpoint();
            currentCheckpointBrick = null;
            checkpointParticle.Play();
            pathMarkerCheckpoint.HideWithAnim();
        }

    }

    public void SaveProgress()
    {
        // Stores progress only when it beats the saved value for the current mode, normal or hard.
        if ( currentProgress > GameDataManager.Instance.GetLevelProgress( GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode ) )
        {
            if ( GameManager.Instance.UseHardMode )
            {
                GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.progressExtreme, GameManager.Instance.currentLevelID, currentProgress );
            }
            else
            {
                GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.progress, GameManager.Instance.currentLevelID, currentProgress );
            }
        }

        // Compares the one-based index against the best loaded at level init.
        if ( currentBrickIndex + 1 > currentLevelBestBrickIndex )
        {
            GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.bestBrickIndex, GameManager.Instance.currentLevelID, currentBrickIndex + 1 );
        }

        // Crowns, max combo and the perfect-combo flag are saved only for a full run, each under
        // the current mode's key.
        if ( currentProgress >= 100 )
        {
            if ( GameDataManager.Instance.GetLevelCrowns( GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode ) < PerfectTimeManager.Instance.CrownsCount )
            {
                if ( GameManager.Instance.UseHardMode )
                {
                    GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.crownsExtreme, GameManager.Instance.currentLevelID, PerfectTimeManager.Instance.CrownsCount );
                }
                else
                {
                    GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.crowns, GameManager.Instance.currentLevelID, PerfectTimeManager.Instance.CrownsCount );
                }
            }
            if ( GameDataManager.Instance.GetLevelMaxCombo( GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode ) < PerfectTimeManager.Instance.currentMaxCombo )
            {
                PerfectTimeManager.Instance.currentComboIsBest = true;

                if ( GameManager.Instance.UseHardMode )
                {
                    GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.maxComboExtreme, GameManager.Instance.currentLevelID, PerfectTimeManager.Instance.currentMaxCombo );
                }
                else
                {
                    GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.maxCombo, GameManager.Instance.currentLevelID, PerfectTimeManager.Instance.currentMaxCombo );
                }
            }

            if ( PerfectTimeManager.Instance.CurrentComboIsPerfect )
            {
                if ( GameManager.Instance.UseHardMode )
                {
                    GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.isPerfectComboExtreme, GameManager.Instance.currentLevelID, 1 );
                }
                else
                {
                    GameDataManager.Instance.SetIntPerLevelPrefs( GameDataManager.PrefsType.isPerfectCombo, GameManager.Instance.currentLevelID, 1 );
                }
            }
        }

        EventManager.TrackEvent( EventManager.EventType.level_pass, LevelManager.Instance.currentLevelInfo.levelName, currentProgress );
        EventManager.TrackGAEvent( EventManager.GAEventType.LevelCompleted, LevelManager.Instance.currentLevelInfo.levelName, currentProgress, PerfectTimeManager.Instance.CrownsCount );

        EventManager.TrackGAEvent( EventManager.GAEventType.FunnelMicro, LevelManager.Instance.currentLevelInfo.levelName, currentProgress );

        if ( currentProgress >= 100 )
        {
            EventManager.TrackGAEvent( EventManager.GAEventType.Crowns, LevelManager.Instance.currentLevelInfo.levelName, PerfectTimeManager.Instance.CrownsCount );
        }

        // A stored per-level flag makes this funnel event fire only once per level name.
        if ( currentProgress >= 100 && GameDataManager.PlayerPrefsGetInt( "LEVEL_WON_FUNNEL_" + LevelManager.Instance.currentLevelInfo.levelName, 0, true, true ) == 0 )
        {
            GameDataManager.PlayerPrefsSetInt( "LEVEL_WON_FUNNEL_" + LevelManager.Instance.currentLevelInfo.levelName, 1, true );
            EventManager.TrackEvent( EventManager.EventType.LEVEL_WON_FUNNEL_X, LevelManager.Instance.currentLevelInfo.levelName, -1 );
        }

        if ( currentProgress >= 100 )
        {
            // A full run can unlock further levels.
            GameDataManager.Instance.UpdateUnlockedLevels();
        }

    }

    public void ShowPathMarkersRenderers()
    {
        // Toggles renderers of all three markers together, without changing their tracked bricks.
        pathMarker.ShowRenderers();
        pathMarkerHiscore.ShowRenderers();
        pathMarkerCheckpoint.ShowRenderers();
    }

    public void HidePathMarkersRenderers()
    {
        pathMarker.HideRenderers();
        pathMarkerHiscore.HideRenderers();
        pathMarkerCheckpoint.HideRenderers();
    }
}

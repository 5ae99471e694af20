/*
 * Runs the rhythm clock for a level. InitLevel derives a step interval from the level's BPM,
 * LateUpdate advances steps against GameTime and raises OnStep and OnFirstBeat, and CorrectTime
 * steers playerSpeed so the player meets each brick on its step. PlayMusic starts the track and
 * DelayedMusicSyncCheck aligns it once; after that, CorrectTime keeps it near wall-clock time.
 * Awake subscribes to GameManager and LevelManager events. Start disables the component until
 * HandleGameStart enables it, and game over or a win disables it again. It also handles volume
 * fades, time-scale slow-down, a per-level input tab and a server time request.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

/// <summary>
/// Controls time in game and perform other timing operations via event.
/// </summary>
public class GameTimer : MonoBehaviour
{
    /// <summary>
    /// Cache for Instance, filled lazily by a scene search.
    /// </summary>
    static GameTimer instance;

    /// <summary>
    /// Invoked by GetTimeFromServerCor with the parsed server time, or with a zero-tick DateTime
    /// when parsing fails and the request reported an error.
    /// </summary>
    public System.Action<System.DateTime> OnTimeFromServerRecieved;

    public string musicsPath = "Audio/Music/";
    /// <summary>
    /// Steps per beat. InitLevel divides seconds per beat by this, and LateUpdate counts a beat
    /// every this many steps.
    /// </summary>
    public int beatStepsInterval = 2;
    public int markedBeatStepsInterval = 4;
    /// <summary>
    /// Beats LateUpdate counts before it raises OnFirstBeat, once per level.
    /// </summary>
    public int startBeatsMarkOut = 8;

    /// <summary>
    /// Receives currentStepsCounter each time LateUpdate passes nextStepTime.
    /// </summary>
    public Action<int> OnStep;
    public Action OnFirstBeat;
    public Action OnExpectInput;

    public bool useEditorSceneCreatorMusic;

    public bool loadClipFromStreamingAssets;

    private bool synchronizeMusic = true;
    private float[] samples = new float[64];
    /// <summary>
    /// Seconds per step. For example, 120 BPM with beatStepsInterval 2 gives (60 / 120) / 2 = 0.25
    /// s.
    /// </summary>
    public float currentStepInterval;
    public int currentStepsCounter = 0;
    public int currentBeatsCounter = 0;
    public int expectedInputTapCount = 0;
    /// <summary>
    /// One flag per character of the level's input file, true where the character is '1'. It is
    /// empty when loading fails.
    /// </summary>
    public bool[] currentInputTab;

    public Text musicDebugTxt;
    public Text debugTxt;
    public TextMesh debTextMesh;

    public float currentBPM = 0;
    public int currentLevelID = 0;

    public float playerSpeed;
    float playerSpeedSpeed = 10.0f;

    /// <summary>
    /// Step the level starts from. StartTime is this many step intervals.
    /// </summary>
    private int _startStep;
    private float playTime;
    /// <summary>
    /// Shifts MusicTime against the AudioSource position, in 0.01 s increments from the Add/Dec
    /// methods.
    /// </summary>
    private float musicTimeOffset;

    private AudioSource musicSource;
    private AudioClip musicClip;
    private int gcCollectInterval;
    private int skipFramesFromCorrectTime;

    private bool needToUpdateSamples;
    private float maxCorrectionValue = 10.0f;
    /// <summary>
    /// GameTime at which LateUpdate fires the next step.
    /// </summary>
    private float nextStepTime;
    private float nextStepInputTime;
    private int stepsCount;
    /// <summary>
    /// Added to brick depth in CorrectTime and reset to zero on game start.
    /// </summary>
    private int deltaSteps;

    private bool waitingForFirstBeat;

    /// <summary>
    /// Makes the next LateUpdate seed targetStepFactor from GameTime.
    /// </summary>
    private bool setFirstCurrentStepFactor;
    /// <summary>
    /// Time elapsed inside the current step. LateUpdate subtracts one interval each time a step
    /// fires.
    /// </summary>
    private float targetStepFactor = 0;
    float towardsTargetPlayerSpeed;
    float towardsSpeed;
    float startPlayerSpeed;
    /// <summary>
    /// CorrectTime adjusts music position only after DelayedMusicSyncCheck has set this.
    /// </summary>
    bool baseMusicFixDone = false;
    float max;

    public static GameTimer Instance
    {
        get
        {
            if ( instance == null )
            {
                instance = FindObjectOfType( typeof( GameTimer ) ) as GameTimer;
                // Returns null when no GameTimer exists in the scene, so callers must check.
                if ( instance == null )
                {
                    return null;
                }
            }
            return instance;
        }
    }


    public int startStep
    {
        get { return _startStep; }
        set { _startStep = value; }
    }

    public float StartTime
    {
        get { return currentStepInterval * startStep; }
    }

    public float GameTime
    {
        get { return Time.time - playTime; }
        // The setter stores Time.time + value and the getter subtracts playTime, so assigning x
        // makes GameTime read back as -x at that moment.
        set { playTime = Time.time + value; }
    }

    public float GameDeltaTime
    {
        get { return Time.deltaTime; }
    }

    public float MusicTime
    {
        // The getter subtracts musicTimeOffset and the setter adds it, so writing then reading
        // MusicTime returns the same value.
        get { return musicSource.time - musicTimeOffset; }

        set { musicSource.time = value + musicTimeOffset; }
    }

    public void AddMusicTimeOffset()
    {
        musicTimeOffset += 0.01f;
    }

    public void DecMusicTimeOffset()
    {
        musicTimeOffset -= 0.01f;
    }

    /// <summary>
    /// Shifts which depth CorrectTime treats as the ideal step for a brick.
    /// </summary>
    public void AddSteps( int steps )
    {
        deltaSteps += steps;
    }

    public float[] Samples
    {
        get
        {
            if ( needToUpdateSamples )
            {
                needToUpdateSamples = false;
            }
            return samples;
        }
    }

    public float NormalizedStepFactor
    {
        get
        {
            // Fraction of the current step elapsed. For example, 0.1 s into a 0.25 s step gives
            // 0.4. currentStepInterval is zero until InitLevel runs.
            return targetStepFactor / currentStepInterval;
        }
    }

    public void ChangeMusicAutoSynchronization()
    {
        synchronizeMusic = !synchronizeMusic;
    }

    /// <summary>
    /// The parameter is not read; the clip name comes from the current level info under musicsPath.
    /// </summary>
    public void LoadMusicForLevel( int _levelID )
    {
        musicClip = Resources.Load( musicsPath + LevelManager.Instance.currentLevelInfo.streamingMP3FileName ) as AudioClip;
        musicSource.clip = musicClip;
    }

    void FixedUpdate()
    {
        needToUpdateSamples = true;
    }

    void Awake()
    {
        // -1 keeps the periodic GC.Collect in LateUpdate off until HandleGameStart reads the
        // settings.
        gcCollectInterval = -1;

        musicTimeOffset = 0;

        // Reuses an existing AudioSource or adds one, so musicSource is non-null from here on.
        musicSource = GetComponent<AudioSource>();
        if ( musicSource == null )
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }

        GameManager.Instance.OnGameStart += HandleGameStart;
        GameManager.Instance.OnGameOver += HandleGameOver;
        GameManager.Instance.OnGameLevelWin += HandleGameOver;
        LevelManager.Instance.OnLevelLoadIsDone += HandleLevelLoadStarts;
    }

    void Start()
    {
        // Activate component when game starts
        enabled = false;
    }

    void Update()
    {
        // When the target equals the start speed, the speed snaps at once. Otherwise Lerp moves it
        // toward the target at the rate CorrectTime set.
        if ( towardsTargetPlayerSpeed == startPlayerSpeed )
        {
            playerSpeed = towardsTargetPlayerSpeed;
        }
        else
        {
            playerSpeed = Mathf.Lerp( playerSpeed, towardsTargetPlayerSpeed, Time.deltaTime * towardsSpeed );
        }
    }

    void LateUpdate()
    {
        // Runs once after InitLevel, so step progress starts from the current GameTime.
        if ( setFirstCurrentStepFactor )
        {
            setFirstCurrentStepFactor = false;
            targetStepFactor = GameTime;
        }

        targetStepFactor += GameDeltaTime;

        if ( GameTime >= nextStepInputTime )
        {
            nextStepInputTime += currentStepInterval;
        }

        // Fires at most one step per frame; if a frame spans several intervals, the steps catch up
        // over the following frames.
        if ( GameTime >= nextStepTime )
        {
            // Keeps targetStepFactor as the remainder past the step boundary.
            targetStepFactor = targetStepFactor - currentStepInterval;

            nextStepTime += currentStepInterval;

            // Worked example with startStep 0, beatStepsInterval 2 and startBeatsMarkOut 8: the
            // beat counter starts at 1 and rises on steps 0, 2, 4 and so on. It first exceeds 8 at
            // step 14, which is when OnFirstBeat fires.
            if ( stepsCount % beatStepsInterval == 0 )
            {
                currentBeatsCounter++;

                if ( waitingForFirstBeat && currentBeatsCounter > startBeatsMarkOut )
                {
                    waitingForFirstBeat = false;
                    if ( OnFirstBeat != null )
                    {
                        OnFirstBeat();
                    }
                }
            }

            if ( OnStep != null )
            {
                // currentStepsCounter advances only when OnStep has a subscriber, while stepsCount
                // advances on every step.
                OnStep( currentStepsCounter );
                currentStepsCounter++;
            }
            stepsCount++;
        }

        // Forces a collection every gcCollectInterval frames when the interval is positive.
        if ( gcCollectInterval > 0 && Time.frameCount % gcCollectInterval == 0 )
        {
            System.GC.Collect();
        }
    }

    public void CorrectTime( Brick brick, bool afterInput = false )
    {
        // The ideal time is the middle of the brick's step. For example, depth 10 at 0.25 s per
        // step gives 10 × 0.25 + 0.125 = 2.625 s.
        int depth = brick.arrayDepth + deltaSteps;

        float idealDepthTime = depth * currentStepInterval + currentStepInterval * 0.5f;
        float timeDiff = idealDepthTime - GameTime;

        if ( afterInput )
        {
            // After input, the target moves to the start of the step (2.5 s in the example), and
            // the absolute error goes to PerfectTimeManager.
            idealDepthTime -= currentStepInterval * 0.5f;
            timeDiff = idealDepthTime - GameTime;
            PerfectTimeManager.Instance.ShowStroke( brick, Mathf.Abs( timeDiff ) );
        }

        // Music position minus the expected position, Time.time - musicStartTime. It is applied
        // only when it exceeds 0.1 s, auto-sync is on, the base fix is done and the game is not
        // over.
        float musicCorrection = musicSource.time - Time.time + musicStartTime;

        if ( synchronizeMusic && baseMusicFixDone && !GameManager.Instance.gameOver && Mathf.Abs( musicCorrection ) > 0.1f )
        {
            musicSource.time -= musicCorrection;
            Debug.Log( ">>> MUSIC TIME FIX: pre: " + musicCorrection + " post: " + ( musicSource.time - Time.time + musicStartTime ) );
        }

        float timeDeltaTreshold = 0.05f;
        float speedCorrModifier = 0.5f;
        float speedCorrMagicConst = 4.0f;

        // GameTime more than 0.05 s before the ideal time halves the target speed, more than 0.05
        // s after raises it to 1.5×, and anything in between restores the start speed.
        if ( timeDiff > timeDeltaTreshold )
        {
            towardsTargetPlayerSpeed = startPlayerSpeed * ( 1 - speedCorrModifier );
        }
        else if ( timeDiff < -timeDeltaTreshold )
        {
            towardsTargetPlayerSpeed = startPlayerSpeed * ( 1 + speedCorrModifier );
        }
        else
        {
            towardsTargetPlayerSpeed = startPlayerSpeed;
        }

        // Larger errors converge faster. For example, a 0.1 s error gives a Lerp rate of 0.4 per
        // second in Update.
        towardsSpeed = Mathf.Abs( timeDiff ) * speedCorrMagicConst;
    }

    void HandleLevelLoadStarts( int levelID )
    {
        InitCurrentInputTab( levelID );
    }

    void HandleGameStart()
    {
        Debug.Log( "[GalmeLor] GameTimer.HandleGameStart: Time.time = " + Time.time );

        deltaSteps = 0;

        skipFramesFromCorrectTime = 4;

        if ( Settings.Instance == null )
        {
            gcCollectInterval = -1;
        }
        else
        {
            // Maps the settings option to a frame interval. With no Settings instance, periodic
            // collection stays off.
            switch ( Settings.Instance.currentGCCollectOption )
            {
                case Settings.GCCollectOption.off:
                    gcCollectInterval = -1;
                    break;
                case Settings.GCCollectOption._1:
                    gcCollectInterval = 1;
                    break;
                case Settings.GCCollectOption._5:
                    gcCollectInterval = 5;
                    break;
                case Settings.GCCollectOption._15:
                    gcCollectInterval = 15;
                    break;
                case Settings.GCCollectOption._30:
                    gcCollectInterval = 30;
                    break;
                case Settings.GCCollectOption._45:
                    gcCollectInterval = 45;
                    break;
                case Settings.GCCollectOption._60:
                    gcCollectInterval = 60;
                    break;
                case Settings.GCCollectOption._120:
                    gcCollectInterval = 120;
                    break;
                case Settings.GCCollectOption._240:
                    gcCollectInterval = 240;
                    break;
            }
        }

        // Enables the component before InitLevel so LateUpdate starts stepping on this level's
        // values.
        enabled = true;
        InitLevel( GameManager.Instance.currentLevelID );

    }

    void HandleGameOver()
    {
        // Also handles OnGameLevelWin; on a win this method leaves the music running.
        if ( !GameManager.Instance.levelWin )
        {
            StopMusic();
        }

        enabled = false;
    }


    void InitLevel( int id )
    {
        currentLevelID = id;

        float steps = beatStepsInterval;
        currentBPM = LevelManager.Instance.currentLevelInfo.BPM;
        // Seconds per beat, split into beatStepsInterval steps below.
        float secondsPerBeat = 60.0f / currentBPM;
        currentStepInterval = ( 60.0f / currentBPM ) / steps;

        // The first step fires one interval after StartTime. Input timing is kept 10% of a step
        // later.
        nextStepTime = currentStepInterval + StartTime;
        nextStepInputTime = nextStepTime + currentStepInterval * 0.1f;
        stepsCount = startStep;
        currentBeatsCounter = 1 + startStep;
        currentStepsCounter = 1 + startStep;
        // Because of the inverted setter, assigning -StartTime makes GameTime read StartTime right
        // away, so the clock begins at startStep.
        GameTime = -StartTime;
        setFirstCurrentStepFactor = true;
        waitingForFirstBeat = true;

        // Gives 5 units of travel per step. For example, a 0.25 s interval gives a speed of 20.
        // The value also becomes the base for CorrectTime's scaling.
        playerSpeed = 5.0f / currentStepInterval;
        startPlayerSpeed = playerSpeed;
        towardsTargetPlayerSpeed = playerSpeed;
        Debug.LogWarning( "[GalmeLor] Step Interval = " + currentStepInterval );
        Debug.Log( "[GalmeLor] GameTimer.InitLevel: [END] Time.time = " + Time.time );

        // A level starting at step 0 begins silent, and MusicVolumeUp fades it in. With music off,
        // the volume stays at 0.
        if ( startStep == 0 )
        {
            musicSource.volume = 0;
        }

        if ( !SoundManager.Instance.music_on )
        {
            musicSource.volume = 0;
        }

        PlayMusic( StartTime );
        // Stops any earlier fade before a new one may start.
        StopCoroutine( "MusicVolumeUp" );
        if ( startStep == 0 && SoundManager.Instance.music_on )
        {
            StartCoroutine( "MusicVolumeUp" );
        }
    }

    int FindLastStraightId( int fromStep, int straightLength = 3 )
    {
        Debug.LogError( "FindLastStraightId: fromStep = " + fromStep );
        int straightCount = 0;
        for ( int i = fromStep; i <= fromStep + straightLength; i++ )
        {
            Brick tmpBrick = SceneLookManager.Instance.GetBrickWithDepth( i );
            if ( tmpBrick.waitForInput || tmpBrick.GetInputNextBrick() == null )
            {
                Debug.LogError( "FindLastStraightId: break;" );
                break;
            }
            else
            {
                straightCount++;
            }

            if ( straightCount > straightLength )
            {
                Debug.LogError( "FindLastStraightId: return fromStep = " + fromStep );
                return fromStep;
            }
        }

        straightCount = 0;
        for ( int i = fromStep; i > 0; i-- )
        {
            Brick tmpBrick = SceneLookManager.Instance.GetBrickWithDepth( i );
            Debug.LogError( "i = " + i + "; SceneManager.Instance.levelGraph[ i ][ 0 ].name = " + tmpBrick.name + ", waitForInput = " + tmpBrick.waitForInput );
            if ( tmpBrick.waitForInput || tmpBrick.GetInputNextBrick() == null )
            {
                straightCount = 0;
            }
            else
            {
                straightCount++;
            }

            if ( straightCount >= straightLength )
            {
                Debug.LogError( "FindLastStraightId: return i = " + i );
                return i;
            }
        }

        Debug.LogError( "FindLastStraightId: return 0!" );
        return 0;
    }

    void InitCurrentInputTab( int levelID )
    {
        // Loads the music clip first, then the input tab. The tap count is the number of '1'
        // characters minus the stopAndWait bricks. For example, 12 ones and 2 such bricks give 10.
        expectedInputTapCount = 0;

        LoadMusicForLevel( levelID );

        try
        {
            string inputFileString = ( Resources.Load( LevelManager.Instance.currentLevelInfo.inputFileName ) as TextAsset ).text;
            currentInputTab = new bool[inputFileString.Length];

            for ( int i = 0; i < currentInputTab.Length; i++ )
            {
                if ( inputFileString[i] == '1' )
                {
                    currentInputTab[i] = true;
                }
            }
        }
        catch ( Exception e )
        {
            Debug.Log( "InitCurrentInputTab: e.Message = " + e.Message );
            // A missing resource or any other exception leaves an empty tab, which makes
            // UseInputTab return false.
            currentInputTab = new bool[0];
        }

        for ( int i = 0; i < currentInputTab.Length; i++ )
        {
            if ( currentInputTab[i] )
                expectedInputTapCount++;
        }

        int stopAndWaitCount = SceneLookManager.Instance.GetBricksOfTypeCount( Brick.BehaviourType.stopAndWait );

        expectedInputTapCount -= stopAndWaitCount;
    }

    IEnumerator MusicVolumeUp()
    {
        float vol = 0;
        musicSource.volume = vol;

        WaitForFixedUpdate frameWait = new WaitForFixedUpdate();

        // Waits 0.5 s, then snaps MusicTime to GameTime before the fade starts.
        yield return new WaitForSeconds( 0.5f );

        if ( debugTxt )
        {
            debugTxt.text = "[0.5s]: MusicTime = " + MusicTime.ToString( "0.00" ) + ", GameTime = " + GameTime.ToString( "0.00" ) + " (delta = " + ( GameTime - MusicTime ).ToString( "0.00" ) + ")";
        }

        MusicTime = GameTime;

        do
        {
            // Adds 0.015 per fixed update, about 67 updates to full volume. Game over stops the
            // fade at its current volume.
            vol += 0.015f;
            yield return frameWait;
            if ( GameManager.Instance.gameOver )
            {
                yield break;
            }

            musicSource.volume = vol;

        } while ( vol < 1 );

        musicSource.volume = 1;
    }

    IEnumerator MusicVolumeDown()
    {
        float vol = 1;

        WaitForFixedUpdate frameWait = new WaitForFixedUpdate();

        do
        {
            // Subtracts 0.02 per fixed update, 50 updates, then stops playback.
            vol -= 0.02f;
            yield return frameWait;

            musicSource.volume = vol;
        } while ( vol > 0 );

        musicSource.volume = 0;
        musicSource.Stop();
    }

    public void PlayMusic( float fromTime = 0.0f )
    {
        MusicTime = fromTime;
        musicSource.Play();
        // Blocks CorrectTime's music fix until the delayed check finishes. The check is started by
        // name so StopMusic can stop it.
        baseMusicFixDone = false;
        StartCoroutine( "DelayedMusicSyncCheck", fromTime );
        Debug.Log( "[GalmeLor] musicSource.isPlaying = " + musicSource.isPlaying + ", fromTime = " + fromTime );
    }

    float musicStartTime;

    public void StopMusic()
    {
        StopCoroutine( "MusicVolumeUp" );
        StopCoroutine( "MusicVolumeDown" );
        StopCoroutine( "DelayedMusicSyncCheck" );

        // On a win the music fades out; otherwise it stops at once.
        if ( GameManager.Instance.levelWin )
        {
            StartCoroutine( "MusicVolumeDown" );
        }
        else
        {
            musicSource.Stop();
        }
    }

    IEnumerator DelayedMusicSyncCheck( float fromTime = 0.0f )
    {
        WaitForSeconds wait = new WaitForSeconds( 0.25f );

        fromTime += 0.25f;

        // Expected music time later becomes Time.time - musicStartTime, which CorrectTime compares
        // against.
        musicStartTime = Time.time - StartTime;

        yield return wait;

        float currentTime = Time.time - StartTime;

        float hardTimeDiff = currentTime - musicStartTime - musicSource.time + fromTime;

        // Sets the position to the increased fromTime plus the wall time elapsed since
        // musicStartTime. For example, fromTime 2 and 0.26 s elapsed gives 2.51.
        musicSource.time = musicSource.time + hardTimeDiff;

        baseMusicFixDone = true;
    }

    public void SetPause( bool pause )
    {
        // Disabling the component stops LateUpdate stepping while paused.
        enabled = !pause;

        if ( pause )
        {
            musicSource.Pause();
        }
        else
        {
            musicSource.Play();
        }
    }

    float slowDownSpeed;
    float slowDownMinValue;
    public void SlowDown( float speed = 3.0f, float minValue = 0.0f )
    {
        slowDownSpeed = speed;
        slowDownMinValue = minValue;
        // Restarting by name keeps a single slow-down coroutine running.
        StopCoroutine( "SlowDownCor" );
        StartCoroutine( "SlowDownCor" );
    }

    IEnumerator SlowDownCor()
    {
        float timeScale = Time.timeScale;

        do
        {
            yield return null;
            // Uses unscaled time because scaled delta shrinks as timeScale drops. For example,
            // speed 3 takes timeScale from 1 to 0 in about a third of a real second, with music
            // pitch following.
            timeScale -= Time.unscaledDeltaTime * slowDownSpeed;

            if ( timeScale < slowDownMinValue )
            {
                timeScale = slowDownMinValue;
            }

            Time.timeScale = timeScale;
            musicSource.pitch = timeScale;
        } while ( timeScale > slowDownMinValue );

        Time.timeScale = slowDownMinValue;
        musicSource.pitch = slowDownMinValue;
    }

    public void DisableSlowDown()
    {
        StopCoroutine( "SlowDownCor" );
        Time.timeScale = 1.0f;
        musicSource.pitch = 1f;
    }

    public bool UseInputTab()
    {
        // Requires InitCurrentInputTab to have run so currentInputTab is set.
        return ( currentInputTab.Length != 0 );
    }

    bool _loaded;

    public void StartTimeFromServerRequest()
    {
        StartCoroutine( GetTimeFromServerCor() );
    }

    IEnumerator GetTimeFromServerCor()
    {
        DateTime timeFromServer = new DateTime();

        WWW www = new WWW( ParametersFromConfig.GAME_TIME_SERVER_URL );
        yield return www;

        try
        {
            timeFromServer = DateTime.Parse( www.text );
        }
        catch ( Exception ex )
        {
            if ( www.error != null )
            {
                if ( OnTimeFromServerRecieved != null )
                {
                    OnTimeFromServerRecieved( new DateTime( 0 ) );
                }
                yield break;
            }
        }

        if ( OnTimeFromServerRecieved != null )
        {
            OnTimeFromServerRecieved( timeFromServer );
        }
    }
}

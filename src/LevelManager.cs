/*
 * Keeps the catalogue of playable levels and loads one level at a time as an additive scene on top
 * of the main scene. Release levels live in levelsInfoList and are addressed by the levelID stored
 * in each entry, while negative IDs select entries in levelsInDevelopement. A start request passes
 * the lock and unlock checks, then LoadLevel starts the LoadLevelAdditive coroutine. The coroutine
 * fades the screen, loads the scene, applies the level's lighting, fog and brick look, and raises
 * OnLevelLoadIsDone. The loadingLevel flag stops a second load from starting while one is running,
 * and UnloadLoadedLevel undoes the camera and lighting changes and unloads the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class LevelManager : MonoBehaviour 
{
    private static LevelManager instance;
	public LevelInfo levelInDevelopement;
    /// <summary>
    /// Level ID whose ambient and fog colours, default colours and brick texture are used whenever
    /// a negative (in-development) level is loaded.
    /// </summary>
    public int getLevelInDevelopementColorsFromLevelWithID;
	/// <summary>
	/// Addressed by negative IDs: ID -1 maps to element 0 and -3 maps to element 2.
	/// </summary>
	public LevelInfo[] levelsInDevelopement;
    static public string mainSceneName = "Main";

    /// <summary>
    /// Release levels in list order; positions in this list are the "index" values, which are
    /// separate from the levelID each entry stores.
    /// </summary>
    public List<LevelInfoObject> levelsInfoList = new List<LevelInfoObject>();

    /// <summary>
    /// These numeric values are compared with the levelID stored in each LevelInfo; none (-1)
    /// matches the "no current level" value of currentLevelID.
    /// </summary>
    public enum LevelID
    {
        none = -1,
        Desert = 0,
        Cave = 1,
        Prelude = 2,
        Ocean = 3,
        Lava = 4,
        Winter = 5,
        Castle = 6,
        Island = 7,
        City = 8,
        Cosmos = 9,
        Cloud = 10,
    }

    [System.Serializable]
    public struct LevelInfoObject
    {
        public LevelInfoData LevelInfoDataRef;
    }

    /// <summary>
    /// Finds the scene's LevelManager on first access and caches it; it returns null while none
    /// exists, so members such as IsBusy need one in the scene.
    /// </summary>
    public static LevelManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(LevelManager)) as LevelManager;

                if (instance == null)
                {
                    instance = FindObjectOfType<LevelManager>();
                }

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    public LevelInfo currentLevelInfo;
    public Action<int> OnLevelLoadStarts;
    public Action<int> OnLevelLoadIsDone;
    public Action OnLevelUnload;
    public Action<int> OnLevelStarts;

    /// <summary>
    /// Stays -1 until the first load, then holds the ID last passed to LoadLevelAdditive; reload,
    /// next-level and OnLevelStarts all read it.
    /// </summary>
    private int currentLevelID = -1;
    /// <summary>
    /// True from early in a load until the colours are applied; LoadLevel and the coroutine both
    /// refuse to start while it is set.
    /// </summary>
    private bool loadingLevel;

    public bool canShowOldTutorial;

    public int LevelsCount
    {
        get { return levelsInfoList.Count; }
    }

    public int GetLevelInfoLength
    {
        get { return levelsInfoList.Count; }
    }

    /// <summary>
    /// A negative index reads levelsInDevelopement with the same mapping as negative IDs; a
    /// non-negative index reads levelsInfoList by position, not by levelID.
    /// </summary>
    public LevelInfo GetLevelInfoWithIndex(int index)
    {
        if (index < 0)
        {
            return levelsInDevelopement[(-index) - 1];
        }
        return levelsInfoList[index].LevelInfoDataRef.levelInfo;
    }

    public LevelInfo GetLevelInfoWithName(string levelName)
    {
        for (int a = 0; a < GetLevelInfoLength; a++)
        {
            if (levelsInfoList[a].LevelInfoDataRef.levelInfo.levelName == levelName)
            {
                return levelsInfoList[a].LevelInfoDataRef.levelInfo;
            }
        }
        Debug.Log("There is no LevelInfo with levelName = " + levelName + " in levelsInfo tab");
        return null;
    }

    /// <summary>
    /// Returns the position in levelsInfoList of the first entry with this name, not its stored
    /// levelID, or -1 if no entry has it.
    /// </summary>
    public int GetLevelIDWithName(string levelName)
    {
        for (int a = 0; a < GetLevelInfoLength; a++)
        {
            if (levelsInfoList[a].LevelInfoDataRef.levelInfo.levelName == levelName)
            {
                return a;
            }
        }
        Debug.Log("[GalmeLor] assert error, There is no LevelInfo with levelName = " + levelName + " in levelsInfo tab");
        return -1;
    }

    /// <summary>
    /// The scan covers the whole list, so with duplicate IDs the last match wins; if nothing
    /// matches, the index stays 0 and the first entry is returned rather than null.
    /// </summary>
    public LevelInfo GetLevelInfoWithID(int levelID)
    {
        if (levelID < 0)
        {
            return levelsInDevelopement[(-levelID) - 1];
        }
        int indexInTheList = 0;

        for (int i = 0; i < levelsInfoList.Count; i++)
        {
            if ((int)levelsInfoList[i].LevelInfoDataRef.levelInfo.levelID == levelID)
            {
                indexInTheList = i;
            }
        }
        return levelsInfoList[indexInTheList].LevelInfoDataRef.levelInfo;
    }

    /// <summary>
    /// Stops at the first match; only -1 yields -1, and any other unknown ID yields 0.
    /// </summary>
    public int GetLevelIndexWithLevelID(int levelID)
    {
        if (levelID == -1)
        {
            return -1;
        }
        int indexInTheList = 0;

        for (int i = 0; i < levelsInfoList.Count; i++)
        {
            if ((int)levelsInfoList[i].LevelInfoDataRef.levelInfo.levelID == levelID)
            {
                indexInTheList = i;
                break;
            }
        }
        return indexInTheList;
    }

    public int GetLevelIDWithIndex(int levelIndex)
    {
        return (int)levelsInfoList[levelIndex].LevelInfoDataRef.levelInfo.levelID;
    }

    public int GetIndexOfLevelInfo(LevelInfo levelInfo)
    {
        for (int a = 0; a < levelsInfoList.Count; a++)
        {
            if (levelsInfoList[a].LevelInfoDataRef.levelInfo == levelInfo)
            {
                return a;
            }
        }
        return -1;
    }

    public bool isLevelLoaded;

    /// <summary>
    /// Negative IDs give an empty string without reading levelsInDevelopement.
    /// </summary>
    public string GetLevelName(int levelID)
    {
        if (levelID < 0)
        {
            return string.Empty;
        }
        return GetLevelInfoWithID(levelID).levelName;
    }

    static public bool IsBusy
    {
        get { return Instance.loadingLevel; }
    }

    /// <summary>
    /// Records the menu position first, even when a later check returns early, and then starts only
    /// in-development or unlocked levels.
    /// </summary>
    public void StartLevelButtonPressed(int levelID)
    {
        if (!GameDataManager.Instance.IsLevelUnlockedTemporary(levelID))
        {
            GameDataManager.SetInt(GameDataManager.PrefsType.levelIndexInMainMenu, LevelManager.Instance.GetLevelIndexWithLevelID(levelID));// quick save
        }
        if (GameManager.blockButtons)
        {
            return;
        }

        if (LevelSelectBoardController.ignoreStartGameButton)
        {
            return;
        }
        if ((levelID < 0) || GameDataManager.Instance.IsLevelUnlocked(levelID))
        {
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrMainMenu_PlayGame, Instance.GetLevelInfoWithID(levelID).levelName);
            ExponeaManager.Instance.startLevelParameters.startCause = ExponeaManager.StartLevelParameters.StartCause.menu;

			// When a video tutorial exists for this level, the video is shown instead of loading
			// here, and the old tutorial is suppressed.
			if (VideoTutorialController.IsVideoAvailable((LevelManager.LevelID)levelID))
			{
				VideoTutorialController.Instance.Show((LevelManager.LevelID)levelID);
                canShowOldTutorial = false;
			}
			else
			{
				LoadLevel(levelID);
			}
        }
    }

    /// <summary>
    /// StartCoroutine runs the coroutine body up to its first yield at once, so loadingLevel is
    /// already true when this returns and a second call in the same frame is ignored.
    /// </summary>
    public void LoadLevel(int levelID)
    {
        if (loadingLevel)
        {
            return;
        }
        // WaitForSeconds in the coroutine counts scaled time, so a time scale of zero would stall
        // the load at its first delay.
        Time.timeScale = 1;
        isLevelLoaded = true;
        StartCoroutine(LoadLevelAdditive(levelID));
    }

    public void ReloadLevel()
    {
        LoadLevel(currentLevelID);
    }

    /// <summary>
    /// With no current level (-1) this loads ID -1, the first in-development level; otherwise it
    /// loads the entry after the current one in list order. On the last entry that index is past
    /// the end of the list, which is the case CanShowNextLevelButton reports as false.
    /// </summary>
    public void LoadNextLevel()
    {
        if (currentLevelID == -1)
        {
            LoadLevel(currentLevelID);
        }
        else
        {
            LoadLevel(GetLevelIDWithIndex(GetLevelIndexWithLevelID(currentLevelID) + 1));
        }
    }

    /// <summary>
    /// Example: with 11 entries and the current level at index 10, 11 &lt; 11 is false, so the next
    /// button stays hidden.
    /// </summary>
    public bool CanShowNextLevelButton()
    {
        if (currentLevelID < 0)
        {
            return false;
        }
        return (GetLevelIndexWithLevelID(currentLevelID) + 1) < GetLevelInfoLength;
    }

    private bool debug;

    /// <summary>
    /// Each yield lets frames render, so the fade and the progress bar keep animating while the
    /// level loads.
    /// </summary>
    IEnumerator LoadLevelAdditive(int levelID)
    {
        int levelIndex = GetLevelIndexWithLevelID(levelID);
        if (debug)
        {
            Debug.Log("1 LoadLevelAdditive: levelID = " + levelID + ", loadingLevel = " + loadingLevel + ", ignoreStartGameButton = " + LevelSelectBoardController.ignoreStartGameButton + ", timeScale = " + Time.timeScale + ", levelIndex = " + levelIndex);
        }
        if (loadingLevel)
        {
            yield break;
        }
        if (debug)
        {
            Debug.Log("1111 LoadLevelAdditive: levelID = " + levelID + ", loadingLevel = " + loadingLevel + ", ignoreStartGameButton = " + LevelSelectBoardController.ignoreStartGameButton);
        }
        if (debug)
        {
            Debug.Log("2 LoadLevelAdditive: levelID = " + levelID);
        }
        GameTimer.Instance.StopMusic();

        BoardManager.Instance.SwitchBoard(BoardManager.Board.loading);
		LevelSelectBoardController.Instance.FadeAndDisableWhole3DObject();

        loadingLevel = true;
        // Gives the menu fade time to run before the loading overlay appears.
        yield return new WaitForSeconds(0.5f);
        FadePlaneAndLoadingInfoControler.Instance.Show(2.0f, 1.0f);
        // Both values are set before the scene loads, so ReloadLevel and the listeners already see
        // the new level while it is still loading.
        currentLevelID = levelID;
        if (levelID < 0)
        {
            currentLevelInfo = levelsInDevelopement[(-levelID) - 1];
        }
        else
        {
            currentLevelInfo = GetLevelInfoWithID(levelID);
        }
        if (debug)
        {
            Debug.Log("2,5 LoadLevelAdditive: levelID = " + levelID + ", currentLevelInfo = " + currentLevelInfo.levelName + ", currentLevelInfo.levelID " + currentLevelInfo.levelID);
        }
	    EventManager.TrackEvent(EventManager.EventType.level_start, currentLevelInfo.levelName);
        
        // A per-level PlayerPrefs key makes the funnel event fire only the first time that level
        // is started.
        string levelPlayedFunnelPrefsString = "LEVEL_START_FUNNEL_" + currentLevelInfo.levelName;
        if (GameDataManager.PlayerPrefsGetInt(levelPlayedFunnelPrefsString) == 0)
        {
	        GameDataManager.PlayerPrefsSetInt(levelPlayedFunnelPrefsString, 1);
            EventManager.TrackEvent(EventManager.EventType.LEVEL_START_FUNNEL_X, currentLevelInfo.levelName);
        }
	    
        // Waits at least one frame and then until the fade overlay reports ready, so the scene
        // loads behind a covered screen.
        do
        {
            yield return 0;
        }
        while (!FadePlaneAndLoadingInfoControler.Instance.ready);
        if (debug)
        {
            Debug.Log("3 LoadLevelAdditive: levelID = " + levelID);
        }
        // Additive mode keeps the main scene loaded; UnloadLoadedLevel later removes only this
        // level scene.
        AsyncOperation async = SceneManager.LoadSceneAsync(currentLevelInfo.sceneName, LoadSceneMode.Additive);
        if (OnLevelLoadStarts != null)
        {
            OnLevelLoadStarts(levelID);
        }
        if (debug)
        {
            Debug.Log("4 LoadLevelAdditive: levelID = " + levelID);
        }
        while (!async.isDone)
        {
            // Unity's load progress stops at 0.9 until scene activation, so adding 0.1 lets the
            // bar reach full.
            FadePlaneAndLoadingInfoControler.Instance.ShowProgress(async.progress + 0.1f);            
            yield return 0;
        }
        FadePlaneAndLoadingInfoControler.Instance.ShowProgress(1);        
        if (debug)
        {
            Debug.Log("5 LoadLevelAdditive: levelID = " + levelID);
        }
        yield return new WaitForSeconds(0.1f);
        FadePlaneAndLoadingInfoControler.Instance.HideProgress();        
        // For in-development levels both the colour source and levelIndex switch to the configured
        // release level, so the brick texture below also comes from that level.
        int colorsLevelID = levelID;
        if (colorsLevelID < 0)
        {
            colorsLevelID = getLevelInDevelopementColorsFromLevelWithID;
            levelIndex = GetLevelIndexWithLevelID(colorsLevelID);
        }

        RenderSettings.ambientLight = Instance.levelsInfoList[Instance.GetLevelIndexWithLevelID(colorsLevelID)].LevelInfoDataRef.levelColorInfo.ambientColor;        
        CameraMove.Instance.gameCamera.clearFlags = CameraClearFlags.Color;
        RenderSettings.fogColor = Instance.levelsInfoList[Instance.GetLevelIndexWithLevelID(colorsLevelID)].LevelInfoDataRef.levelColorInfo.fogColor;
        CameraMove.Instance.gameCamera.backgroundColor = Instance.levelsInfoList[Instance.GetLevelIndexWithLevelID(colorsLevelID)].LevelInfoDataRef.levelColorInfo.fogColor;
        // A start and end distance of zero both mean the level has no fog.
        if (currentLevelInfo.fogDistanceStart == 0 && currentLevelInfo.fogDistanceEnd == 0)
        {
            RenderSettings.fog = false;
        }
        else
        {
            RenderSettings.fog = true;
            RenderSettings.fogStartDistance = currentLevelInfo.fogDistanceStart;
            RenderSettings.fogEndDistance = currentLevelInfo.fogDistanceEnd;
        }
        GameColorManager.Instance.SetCurrentColorsDescriptionToLevelsDefaultColors(colorsLevelID);

        if (debug)
        {
            Debug.Log("6 LoadLevelAdditive: levelID = " + levelID);
        }
        yield return new WaitForSeconds(0.1f);
        // Loading is marked done before ForceOnColorChanged, so listeners of the colour change
        // already see IsBusy as false.
        loadingLevel = false;

        GameColorManager.Instance.ForceOnColorChanged();
        yield return new WaitForSeconds(0.2f);

        // Both brick materials get the level's shader, but only the default material gets the
        // texture below.
        SceneLookManager.Instance.defaultBrickMaterialInstance.shader = currentLevelInfo.brickShader;
        SceneLookManager.Instance.disabledBrickMaterialInstance.shader = currentLevelInfo.brickShader;
        // MainTextureChange replaces the main texture. ScaledTexture sets a named texture property
        // with a uniform scale and clears the main texture. DefaultSetting only clears the main
        // texture. A texture that fails to load logs an error and leaves the material unchanged.
        switch(Instance.levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.textureType)
		{
			case BrickTextureInfo.TextureType.MainTextureChange:
				Texture2D tex = Resources.Load<Texture2D>(levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.nameOfTexture);
				if (!tex) 
				{ 
					Debug.LogError("Resources/Textures/lod could not be loaded!"); 
				}
				else
				{            
					SceneLookManager.Instance.defaultBrickMaterialInstance.mainTexture = tex;
				}
			break;
			case BrickTextureInfo.TextureType.ScaledTexture:
				Texture2D tex2 = Resources.Load<Texture2D>(Instance.levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.nameOfTexture);
				if (!tex2) 
				{ 
					Debug.LogError("Resources/" + Instance.levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.nameOfTexture + " could not be loaded!"); 
				}
				else
				{            
					float scale = Instance.levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.textureScale;
					SceneLookManager.Instance.defaultBrickMaterialInstance.SetTexture(Instance.levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.textureFieldName, tex2 );
					SceneLookManager.Instance.defaultBrickMaterialInstance.SetTextureScale( Instance.levelsInfoList[levelIndex].LevelInfoDataRef.brickTextureInfo.textureFieldName, new Vector2( scale, scale ) );
					SceneLookManager.Instance.defaultBrickMaterialInstance.mainTexture = null;
				}
			break;
			case BrickTextureInfo.TextureType.DefaultSetting:
				SceneLookManager.Instance.defaultBrickMaterialInstance.mainTexture = null;
			break;
		}
        
        // UnloadLoadedLevel switches this camera back on.
        SceneLookManager.Instance.SetBgCameraActive( false );
        if (OnLevelLoadIsDone != null)
        {
            OnLevelLoadIsDone(levelID);
        }
        else
        {
            Debug.Log("OnLevelLoadIsDone==null");
        }
        // The garbage collection runs after a short delay, before the overlay starts fading out.
        yield return new WaitForSeconds(0.5f);
        System.GC.Collect();
        FadePlaneAndLoadingInfoControler.Instance.Hide(4);
        if (debug)
        {
            Debug.Log("END LoadLevelAdditive: levelID = " + levelID);
        }
    }

    /// <summary>
    /// Without energy the energy panel opens instead, and OnLevelStarts is not raised.
    /// </summary>
    public void StartLevelGameplay()
    {
        if (EnergyManager.Instance.HasEnergy())
        {
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrLevelStart_Start, Instance.currentLevelInfo.levelName);
            GameplayBoardController.Instance.Show(GameplayBoardController.State.gameplay);
            if (OnLevelStarts != null)
            {
                OnLevelStarts(currentLevelID);
            }
        }
        else
        {
            GameManager.Instance.ShowEnergyPanel(true);
        }
    }

    public void CancelLevelStart()
    {
        GameplayProgressController.Instance.HideMarkers();
    }

    public void EditorLevelLoadEmulation()
    {
        Debug.Log("EditorLevelLoadEmulation");
    }

    void EditorForceColors()
    {
        GameColorManager.Instance.ForceOnColorChanged();
    }

    /// <summary>
    /// The old-tutorial flag is reset even when no level is loaded; the rest runs only once per
    /// load, guarded by the isLevelLoaded flag that LoadLevel sets.
    /// </summary>
    public void UnloadLoadedLevel()
    {
        canShowOldTutorial = true;
        if (!isLevelLoaded)
        {
            return;
        }
        isLevelLoaded = false;
        if (GameManager.Instance.paused)
        {
            GameManager.Instance.ClearPauseFlag();
        }

        // Reverses the Color clear flags that were set during loading.
        CameraMove.Instance.gameCamera.clearFlags = CameraClearFlags.Depth;
        {//clean up from previous level
            PlayerMovingTowards.Instance.ResetTrans();
        }
        if (currentLevelInfo != null)
        {
            // Covers the screen at once before the scene is unloaded.
            FadePlaneAndLoadingInfoControler.Instance.ShowImmediately();
            SceneManager.UnloadSceneAsync(currentLevelInfo.sceneName);
        }
        // Restores the menu ambient light and the background camera that was switched off when
        // loading finished.
        RenderSettings.ambientLight = GameColorManager.Instance.menuAmbientColor;        
        SceneLookManager.Instance.SetBgCameraActive(true);

        if (OnLevelUnload != null)
        {
            OnLevelUnload();
        }
    }
}

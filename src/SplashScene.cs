/*
 * Runs the splash scene: keeps listed objects alive across loads, starts the plugin manager and
 * waits the configured number of seconds. It then loads the main scene additively, fades the
 * splash visuals and background out, and unloads the Loading scene. The wait comes from a remote
 * parameter read when the plugin manager reports ready, with 6 as the fallback. Update spins
 * decorative transforms and bounces the fill image back and forth. The A, 0 and B entry points
 * store an A/B test value and load the menu straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class SplashScene : MonoBehaviour 
{
	public bool DEBUG_waitForButton;

	public Image img;
	public Text txt;
	public GameObject[] objToDisable;

	public Image fillImage;
	public Image[] animImages;
	public Transform[] rotateTrans;
	public float[] rotateSpeed;

	public SpriteRenderer bgSpriteRenderer;

	public Camera splashScreenCamera;

	public GameObject[] dontDestroyThisObjects;



	Color c1, c0;
	public GameObject[] debugButtons;
	float currentFilling;
	float speed = 0.033f;

	/// <summary>
	/// Zero until PMIsReady sets it. The wait loop checks it after every second, so a value
	/// arriving mid-wait still counts, and at least one second always passes.
	/// </summary>
	int waitInSplashSceneInSeconds;

	IEnumerator Start()
	{
		if(PluginManager.IsPluginManagerReady)
		{
			PMIsReady();
		}
		else
		{
			PluginManager.PluginManagerIsReadyEvent += PMIsReady;
		}

		for (int i = 0; i < dontDestroyThisObjects.Length; i++) {
			DontDestroyOnLoad (dontDestroyThisObjects [i]);
		}

		c1 = img.color;
		c0 = c1;
		c0.a = 0;
		
		float startTime = Time.time;
		yield return new WaitForSeconds(0.1f);
		PluginManager.StartPluginManager();
		int elapsedSeconds = 0;
		do
		{
			elapsedSeconds++;
			yield return new WaitForSeconds(1f);
		}while(elapsedSeconds < waitInSplashSceneInSeconds);
		// With this set, the splash stays up until a debug entry point loads the menu.
		if(DEBUG_waitForButton)
			yield break;

		StartCoroutine(LoadMenuScene());
	}
	
	IEnumerator LoadMenuScene()
	{
		for(int i=0; i<debugButtons.Length; i++)
		{
			debugButtons[i].SetActive(false);
		}
		LevelManager.mainSceneName = "Main";
		AsyncOperation async = SceneManager.LoadSceneAsync(LevelManager.mainSceneName, LoadSceneMode.Additive);
		while(!async.isDone)
		{
			yield return null;
		}



		// Clearing only depth keeps the splash camera from painting its background over the newly
		// loaded scene.
		splashScreenCamera.clearFlags = CameraClearFlags.Depth;
		float speed = 5;
		float factor = 0;
		Color c1FillImage = fillImage.color;
		
		
		do
		{
			// Eases toward 1.1 so factor passes 1 and the loop ends; at 60 fps the first frame
			// gives about 0.09. Color.Lerp clamps, so any overshoot just yields transparent.
			factor = Mathf.Lerp(factor, 1.1f, Time.deltaTime * speed);
			
			img.color = Color.Lerp(c1, c0, factor);
			txt.color = Color.Lerp(c1, c0, factor);
			// The fill image fades from its own color, while the other graphics fade from img's
			// color.
			fillImage.color = Color.Lerp(c1FillImage, c0, factor);
			
			for(int i=0; i<animImages.Length; i++)
			{
				animImages[i].color = Color.Lerp(c1, c0, factor);
			}
			
			yield return 0;
		}
		while(factor < 1);

		float colorFactor = 1;
		do
		{
			// Linear fade of a white background over about one second.
			colorFactor -= Time.deltaTime;
			bgSpriteRenderer.color = new Color(1,1,1,colorFactor);
			yield return null;
		}
		while(colorFactor > 0);

		SceneManager.UnloadSceneAsync("Loading");
	}
	
	void Update()
	{
		for(int i=0; i<rotateTrans.Length; i++)
		{
			// rotateSpeed is in degrees per frame and needs an entry for each rotateTrans.
			rotateTrans[i].Rotate(0, 0, rotateSpeed[i]);
		}

		// fillClockwise doubles as the direction flag. At 0.033 per frame the fill takes about 30
		// frames from one end to the other, and the flag flips at each end.
		if(fillImage.fillClockwise)
		{
			currentFilling -= speed;
			if(currentFilling <= 0)
			{
				fillImage.fillClockwise = false;
			}
		}
		else
		{
			currentFilling += speed;
			if(currentFilling >= 1)
			{
				fillImage.fillClockwise = true;
			}
		}
		
		fillImage.fillAmount = currentFilling;

		// Quits whenever the app identifier differs from the expected one, checked every frame.
		if(Application.identifier != "com.rollingball.dancingball")
		{
			Application.Quit();
		}
	}

	public void Start0()
	{
		Debug.LogError("PrefsType.ABGameDesignTest set to 0 (group B)");
		GameDataManager.SetInt(GameDataManager.PrefsType.ABGameDesignTest, -2);
		StartCoroutine(LoadMenuScene());
	}

	public void StartA()
	{
		Debug.LogError("PrefsType.ABGameDesignTest set to 0 (group B)");
		GameDataManager.SetInt(GameDataManager.PrefsType.ABGameDesignTest, 0);
		StartCoroutine(LoadMenuScene());
	}

	public void StartB()
	{
		Debug.LogError("PrefsType.ABGameDesignTest set to 1 (group B)");
		GameDataManager.SetInt(GameDataManager.PrefsType.ABGameDesignTest, 1);
		StartCoroutine(LoadMenuScene());
	}

	void PMIsReady()
	{
		// Missing or non-numeric values fall back to 6 seconds.
		if(!int.TryParse(PluginManager.GetRemoteParameter("_GAME_WAIT_IN_SPLASH_SCENE_IN_SECONDS"), out waitInSplashSceneInSeconds))
		{
			waitInSplashSceneInSeconds = 6;
		}
	}

	float trigger0, trigger1;
	void Awake()
	{
		// Splits the screen into thirds truncated to whole pixels; a width of 1080 gives 356 and
		// 712.
		trigger0 = (int)(Screen.width * 0.33f);
		trigger1 = (int)(Screen.width * 0.66f);
	}

	/// <summary>
	/// A left mouse release in the left third calls StartA, in the middle Start0 and in the right
	/// StartB. It then disables this component, which also stops Update's spinning and fill
	/// animation.
	/// </summary>
	void UpdateInput()
	{
		if (Input.GetMouseButtonUp(0))
		{
			float mousePositionX = Input.mousePosition.x;
			
			if (mousePositionX < trigger0)
			{
				Debug.LogError("A");
				StartA();
			}
			else if (mousePositionX < trigger1)
			{
				Debug.LogError("0");
				Start0();
			}
			else
			{
				Debug.LogError("B");
				StartB();
			}

			enabled = false;
		}
	}
}

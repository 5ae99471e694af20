/*
 * Fades a full-screen plane in and out and shows a loading bar with progress text and rotating
 * parts. Show and Hide only set a direction and re-enable the component. Update then moves factor
 * toward 1 or 0, sets the plane's alpha to factor times enabledAlpha, and disables itself once
 * ready is set, hiding the plane after a fade-out. ShowImmediately and the progress methods take
 * effect at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadePlaneAndLoadingInfoControler : MonoBehaviour {

	public Image whitePlaneImage;
	public float enabledAlpha;
	public Image loadingFillImage;
	public Transform[] rotateTrans;
	public float[] rotateSpeed;
	public float[] rotationAt100Percent;
	public Text loadingProgressTxt;
	private GameObject loadingObject;
	[HideInInspector] public bool ready;
	private bool show;
	private Color currentColor;
	private float factor;
	private float speed = 2f;

	/// <summary>
	/// Found lazily with FindObjectOfType and cached; returns null while no instance exists.
	/// </summary>
	private static FadePlaneAndLoadingInfoControler instance = null;
	
	public static FadePlaneAndLoadingInfoControler Instance {
		get {
			if(instance == null) {
				instance =  GameObject.FindObjectOfType(typeof(FadePlaneAndLoadingInfoControler)) as FadePlaneAndLoadingInfoControler;
				if(instance == null) return null;
			}
			return instance;
		}
	}

	/// <summary>
	/// ready is already true, so the first Update only applies the colour and then disables the
	/// component.
	/// </summary>
	private void Start() {
		factor = 1f;
		currentColor = whitePlaneImage.color;
		currentColor.a = enabledAlpha;
		whitePlaneImage.enabled = false;
		show = false;
		ready = true;
		loadingObject = loadingFillImage.transform.parent.gameObject;
		loadingObject.SetActive(false);
	}

	public void ShowImmediately() {
		currentColor = whitePlaneImage.color;
		currentColor.a = 1f;
		whitePlaneImage.color = currentColor;
		factor = 1f;
		enabledAlpha = 1f;
		show = true;
		ready = true;
		whitePlaneImage.enabled = true;
	}

	/// <summary>
	/// factor restarts at 0 here, while Hide keeps it, so a fade-out begins from the current alpha.
	/// With the defaults, alpha rises from 0 to 0.5 over half a second.
	/// </summary>
	public void Show(float _speed = 2f, float _enabledAlpha = 0.5f) {

		if(show) return;

		factor = 0f;
		enabledAlpha = _enabledAlpha;
		speed = _speed;
		show = true;
		ready = false;
		whitePlaneImage.enabled = true;
		enabled = true;
	}

	public void Hide(float _speed = 2f) {

		if(!show) return;
		
		speed = _speed;
		show = false;
		ready = false;
		whitePlaneImage.enabled = true;
		enabled = true;
	}

	private void Update() {

		if(show) {
			factor += speed * Time.deltaTime;
			if(factor >= 1f) ready = true;
		} else {
			factor -= speed * Time.deltaTime;
			if(factor <= 0) ready = true;
		}

		currentColor.a = Mathf.Lerp(0f, enabledAlpha, factor);
		whitePlaneImage.color = currentColor;

		if(ready) {
			if(!show) whitePlaneImage.enabled = false;
			enabled = false;
		}
	}

	/// <summary>
	/// rotationAt100Percent is indexed alongside rotateTrans and needs at least as many entries.
	/// The text rounds up, so 0.421 shows "43 %".
	/// </summary>
	public void ShowProgress(float from0To1) {
		
		for(int a = 0; a < rotateTrans.Length; a ++) {
			rotateTrans[a].localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, rotationAt100Percent[a], from0To1));
		}

		loadingObject.SetActive(true);
		loadingFillImage.fillAmount = from0To1;
		loadingProgressTxt.text = Mathf.CeilToInt(from0To1 * 100f) + " %";
	}

	public void HideProgress() {

		for(int a = 0; a < rotateTrans.Length; a ++) {
			rotateTrans[a].localRotation = Quaternion.Euler(0f, 0f, 0f);
		}

		loadingFillImage.fillAmount = 0f;
		loadingObject.SetActive(false);
		loadingProgressTxt.text = string.Empty;
	}
}

/*
 * Scene element that starts its Animation when the controller reaches step sctivateOnStepNo. After
 * that it drifts along moveVector in world space and optionally blends its shared material toward
 * targetColor. Start registers it with SceneElementsEventsController and disables the component,
 * so Update runs only after StartAnim. On its step it stops following level color changes and is
 * set to deactivate once it goes off-screen or falls below y -50.
 */
using UnityEngine;

[SelectionBase]
public class SceneAnimationElement : SceneElementBase
{
	public int sctivateOnStepNo;
	public float speed;
	public bool changeColor;
	public Color targetColor;
	private Color color0;
	
	private Animation anim;
	public Vector3 moveVector;
	private float positionDisableTrigger = -50;
	
	private Transform trans;

	private Vector3 scale1;

	private Material mat;
	
	private float startAnimTime;
	private float factor;
	
	private void ApplyColorChanges()
	{
		if (mat != null)
			mat.color = GameColorManager.Instance.currentLevelColorsDescription.levelSceneElementMainColor;
	}
    
	private void Start()
	{
		GameColorManager.Instance.OnColorChanged += ApplyColorChanges;
		trans = transform;
		scale1 = trans.localScale;
		anim = trans.GetComponent<Animation>();
		if (changeColor)
		{
			for (var i = 0; i < trans.childCount; i++)
			{
				// The first child's material instance is given to the other children, so one color
				// change updates them all.
				if (i == 0)
					mat = trans.GetChild(i).GetComponent<Renderer>().material;
				else
					trans.GetChild(i).GetComponent<Renderer>().material = mat;
			}
			
			color0 = mat.color;
		}

		// If GameTimer does not exist yet, registration is retried after one second.
		if (GameTimer.Instance == null)
			Invoke(nameof(Handle), 1);
		else
			Handle();
		factor = 0;
		
		// Disabled here so Update does nothing until StartAnim enables it.
		enabled = false;
	}

	public override void DisableOnInvisible()
	{
		gameObject.SetActive(false);
	}

	public override void Handle()
	{
		unhandled = false;
		SceneElementsEventsController.Instance.AddElement(this);
	}

	public override void Unhandle()
	{
		GameColorManager.Instance.OnColorChanged -= ApplyColorChanges;
		unhandled = true;
		disableAfterBecameInvisible = true;
	}

	public override void HandleOnStep(int stepNo)
	{
		if (unhandled)
			return;
		if (sctivateOnStepNo == stepNo)
		{
			StartAnim();
			// Unhandle runs after the animation starts, so this element reacts to only one step.
			Unhandle();
		}
	}

	private void StartAnim()
	{
		factor = 0;
		startAnimTime = Time.time;
		anim.Play();
		enabled = true;
	}
        
	private void Update()
	{
		if (mat != null && factor < 1)
		{
			// Lerping toward 1.01 lets factor pass 1 and stop the blend. With speed 2 and a frame
			// time of 0.02, the first frame gives 1.01 x 0.04 = 0.0404.
			factor = Mathf.Lerp(factor, 1.01f, speed * Time.deltaTime);
			mat.color = Color.Lerp(color0, targetColor, factor);
		}
			
		trans.Translate(moveVector * Time.deltaTime, Space.World);

		if (trans.position.y < positionDisableTrigger)
			gameObject.SetActive(false);
	}

	private void OnBecameInvisible()
	{
		if(disableAfterBecameInvisible)
			gameObject.SetActive(false);
	}
}

/*
 * One reusable effect that flashes a stroke at a target. Show picks one of the renderers by index,
 * places and colors it, and Update grows it from scale0 to scale1 before deactivating the object.
 * Start makes every renderer share the first renderer's material instance and hides the object. It
 * also hooks game over and level win to hide the stroke, and color changes to recolor it.
 */
using UnityEngine;


public class Stroke : MonoBehaviour 
{
	public float speed = 3;
	public float offsetY;
	[Tooltip("From this scale to scale1")]
	public Vector3 scale0;
	[Tooltip("To this scale")]
	public Vector3 scale1;

	public MeshRenderer[] rend;
	Material mat;
	Transform trans;

	void Start ()
	{
		trans = transform;

		// Assigning the same instance means one color change recolors every renderer.
		mat = rend[0].material;
		for(int i=1; i<rend.Length; i++)
		{
			rend[i].material = mat;
		}
		
		mat.color = GameColorManager.Instance.GetGUIColor();
		gameObject.SetActive(false);
		GameManager.Instance.OnGameOver += HandleGameOver;
		GameManager.Instance.OnGameLevelWin += HandleGameOver;
		GameColorManager.Instance.OnColorChanged += HandleColorChange;
	}

	void HandleColorChange ()
	{
		mat.color = GameColorManager.Instance.GetGUIColor();
	}

	/// <summary>
	/// Shows the stroke of the given type at the target's position and rotation.
	/// </summary>
	/// <param name="strokeTypeIndex">Stroke type index.</param>
	/// <param name="targetTrans">Target trans.</param>
	public void Show(int strokeTypeIndex, Transform targetTrans)
	{
		// -1 means no stroke; a stroke already playing keeps going.
		if(strokeTypeIndex == -1)
		{
			return;
		}

		mat.color = PerfectTimeManager.Instance.currentColor;

		Vector3 position = targetTrans.position;
		Quaternion rotation = targetTrans.rotation;
		
		for(int i=0; i<rend.Length; i++)
		{
			// An index outside the array hides every renderer.
			rend[i].enabled = i == strokeTypeIndex;
		}

		if(offsetY != 0)
		{
			position += targetTrans.up * offsetY;
		}

		trans.position = position;
		
		trans.rotation = rotation;
		trans.localScale = scale0;

		showFactor = 0;
		enabled = true;
		gameObject.SetActive(true);
	}

    float showFactor;
    void Update()
    {
		// Targets 1.05 so showFactor passes 1 and the object deactivates; at speed 3 and 60 fps
		// that takes about 59 frames, roughly a second. Vector3.Lerp clamps, so the scale never
		// goes past scale1.
		showFactor = Mathf.Lerp(showFactor, 1.05f, speed * Time.deltaTime);
		trans.localScale = Vector3.Lerp(scale0, scale1, showFactor);
		if(showFactor > 1)
        gameObject.SetActive(false);
    }


    void HandleGameOver()
    {
        gameObject.SetActive(false);
    }
}

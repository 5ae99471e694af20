/*
 * Runs in edit mode and destroys its own GameObject once play mode starts.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorCamera : MonoBehaviour {

	void Awake () {
		if(Application.isPlaying)
		{
			Debug.LogWarning("Destroy EditorCamera");
			Destroy(gameObject);
		}
	}	
}

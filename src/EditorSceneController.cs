/*
 * A component with one public string field, inputFileName, and no behaviour.
 */
using UnityEngine;

public class EditorSceneController : MonoBehaviour {
	
	public string inputFileName;
	
}

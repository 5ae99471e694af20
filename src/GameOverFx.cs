/*
 * Explosion effect played at the player's position. Start registers the instance and hides the
 * object, so Instance stays null until Start has run. Show tints the material with the player
 * colour, places the effect with a random rotation, flashes a white plane, replays the animation
 * and hides the object after 2 s.
 */
using UnityEngine;

public class GameOverFx : MonoBehaviour {

	public Animation fbxAnim;
	
	private Transform trans;
	
	public Material explosionMaterial;
	
	private static GameOverFx instance = null;
	public static GameOverFx Instance {
		get {
			return instance;
		}
	}

	private void Start () {
		instance = this;
		trans = transform;
		gameObject.SetActive(false);
	}
	
	public void Show(Transform playerFixedTrans) {
		SceneLookManager.Instance.ShowWhitePlane(0.5f, 4.0f);
		explosionMaterial.color = GameColorManager.Instance.PlayerColor;
		gameObject.SetActive(true);
		trans.position = playerFixedTrans.position;
		trans.rotation = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
		
		// Rewind restarts the clip from the beginning when the effect plays again.
		fbxAnim.Rewind();
		fbxAnim.Play();
		Invoke("DisableGameObject", 2.0f);
	}
	
	private void DisableGameObject() {
		gameObject.SetActive(false);
	}
}

/*
 * Singleton effect that, when shown, moves to the player's position with the brick's rotation,
 * restarts its animation and deactivates itself in the first Update after the animation stops.
 */
using UnityEngine;

public class JumpFx : MonoBehaviour
{
	static JumpFx instance = null;
	public Animation fbxAnim;
	private Transform trans;
	public static JumpFx Instance
	{
		get { return instance; }
	}
	void Start ()
	{
		instance = this;
		trans = transform;
		gameObject.SetActive(false);
	}

	void Update()
	{
		if(!fbxAnim.isPlaying)
		{
			gameObject.SetActive(false);
		}
	}

	public void Show(Transform playerTrans, Transform brickTrans)
	{
		gameObject.SetActive(true);
		trans.position = playerTrans.position;
		trans.rotation = brickTrans.rotation;
		fbxAnim.Rewind();
		fbxAnim.Play();
	}

}

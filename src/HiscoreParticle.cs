/*
 * Moves a particle effect, stopped, onto a brick's pos0, so that a later Play call fires it there.
 */
using UnityEngine;

public class HiscoreParticle : MonoBehaviour
{
	private Transform trans;
	public ParticleSystem particle;
	// Use this for initialization
	void Start ()
	{
		trans = transform;
	}

	public void ShowOnBrick(Brick brick)
	{
		particle.Stop();
		trans.position = brick.pos0;
	}

	public void Play()
	{
		particle.Play();
	}

}

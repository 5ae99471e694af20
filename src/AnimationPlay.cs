using UnityEngine;

/// <summary>
/// Plays the object's Animation when the ball reaches a brick (a target of Brick.OnBall);
/// a continued game plays it from the time it would have reached.
/// </summary>
public class AnimationPlay : MonoBehaviour
{
    public void Play()
    {
        GetComponent<Animation>().Play();
    }

    public void PlayFromTime(float time)
    {
        Animation anim = GetComponent<Animation>();
        anim.Play();
        anim[anim.clip.name].time = time;
    }
}

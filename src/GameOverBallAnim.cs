/*
 * Finds the scene instance on demand and, when asked, moves a given ball under ballParent at its
 * local origin, then replays this object's Animation from the start.
 */
using UnityEngine;

public class GameOverBallAnim : MonoBehaviour
{
    private static GameOverBallAnim instance = null;
    public static GameOverBallAnim Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameOverBallAnim)) as GameOverBallAnim;

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    public Transform ballParent;

    Animation anim;

    // Use this for initialization
    void Start ()
    {
        anim = GetComponent<Animation>();
    }

    void OnDestroy()
    {
        // Clears the cache so the next Instance lookup searches the scene again.
        instance = null;
    }

    /// <summary>
    /// Requires Start to have run first, because that is where anim is assigned.
    /// </summary>
    public void StartAnim(Transform ballTransform)
    {
        ballTransform.parent = ballParent;
        ballTransform.localPosition = Vector3.zero;
        anim.Rewind();
        anim.Play();
    }
}

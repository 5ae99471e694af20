/*
 * Shows shop previews of balls and hats. Start instantiates every cosmetic item under the two
 * preview parents. Init, which runs lazily on the first Set call, collects those children in child
 * order, so an index picks which preview is active. SetBallPreview can animate the change by
 * shrinking the visible ball to zero and growing the chosen one up to the first ball's original
 * scale.
 */
using UnityEngine;
using System.Collections;

public class PlayerPreviewObject : MonoBehaviour {

	public Transform ballPreviewParent;

    public Transform hatPreviewParent;

	GameObject[] ballPreviews;

    GameObject[] hatPreviews;

	bool initialized;

	void Start () {

        Shop.InstantiateCosmeticItems(ballPreviewParent, Shop.Instance.Balls);
        Shop.InstantiateCosmeticItems(hatPreviewParent, Shop.Instance.Hats);
	}

	/// <summary>
	/// Needs at least one ball child, because scale1 is read from the first ball, and the animation
	/// restores every preview to that scale.
	/// </summary>
	void Init()
	{
		initialized = true;

        //BALLS
        ballPreviews = new GameObject[ballPreviewParent.childCount];

		for (int i = 0; i < ballPreviews.Length; i++) {
			ballPreviews[i] = ballPreviewParent.GetChild(i).gameObject;
		}

        //HATS
        hatPreviews = new GameObject[hatPreviewParent.childCount];

        for (int i = 0; i < hatPreviews.Length; i++) {
            hatPreviews[i] = hatPreviewParent.GetChild(i).gameObject;
        }

        scale0 = Vector3.zero;
        scale1 = ballPreviews[0].transform.localScale;
	}

    public void SetBallPreview(int index, bool anim = false)
    {
        if (!initialized)
        {
            Init();
        }

        // Coroutines cannot run on an inactive object, so the switch falls back to an instant one
        // there. StopAllCoroutines cancels a swap that is still in progress.
        if (anim && gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine("AnimShowBall", index);
        }
        else
        {
            for (int i = 0; i < ballPreviews.Length; i++)
            {
                ballPreviews[i].SetActive(index == i);
            }
        }

        
    }

    public void SetHatPreview(int index)
    {
        if (!initialized)
        {
            Init();
        }

        

        for (int i = 0; i < hatPreviews.Length; i++)
        {
            hatPreviews[i].SetActive(index == i);
        }


    }

    Vector3 scale0;
    Vector3 scale1;

    /// <summary>
    /// Uses unscaled time, so the animation also runs while time is paused; at a speed of 8, each
    /// half takes about 1/8 s. The old ball gets its full scale back after it is hidden.
    /// </summary>
    IEnumerator AnimShowBall(int index)
    {
        Transform trans = null;
        for (int i = 0; i < ballPreviews.Length; i++)
        {
            if (ballPreviews[i].activeSelf)
            {
                trans = ballPreviews[i].transform;
            }
        }

       
        float f = 0;
        float speed = 8;

        do
        {
            trans.localScale = Vector3.Lerp(scale1, scale0, f);
            f += Time.unscaledDeltaTime * speed;
            yield return null;
        } while (f < 1);

        ballPreviews[index].transform.localScale = scale0;
        SetBallPreview(index, false);

       
        trans.localScale = scale1;
        trans = ballPreviews[index].transform;

        f = 0;
        do
        {
            trans.localScale = Vector3.Lerp(scale0, scale1, f);
            f += Time.unscaledDeltaTime * speed;
            yield return null;
        } while (f < 1);

        trans.localScale = scale1;
    }

}

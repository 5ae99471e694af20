/*
 * Pops a UI Text up in two timed phases in one coroutine: first its scale goes from scale0 to
 * scale1, then its colour goes from color0 to color1. ShowAnim activates the object and restarts
 * the coroutine, so a new call cuts off any running animation and starts again from color0 and
 * scale0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A text that pops up: it grows from scale0 to scale1 in scaleTime seconds,
/// then its colour goes from color0 to color1 in fadeTime seconds.
/// </summary>
public class AnimatedText : MonoBehaviour
{
    private Text text;

    /// <summary>
    /// Looks the Text up on first use and caches it, so SetText and ShowAnim work no matter which
    /// runs first.
    /// </summary>
    private Text MyText
    {
        get
        {
            if (text == null)
            {
                text = GetComponent<Text>();
            }
            return text;
        }
    }

    public void SetText(string msg)
    {
        MyText.text = msg;
    }

    public void ShowAnim(Color color0, Color color1, float scale0, float scale1, float scaleTime, float fadeTime)
    {
        gameObject.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(Anim(color0, color1, scale0, scale1, scaleTime, fadeTime));
    }

    IEnumerator Anim(Color color0, Color color1, float scale0, float scale1, float scaleTime, float fadeTime)
    {
        Transform trans = transform;
        MyText.color = color0;

        float factor = 0;
        do
        {
            // Each phase lasts at least one frame. The last step can push factor past 1, but Lerp
            // clamps, so the text ends exactly at scale1, and later at color1.
            factor += Time.deltaTime / scaleTime;
            trans.localScale = Vector3.one * Mathf.Lerp(scale0, scale1, factor);
            yield return null;
        } while (factor < 1);

        factor = 0;
        do
        {
            factor += Time.deltaTime / fadeTime;
            MyText.color = Color.Lerp(color0, color1, factor);
            yield return null;
        } while (factor < 1);
    }
}

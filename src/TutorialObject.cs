/*
 * Pops a tutorial sprite group in at one game step and fades it out at another. Awake records the
 * scale and, if showOnStepNo is positive, starts the group collapsed. Start hides the sprites and
 * subscribes to steps and game colors, retrying every second until GameTimer exists. HandleOn
 * starts the grow coroutine at showOnStepNo and the fade-and-swell coroutine at hideOnStepNo,
 * which ends by deactivating the object.
 */
using UnityEngine;
using System.Collections;

public class TutorialObject : MonoBehaviour
{
    public int showOnStepNo;
    public int hideOnStepNo;
    public bool ignoreGameColors;

    private Vector3 scale0 = Vector3.zero;
    private SpriteRenderer[] sprites;
    private Color targetColor;
    private Transform trans;
    private Vector3 defaultScale;

    void Awake()
    {
        trans = transform;
        defaultScale = trans.localScale;
        if (showOnStepNo > 0)
        {
            trans.localScale = scale0;
        }
        sprites = trans.GetComponentsInChildren<SpriteRenderer>();
        // Needs at least one SpriteRenderer on this object or its children; that sprite's color is
        // the base for the fade.
        targetColor = sprites[0].color;
    }

    void Start()
    {
        if (showOnStepNo > 0)
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].enabled = false;
            }
        }

        if (GameTimer.Instance == null)
        {
            Invoke("Start", 1);
        }
        else
        {
            GameTimer.Instance.OnStep += HandleOn;
            if (!ignoreGameColors)
            {
                GameColorManager.Instance.OnColorChanged += HandleColorChanged;
            }
        }
    }

    void OnDestroy()
    {
        if (GameTimer.Instance != null)
        {
            GameTimer.Instance.OnStep -= HandleOn;
            if (!ignoreGameColors)
            {
                GameColorManager.Instance.OnColorChanged -= HandleColorChanged;
            }
        }
    }

    void HandleOn(int _stepNo)
    {
        if (!Settings.Instance.debugEnabledEffects)
        {
            return;
        }

        if (GameManager.Instance.UseHardMode)
        {
            return;
        }

        // Both checks run on each step, and nothing happens in hard mode or with effects turned
        // off.
        if (showOnStepNo > 0 && showOnStepNo == (_stepNo))
        {
            StartCoroutine("ShowAnimCor");
        }		

        if (hideOnStepNo == _stepNo)
        {          
            StopCoroutine("ShowAnimCor");
            StartCoroutine(HideAnimCor());
        }
    }

    IEnumerator ShowAnimCor()
    {
        float speed = 8;
        float factor = 0;
        trans.localScale = scale0;
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].enabled = true;
        }
        do
        {
            // Easing toward 1.05 rather than 1 makes factor pass 1 in finite time; at 60 fps (rate
            // 0.133) that takes 22 frames.
            factor = Mathf.Lerp(factor, 1.05f, Time.deltaTime * speed);
            trans.localScale = Vector3.Lerp(scale0, defaultScale, factor);
            yield return 0;
        } while (factor < 1);
    }

    IEnumerator HideAnimCor()
    {
        float speed = 8;
        float factor = 1;
        Vector3 scale1 = defaultScale * 2;

        do
        {
            // Easing toward -0.05 lets factor drop below 0 and end the loop; as it falls, alpha
            // follows it and the scale grows from the default toward double.
            factor = Mathf.Lerp(factor, -0.05f, Time.deltaTime * speed);
            targetColor.a = factor;
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].color = targetColor;
            }
            trans.localScale = Vector3.Lerp(scale1, defaultScale, factor);
            yield return 0;
        } while (factor > 0);

        gameObject.SetActive(false);
    }

    void HandleColorChanged()
    {
        // Replaces the whole color, so a later fade uses this hue.
        targetColor = GameColorManager.Instance.GetGUIColor();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = targetColor;
        }
    }
}

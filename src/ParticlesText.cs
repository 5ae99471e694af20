/*
 * Floating text label that rises and fades out over two seconds of unscaled time after Show, then
 * deactivates itself; Init must run first to cache its TextMesh and transform.
 */
using UnityEngine;

public class ParticlesText : MonoBehaviour
{

    private Transform trans;
    private TextMesh text;

    private Vector3 translateSpeed = new Vector3(0, 80f, 0);

    private Color startColor;
    private Color endColor;
    private float factor;

    private float currentSpeed = 0.5f;
    
    public void Init()
    {
        text = GetComponent<TextMesh>();
        trans = transform;
    }

    public void Show(Vector3 position, string msg, Color col)
    {
        gameObject.SetActive(true);
        factor = 0;
        trans.position = position;
        text.text = msg;
        text.color = col;
        startColor = col;
        endColor = col;
        endColor.a = 0;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update ()
	{
        // factor grows 0.5 per real second: the color holds for the first second, then fades,
        // reaching half its starting alpha at factor 0.75.
        factor += Time.unscaledDeltaTime * currentSpeed;

        if (factor >= 1f)
        {
            Hide();
        }
        else if (factor > 0.5)
        {
            text.color = Color.Lerp(startColor, endColor, (factor - 0.5f) * 2);
        }

        trans.Translate(translateSpeed * Time.unscaledDeltaTime);
	}
}

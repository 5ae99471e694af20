using UnityEngine;

/// <summary>
/// A diamond (or a note) flying from where it was won to its counter, then hiding. ParticlesManager keeps a buffer of them.
/// </summary>
public class DiamondAnim : MonoBehaviour
{
    private Transform trans;

    private Vector3 startPos;
    private Vector3 endPos;
    private float factor;
    private float speed;

    public void Init()
    {
        trans = transform;
    }

    public void StartAnim(Vector3 start, Vector3 end, float time)
    {
        startPos = start;
        endPos = end;
        factor = 0;
        speed = 1f / time;
        trans.position = start;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        factor += Time.unscaledDeltaTime * speed;

        if (factor >= 1f)
        {
            trans.position = endPos;
            Hide();
        }
        else
        {
            trans.position = Vector3.Lerp(startPos, endPos, factor * factor);
        }
    }
}

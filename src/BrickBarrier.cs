/*
 * Deadly barrier on a brick: any trigger contact ends the game with an explosion, while
 * HideBarrierAnim disarms it by disabling the collider and shrinking it to zero scale. Init must
 * run before hiding, because it caches the transform, both scale vectors and the collider.
 */
using UnityEngine;
using System.Collections;

public class BrickBarrier : MonoBehaviour
{
    private Transform trans;

    private Vector3 s0;
    private Vector3 s1;

    private Collider col;

    public bool isActive;

    public void SetInactive()
    {
        gameObject.SetActive(false);
    }

    public void SetActive(Vector3 pos, Vector3 brickCenter)
    {
        isActive = true;

        gameObject.SetActive(true);
    }

    public void Init()
    {
        trans = transform;
        s0 = new Vector3(0, 0, 0);
        s1 = new Vector3(1, 1, 1);
        trans.localScale = s1;

        col = GetComponent<Collider>();
        col.enabled = true;
        isActive = true;
    }

    public void HideBarrierAnim()
    {
        isActive = false;
        col.enabled = false;
        StartCoroutine("HideBarrierAnimCor");
    }

    IEnumerator HideBarrierAnimCor()
    {
        float factor = 0f;
        float speed = 8f;

        do
        {
            // At speed 8 the factor reaches 1 after about 0.125 s; Vector3.Lerp clamps, so an
            // overshooting last frame still lands on zero scale.
            factor += Time.deltaTime * speed;
            trans.localScale = Vector3.Lerp(s1, s0, factor);

            yield return 0;
        } while (factor < 1f);
    }

    private void OnTriggerEnter(Collider c)
    {
        col.enabled = false;
        GameManager.Instance.GameOver(GameManager.GameOverType.explosion);
    }
}

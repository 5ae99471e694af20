/*
 * Animated indicator: each frame spins every rotateTrans by its matching rotateSpeed and sweeps
 * the fill image back and forth between empty and full.
 */
using UnityEngine.UI;
using UnityEngine;

public class Indicator : MonoBehaviour
{
    public Image fillImage;
    public Transform[] rotateTrans;
    public float[] rotateSpeed;

    private float currentFilling;
    private float speed = 0.033f;

    void Update()
    {
        for (int i = 0; i < rotateTrans.Length; i++)
        {
            rotateTrans[i].Rotate(0, 0, rotateSpeed[i]);
        }

        // fillClockwise doubles as the sweep direction. At 0.033 per frame, each sweep takes about
        // 31 frames before it flips; rotateSpeed needs at least as many entries as rotateTrans.
        if (fillImage.fillClockwise)
        {
            currentFilling -= speed;
            if (currentFilling <= 0)
            {
                fillImage.fillClockwise = false;
            }
        }
        else
        {
            currentFilling += speed;
            if (currentFilling >= 1)
            {
                fillImage.fillClockwise = true;
            }
        }
        fillImage.fillAmount = currentFilling;
    }
}

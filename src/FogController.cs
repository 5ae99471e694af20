/*
 * Changes the scene fog range and a snow particle effect at chosen game timer steps, and does
 * nothing in hard mode. Start hides the snow with zero alpha and subscribes to the timer. On each
 * step, a FogChange whose onStep matches starts FogTransition, which blends fog distances, snow
 * alpha and the snow parent's rotation from their current values to the targets. OnDestroy
 * unsubscribes under the same hard-mode check.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Fog controller.
/// </summary>
public class FogController : MonoBehaviour {

    public ParticleSystem snowRenderer;

    public FogChange[] changes;

    private Color snowSpriteDefaultColor;

    private float targetFogStartDistance;

    private float targetFogEndDistance;

    private Color targetSpriteColor;

    private float currentSpeed;

    private Vector2 targetSnowSpeed;

    private Quaternion targetRotation;

    private Transform snowTrans;

    private ParticleSystem.MainModule snowSettings;

    private void Start() {
        if (GameManager.Instance.UseHardMode) {
            return;
        }

        snowTrans = snowRenderer.transform.parent;
        snowSettings = snowRenderer.main;
        snowSpriteDefaultColor = snowSettings.startColor.color;
        targetSpriteColor = snowSpriteDefaultColor;
        targetSpriteColor.a = 0f;
        // The main module is a handle into the particle system, so setting its start color changes
        // the particles without assigning the module back.
        snowSettings.startColor = targetSpriteColor;
        snowRenderer.gameObject.SetActive(false);

        GameTimer.Instance.OnStep += HandleOnStep;
    }

    private void OnDestroy() {
        if (GameTimer.Instance && !GameManager.Instance.UseHardMode) {
            GameTimer.Instance.OnStep -= HandleOnStep;
        }
    }

    /// <summary>
    /// StopAllCoroutines cancels any running transition, so when several entries share a step only
    /// the last one keeps running. Duration is 2 divided by speed: speed 4 gives half a second.
    /// </summary>
    private void HandleOnStep(int stepNo) {

        for (int a = 0; a < changes.Length; a ++) {

            if (changes[a].onStep == stepNo) {
                StopAllCoroutines();
                StartCoroutine(FogTransition(changes[a].fogStartDistance, changes[a].fogEndDistance, changes[a].alpha, 
                    Quaternion.Euler(0f, 0f, changes[a].rotationZ), 2f / changes[a].speed));
                
            }
            
        }
        
    }

    /// <summary>
    /// Starting from the live values lets an interrupted transition continue smoothly. Only the
    /// alpha of the snow colour changes, and the snow is switched off at the end when the target is
    /// nearly transparent.
    /// </summary>
    private IEnumerator FogTransition(float tFogStart, float tFogEnd, float tAlpha, Quaternion tRotation, float time) {

        var sFogStart = RenderSettings.fogStartDistance;
        var sFogEnd = RenderSettings.fogEndDistance;
        var sColor = snowSettings.startColor.color;
        var tColor = sColor;

        tColor.a = tAlpha;

        var sRotation = snowTrans.rotation;

        snowRenderer.gameObject.SetActive(true);

        var ct = 0f;

        while (ct < time) {

            ct += Time.deltaTime;
            var p = Mathf.Clamp01(ct / time);

            RenderSettings.fogStartDistance = Mathf.Lerp(sFogStart, tFogStart, p);
            RenderSettings.fogEndDistance = Mathf.Lerp(sFogEnd, tFogEnd, p);
            snowSettings.startColor = Color.Lerp(sColor, tColor, p);
            snowTrans.rotation = Quaternion.Lerp(sRotation, tRotation, p);
            yield return null;
        }

        if (tAlpha < 0.01f) {
            snowRenderer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One timed fog preset, edited in the inspector as an entry of changes.
    /// </summary>
    [System.Serializable]
    public class FogChange {

        public int onStep;
        public float fogStartDistance;
        public float fogEndDistance;
        public float alpha;
        public float speed;
        public float rotationZ;
    }
}

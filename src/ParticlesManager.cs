/*
 * Keeps pools of reusable effects behind a singleton: a scene-assigned particle system array plus
 * diamond, note and floating-text objects cloned from one template each in Awake. Each Get method
 * hands out the next pool entry in round-robin order, so when requests outrun a pool's size the
 * oldest entry is reused and restarted. Particle bursts are recolored and replayed, diamond anims
 * fly toward a target with a delayed counter sound, and note anims fly toward the active crown.
 * Positions are converted into the particle camera's space where needed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ParticlesManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened manager; other scripts reach the
    /// pools through it.
    /// </summary>
    public static ParticlesManager Instance;

    public ParticleSystem[] particlesBuffer;
    public Camera particleCamera;
    public Camera mainCamera;
    public Canvas gameCanvas;

    public DiamondAnim firstDiamondAnim;
    private DiamondAnim[] diamondAnimBuffer;
    /// <summary>
    /// Pool sizes are fixed; with 60 diamond entries, a 61st request while all are still running
    /// restarts the first one.
    /// </summary>
    private int diamondAnimBufferLength = 60;
    public DiamondAnim firstNoteAnim;
    private DiamondAnim[] noteAnimBuffer;
    private int noteAnimBufferLength = 20;
    public ParticlesText firstParticlesText;
    private ParticlesText[] particlesTextBuffer;
    private int particlesTextBufferLength = 10;

    /// <summary>
    /// Indices start at -1 so the first Get call increments to 0.
    /// </summary>
    private int bufforIndex = -1;
    private int diamondAnimbufforIndex = -1;
    private int noteAnimbufforIndex = -1;
    private int particlesTextIndex = -1;

    public Transform diamondsAnimTarget;

	void Awake ()
	{
	    Instance = this;
	    diamondAnimBuffer = new DiamondAnim[diamondAnimBufferLength];
	    for (int i = 0; i < diamondAnimBufferLength; i++)
	    {
	        // Entry 0 reuses the template object itself, so the template counts toward the pool
	        // size and must be assigned in the inspector.
	        if (i == 0)
	        {
	            diamondAnimBuffer[0] = firstDiamondAnim;
	        }
	        else
	        {
	            diamondAnimBuffer[i] = Instantiate(firstDiamondAnim.gameObject).GetComponent<DiamondAnim>();
	        }
	        diamondAnimBuffer[i].transform.SetParent(transform);
	    }

        noteAnimBuffer = new DiamondAnim[noteAnimBufferLength];
        for (int i = 0; i < noteAnimBufferLength; i++)
        {
            if (i == 0)
            {
                noteAnimBuffer[0] = firstNoteAnim;
            }
            else
            {
                noteAnimBuffer[i] = Instantiate(firstNoteAnim.gameObject).GetComponent<DiamondAnim>();
            }
            noteAnimBuffer[i].transform.SetParent(transform);
        }

        particlesTextBuffer = new ParticlesText[particlesTextBufferLength];
        for (int i = 0; i < particlesTextBufferLength; i++)
        {
            if (i == 0)
            {
                particlesTextBuffer[0] = firstParticlesText;
            }
            else
            {
                particlesTextBuffer[i] = Instantiate(firstParticlesText.gameObject).GetComponent<ParticlesText>();
            }
            particlesTextBuffer[i].transform.SetParent(transform);
        }

        // Init and Hide run only after all pools are filled, so every entry, template included, is
        // initialized and then hidden before first use.
        for (int i = 0; i < diamondAnimBufferLength; i++)
	    {
            diamondAnimBuffer[i].Init();
            diamondAnimBuffer[i].Hide();
	    }

        for (int i = 0; i < noteAnimBufferLength; i++)
        {
            noteAnimBuffer[i].Init();
            noteAnimBuffer[i].Hide();
        }

	    for (int i = 0; i < particlesTextBufferLength; i++)
	    {
            particlesTextBuffer[i].Init();
            particlesTextBuffer[i].Hide();
	    }
    }

    private ParticleSystem GetParticles()
    {
        bufforIndex++;
        // Wraps to 0 at the array length; particlesBuffer must hold at least one system for this
        // to return anything.
        if (bufforIndex >= particlesBuffer.Length)
        {
            bufforIndex = 0;
        }
        return particlesBuffer[bufforIndex];
    }

    private DiamondAnim GetDiamondAnim()
    {
        diamondAnimbufforIndex++;
        if (diamondAnimbufforIndex >= diamondAnimBuffer.Length)
        {
            diamondAnimbufforIndex = 0;
        }
        return diamondAnimBuffer[diamondAnimbufforIndex];
    }

    private DiamondAnim GetNoteAnim()
    {
        noteAnimbufforIndex++;
        if (noteAnimbufforIndex >= noteAnimBuffer.Length)
        {
            noteAnimbufforIndex = 0;
        }
        return noteAnimBuffer[noteAnimbufforIndex];
    }

    private ParticlesText GetParticlesText()
    {
        particlesTextIndex++;
        if (particlesTextIndex >= particlesTextBuffer.Length)
        {
            particlesTextIndex = 0;
        }
        return particlesTextBuffer[particlesTextIndex];
    }

	void Update ()
	{
	    for (int i = 0; i < particlesBuffer.Length; i++)
	    {
	        if (particlesBuffer[i].isPlaying)
	        {
	            return;
            }
        }
	}

    public void ShowParticles(Color targetColor, Vector3 position, int maxParticles = 100)
    {
        if (Settings.Instance.debugEnabledEffects == false)
            return;

        if (Settings.Instance.debugEnabledGUI == false)
            return;

        ParticleSystem particles = GetParticles();

        // Stopping first lets a system still playing from an earlier request restart at the new
        // position with the new colors.
        particles.Stop();
        // z is forced to 1 whatever depth the caller passed.
        position.z = 1f;
        particles.transform.position = position;

        float alpha = targetColor.a;

        Color startColor = new Color(1f, 1f, 1f, alpha);

        var col = particles.colorOverLifetime;
        col.enabled = true;
        
        Gradient grad = new Gradient();
        // Color goes from white to targetColor over the first tenth of each particle's lifetime,
        // with alpha held at targetColor.a throughout.
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(startColor, 0.0f), new GradientColorKey(targetColor, 0.1f) }, new GradientAlphaKey[] { new GradientAlphaKey(alpha, 0.0f), new GradientAlphaKey(alpha, 0.1f) });
        col.color = grad;
        particles.maxParticles = maxParticles;
        particles.Play();
    }

    public void ShowParticlesScreenPosition(Color targetColor, Vector3 screenPosition, int maxParticles = 100)
    {
        if (Settings.Instance.debugEnabledEffects == false)
            return;

        if (Settings.Instance.debugEnabledGUI == false)
            return;

        // ScreenToWorldPoint treats screenPosition.z as the distance from particleCamera; the
        // resulting z is then overwritten with 1.
        screenPosition = particleCamera.ScreenToWorldPoint(screenPosition);

        ParticleSystem particles = GetParticles();

        particles.Stop();
        screenPosition.z = 1f;
        particles.transform.position = screenPosition;

        float alpha = targetColor.a;

        Color startColor = new Color(1f, 1f, 1f, alpha);

        var col = particles.colorOverLifetime;
        col.enabled = true;

        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(startColor, 0.0f), new GradientColorKey(targetColor, 0.1f) }, new GradientAlphaKey[] { new GradientAlphaKey(alpha, 0.0f), new GradientAlphaKey(alpha, 0.1f) });
        col.color = grad;

        particles.maxParticles = maxParticles;
        particles.Play();
    }

    public Vector3 MainWorldToCameraWorldPosition(Vector3 worldPos)
    {
        // Projects through the main camera to screen pixels and back out through particleCamera;
        // the screen point's z, the depth in front of the main camera, becomes the depth used by
        // particleCamera.
        return particleCamera.ScreenToWorldPoint(mainCamera.WorldToScreenPoint(worldPos));
    }

    public void ShowDiamondsAnim(Vector3 startPosition, int diamondsValue, bool playSound = true)
    {
        float offsetZ = 0;
        float z = 1f;
        Vector3 endPosition = diamondsAnimTarget.position;
        // Integer division: 10 diamonds give 3 anims, and values below 3 give none although the
        // sound still plays.
        int diamondAnimsCount = diamondsValue / 3;

        for (int i = 0; i < diamondAnimsCount; i++)
        {
            startPosition.z = z + offsetZ;
            endPosition.z = z + offsetZ;
            // Each anim sits 0.01 further in z than the last, so overlapping diamonds get distinct
            // depths.
            offsetZ += 0.01f;
            GetDiamondAnim().StartAnim(startPosition, endPosition, 1f);
        }

        // Volume rises 0.01 per diamond and caps at 1: 50 diamonds play at 0.5, 150 at full
        // volume.
        float soundVolume = Mathf.Clamp01(diamondsValue * 0.01f);
        if (playSound)
        {
            StartCoroutine(PlayDiamondSoundCor(soundVolume));
        }
    }

    private IEnumerator PlayDiamondSoundCor(float volume)
    {
        // Waits 0.55 s of scaled time, so the sound is delayed longer, or held, while timeScale is
        // below 1 or zero.
        yield return new WaitForSeconds(0.55f);
        SoundManager.Instance.Play(SoundManager.Sound.diamondCounter, volume);
    }

    /// <summary>
    /// Same as the overload above but with a caller-supplied end point instead of
    /// diamondsAnimTarget.
    /// </summary>
    public void ShowDiamondsAnim(Vector3 startPosition, Vector3 endPosition, int diamondsValue, bool playSound = true)
    {
        float offsetZ = 0;
        float z = 1f;
        int diamondAnimsCount = diamondsValue / 3;
        for (int i = 0; i < diamondAnimsCount; i++)
        {
            startPosition.z = z + offsetZ;
            endPosition.z = z + offsetZ;
            offsetZ += 0.01f;
            GetDiamondAnim().StartAnim(startPosition, endPosition, 1f);
        }

        float soundVolume = Mathf.Clamp01(diamondsValue * 0.01f);
        if (playSound)
        {
            StartCoroutine(PlayDiamondSoundCor(soundVolume));
        }
    }
	
    public void ShowNoteAnim(Vector3 startWorldPosition, int noteValue)
    {
        // Only the start point is converted from main-camera to particle-camera space; the crown
        // position is used as returned.
        Vector3 endPosition = PerfectTimeManager.Instance.GetActiveCrownPosition();
        startWorldPosition = MainWorldToCameraWorldPosition(startWorldPosition);

        float offsetZ = 0;
        float z = 2f;

        // One note anim per unit of noteValue, starting at z 2 and stepping 0.01, with 0.25 as the
        // StartAnim argument where diamonds pass 1.
        for (int i = 0; i < noteValue; i++)
        {
            startWorldPosition.z = z + offsetZ;
            endPosition.z = z + offsetZ;
            offsetZ += 0.01f;
            GetNoteAnim().StartAnim(startWorldPosition, endPosition, 0.25f);
        }
    }
}

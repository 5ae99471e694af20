/*
 * Animates a four-piece placer that closes in on its centre and fades its color. Start takes the
 * first four children and their meshes; SetFrame moves each piece from 2.5 times its authored
 * position toward its origin. Show and Hide start a color fade that Update runs until it ends and
 * disables the component. Stop recolors, waits, optionally spawns a note, then hides. Reaching
 * zero alpha deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlacerAnim : MonoBehaviour
{
    Transform[] children;
    Vector3[] pos0, pos1;

    Color targetColor0, targetColor1, hideColor;

    Mesh[] meshes;
    Color[] colors;

    public bool showNote;
    void Start()
    {
        children = new Transform[4];
        pos0 = new Vector3[children.Length];
        pos1 = new Vector3[children.Length];

        meshes = new Mesh[children.Length];

        for (int i = 0; i < children.Length; i++)
        {
            children[i] = transform.GetChild(i);
            meshes[i] = children[i].GetComponent<MeshFilter>().mesh;

            // Frame 0 spreads each piece to 2.5 times its authored offset; frame 1 puts every
            // piece at the centre.
            pos0[i] = children[i].localPosition*2.5f;

            pos1[i] = Vector3.zero;
        }

        // One color array, sized from the first mesh's vertex count, is written to all four
        // meshes.
        colors = new Color[meshes[0].vertexCount];

        enabled = false;
    }

    public void SetFrame(float factor)
    {
            gameObject.SetActive(true);
            for (int i = 0; i < children.Length; i++)
            {
                children[i].localPosition = Vector3.Lerp(pos0[i], pos1[i], factor);
            }
    }

    float speed;
    float factor;
    public void Show(Color c0, Color c1)
    {
        gameObject.SetActive(true);
        SetFrame(0);

        speed = 4;
        targetColor0 = c0;
        targetColor1 = c1;
        SetMeshColor(targetColor0);
        factor = 0;
        enabled = true;
    }

    public void Stop(Color c)
    {
        SetMeshColor(c);
		// StopCor is only started while the object is active; otherwise the color is set and
		// nothing more happens.
		if (gameObject.activeSelf) StartCoroutine("StopCor");
    }

	IEnumerator StopCor()
	{
		yield return new WaitForSeconds (0.15f);

		if (showNote) {
			showNote = false;
			ParticlesManager.Instance.ShowNoteAnim (transform.position, 1);
		}

		yield return new WaitForSeconds (0.15f);
		
		Hide ();
	}

	public void Hide()
	{
        speed = 2;
        // Fades from the current color to the same color with zero alpha, which deactivates the
        // object when the fade ends.
        targetColor0 = GetMeshColor();
        hideColor = targetColor0;
        hideColor.a = 0;
        targetColor1 = hideColor;
        factor = 0;
        enabled = true;
    }

    public void HideImmediately()
    {
        factor = 1;
        SetMeshColor(targetColor1);
        enabled = false;
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Finishes any fade that is still running when the component is disabled, so the placer
        // never stays at a half-faded color.
        if (factor < 1) HideImmediately();
    }

    void Update()
    {
        factor += Time.deltaTime * speed;
        if (factor < 1)
        {
            // The lerp goes only 75% of the way before the last step snaps to the target. Show's
            // speed of 4 takes about 0.25 seconds and Hide's speed of 2 about 0.5 seconds.
            SetMeshColor(Color.Lerp(targetColor0, targetColor1, factor*0.75f));
        }
        else
        {
            SetMeshColor(targetColor1);
            enabled = false;
        }
    }

    void SetMeshColor(Color color)
    {
        // Checked before the hard-mode override, so hard mode makes the pieces invisible without
        // deactivating the object.
        bool disabled = color.a == 0;

		if(GameManager.Instance.UseHardMode) color.a = 0;

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }
        for (int i = 0; i < meshes.Length; i++)
        {
            meshes[i].colors = colors;

            if (disabled)
                gameObject.SetActive(false);
        }
    }

    Color GetMeshColor()
    {
       return colors[0];
    }
}

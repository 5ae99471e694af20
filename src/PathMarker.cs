/*
 * World-space marker placed above a brick that shows a message through one of four quadrant
 * variants, picked by which half of the screen the marker falls in horizontally and vertically.
 * Show activates the matching text and animation and starts ShowCor, which reveals and fades in
 * the message; HideWithAnim waits, plays the hide animation and fades the text before Hide
 * deactivates everything. While enabled, Update keeps turning the marker toward the camera.
 */
using UnityEngine;
using System.Collections;

public class PathMarker : MonoBehaviour {

    public Transform trans;
    private TextMesh currentTextMesh;
    private Animation currentAnim;
    public float offsetY;

    public Camera mainCamera;
    
    public Animation[] anims;
    
    public TextMesh[] texts;

    public MeshRenderer[] rends;
    public MeshRenderer[] hiscoreRends;

    public SpriteRenderer[] spriteRends;
    public SpriteRenderer[] spriteRendsBg;

    private Material myMaterial;
    private Material myHiscoreMaterial;

    private Vector3 scale0;
    private Vector3 scale1;
    private Vector3 scale2;
    private Vector3 vector3Zero;

    private MyPos myCurrentPos = MyPos.LU;

    /// <summary>
    /// Set by HideRenderers to whether the object was active at that moment, so ShowRenderers only
    /// re-enables renderers that HideRenderers switched off.
    /// </summary>
    private bool needToEnableRenderers;

    /// <summary>
    /// True from Show until Hide or the start of HideCor's fade; HideWithAnim does nothing while it
    /// is false.
    /// </summary>
    public bool show;
    private string myMsg;

    private Color c0, c1;

    public float rotateLerpSpeed = 6;
    private void DetermineCurrentPos()
    {
        Vector3 screenPos = mainCamera.WorldToScreenPoint(trans.position);

        // Example: a marker in the right half and upper half of the screen selects LD; one in the
        // left half and lower half selects RU.
        if (screenPos.x > Screen.width * 0.5f)
        {
            if (screenPos.y > Screen.height * 0.5f)
            {                
                myCurrentPos = MyPos.LD;
            }
            else
            {
                myCurrentPos = MyPos.LU;
            }
        }
        else
        {
            if (screenPos.y > Screen.height * 0.5f)
            {
                myCurrentPos = MyPos.RD;
            }
            else
            {
                myCurrentPos = MyPos.RU;
            }
        }
    }


    /// <summary>
    /// Enum order fixes the indices LU=0, LD=1, RD=2, RU=3 into texts and anims, so both arrays
    /// need four entries in that order.
    /// </summary>
    private enum MyPos
    {
        LU,
        LD,
        RD,
        RU
    }

    // Use this for initialization
    void Start ()
    {
        for (int i = 0; i < anims.Length; i++)
        {
            // Each Animation needs a clip named "Show"; it plays at 1.5 times normal speed.
            anims[i]["Show"].speed = 1.5f;
        }

        for (int i = 0; i < rends.Length; i++)
        {
            if (i == 0)
            {
                // Reading .material gives the first renderer its own material instance; assigning
                // it to the rest makes them all share it, so one color change in ChangeColor
                // reaches every background.
                myMaterial = rends[i].material;
            }
            else
            {
                rends[i].material = myMaterial;
            }
        }

        for (int i = 0; i < hiscoreRends.Length; i++)
        {
            if (i == 0)
            {
                myHiscoreMaterial = hiscoreRends[i].material;
            }
            else
            {
                hiscoreRends[i].material = myHiscoreMaterial;
            }
        }

        currentTextMesh = texts[0];

        // c0 and c1 are the text color at alpha 0 and 1, the endpoints of the text fades.
        c0 = c1 = currentTextMesh.color;
        c0.a = 0;
        c1.a = 1;

        Hide();
        enabled = false;
    }

    public void HideRenderers()
    {
        needToEnableRenderers = gameObject.activeSelf;

        if (needToEnableRenderers)
        {
            currentTextMesh.GetComponent<MeshRenderer>().enabled = false;

            // Uses currentAnim from the last Show; it is null before any Show.
            MeshRenderer[] rends = currentAnim.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < rends.Length; i++)
            {
                rends[i].enabled = false;
            }
        }
    }

    public void ShowRenderers()
    {
        if (needToEnableRenderers)
        {
            currentTextMesh.GetComponent<MeshRenderer>().enabled = true;

            MeshRenderer[] rends = currentAnim.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < rends.Length; i++)
            {
                rends[i].enabled = true;
            }
        }
    }

    void Update()
    {
        // Blends a fraction of rotateLerpSpeed times deltaTime per frame toward facing the camera,
        // using the camera's up, so the marker eases round as the camera moves.
        trans.rotation = Quaternion.Lerp(trans.rotation, Quaternion.LookRotation(CameraMove.Instance.cameraTrans.position - trans.position, CameraMove.Instance.cameraTrans.up), Time.deltaTime * rotateLerpSpeed);
    }

    public void ChangeColor(Color textColor, Color bgColor, Color hiscoreBgColor)
    {
        c0 = c1 = textColor;
        c0.a = 0;
        c1.a = 1;

        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].color = textColor;
        }

        myMaterial.color = bgColor;
        // Unity's implicit null check: hiscoreRends may be empty, leaving no hiscore material to
        // tint; myMaterial has no such check, so rends needs at least one entry.
        if (myHiscoreMaterial)
        {
            myHiscoreMaterial.color = hiscoreBgColor;
        }

        for (int i = 0; i < spriteRends.Length; i++)
        {
            spriteRends[i].color = textColor;
        }

        for (int i = 0; i < spriteRendsBg.Length; i++)
        {
            spriteRendsBg[i].color = bgColor;
        }
    }

    public void Show(Brick targetBrick, string msg)
	{
        if (Settings.Instance.debugEnabledEffects == false)
            return;

        show = true;
        // Snaps to face the camera at once; Update then only smooths later camera moves.
        trans.LookAt(CameraMove.Instance.cameraTrans);
        gameObject.SetActive(true);
        enabled = true;

        // The quadrant is taken from this new position, offsetY above the brick.
        trans.position = targetBrick.trans.position + new Vector3(0, offsetY, 0);
	    DetermineCurrentPos();

        currentTextMesh = texts[(int)myCurrentPos];
       for (int i = 0; i < texts.Length; i++)
        {
            texts[i].gameObject.SetActive(i == (int)myCurrentPos);
        }

        currentAnim = anims[(int)myCurrentPos];
        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].gameObject.SetActive(i == (int)myCurrentPos);
        }

        currentAnim.Play("Show");
        currentTextMesh.text = string.Empty;
        myMsg = msg;

        // Stopping by name works because both coroutines are started by name here.
        StopCoroutine("ShowCor");
        StopCoroutine("HideCor");
        StartCoroutine("ShowCor");
    }

    private IEnumerator ShowCor()
    {
        // The text appears about 0.83 s after Show: a 0.5 s wait plus a third of a second at speed
        // 3, then it fades in over another third.
        yield return new WaitForSeconds(0.5f);

        float factor = 0;
        float speed = 3f;

        do
        {
            factor += Time.deltaTime * speed;
            yield return null;
        }
        while (factor < 1f);

        currentTextMesh.color = c0;
        currentTextMesh.text = myMsg;

        factor = 0;

        do
        {
            factor += Time.deltaTime * speed;
            currentTextMesh.color = Color.Lerp(c0, c1, factor);
            yield return null;
        }
        while (factor < 1f);
    }

    public void Hide()
    {
        show = false;
        gameObject.SetActive(false);
        enabled = false;
    }

    public void HideWithAnim()
    {
        if (show)
        {
            StopCoroutine("ShowCor");
            StopCoroutine("HideCor");

            StartCoroutine("HideCor");
        }
    }

    private IEnumerator HideCor()
    {
        float endTime = Time.unscaledTime + 0.5f;

        do
        {
            if (BoardManager.Instance.currentBoard == BoardManager.Board.levelSelect)
            {
                Hide();
                yield break;
            }

            yield return null;
        }
        while (Time.unscaledTime < endTime);

        show = false;

        // The loop runs until the 0.2 s text fade is done and the Hide animation has stopped,
        // checking for level select after each frame.
        currentAnim.Play("Hide");
        float speed = 5f;
        float factor = 0f;
        do
        {
            factor += Time.deltaTime * speed;
            currentTextMesh.color = Color.Lerp(c1, c0, factor);
            yield return null;

            if (BoardManager.Instance.currentBoard == BoardManager.Board.levelSelect)
            {
                Hide();
                yield break;
            }
        }
        while ((factor < 1f) || (currentAnim.isPlaying));

        Hide();
    }

    public void HighlightCheckpoint()
    {
        // Foreground sprites turn white and backgrounds green; a later ChangeColor overwrites
        // both.
        for (int i = 0; i < spriteRends.Length; i++)
        {
            spriteRends[i].color = Color.white;
        }

        for (int i = 0; i < spriteRendsBg.Length; i++)
        {
            spriteRendsBg[i].color = Color.green;
        }
    }
}

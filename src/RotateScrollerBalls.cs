/*
 * Spins whichever child ball the Scroller currently targets and eases the previously targeted one
 * back to defaultRotation. A coroutine polls the scroller's target index once per frame. Whenever
 * the target changes, the old index is remembered and the spin speed restarts from zero, then
 * eases toward rotationSpeed. With dontRotateFirst, child 0 is neither spun nor eased back.
 */
using System.Collections;
using UnityEngine;

public class RotateScrollerBalls : MonoBehaviour
{
    private Transform[] items;
    private Vector3 selectedRotationSpeed;
    public Vector3 rotationSpeed = new Vector3(4, 2.5f, 0.66f);

    public float lerpRotationFactor = 1f;
    private int selectedBall, prevSelectedBall;

    private Vector3 vZero;
    private Quaternion defaultLocalRotation;
    public Vector3 defaultRotation;

    private Scroller scroller;

    public bool dontRotateFirst;
    
    private void Awake()
    {
        scroller = GetComponent<Scroller>();
        // The scroller is initialized here, before the children are collected and before the first
        // index poll.
        scroller.Initialize();
        
        Transform trans = transform;
        items = new Transform[trans.childCount];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = trans.GetChild(i);
        }
        selectedBall = 0;
        // -1 means no ball has lost selection yet, so Update eases nothing back.
        prevSelectedBall = -1;
        vZero = Vector3.zero;
        defaultLocalRotation = Quaternion.Euler(defaultRotation);
    }
    
    private void HandleItemSelected(int index)
    {
        if (index != selectedBall)
        {
            prevSelectedBall = selectedBall;
            selectedBall = index;
            selectedRotationSpeed = vZero;
        }
    }

    private void OnEnable()
    {
        // The coroutine is started by name, so stopping it by name first prevents a second copy
        // after re-enabling.
        StopCoroutine("UpdateTargetIndex");
        StartCoroutine("UpdateTargetIndex");
    }

    private IEnumerator UpdateTargetIndex()
    {
        do
        {
            yield return null;
            HandleItemSelected(scroller.GetSceneTargetIndex());
        }
        while (gameObject.activeSelf);
    }
    
    private void Update ()
    {
        if (prevSelectedBall != -1 && !(dontRotateFirst && prevSelectedBall == 0))
        {
	        items[prevSelectedBall].localRotation = Quaternion.Lerp(items[prevSelectedBall].localRotation, defaultLocalRotation,
                Time.deltaTime * lerpRotationFactor);
        }

        if (dontRotateFirst && selectedBall == 0)
			return;
        
        items[selectedBall].Rotate(selectedRotationSpeed * Time.deltaTime, Space.Self);
        // Each frame closes part of the gap to rotationSpeed, in proportion to lerpRotationFactor
        // times the frame time.
        selectedRotationSpeed = Vector3.Lerp(selectedRotationSpeed, rotationSpeed,
            Time.deltaTime * lerpRotationFactor);
    }
}

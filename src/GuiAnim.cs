/*
 * Slides a transform between a captured shown position and a hidden position, in world or local
 * space. Awake takes the current position as the shown one and builds the hidden one, either as an
 * offset (delta) or as an absolute point, keeping the original z. Show and Hide set the target and
 * enable the component. Update then eases toward the target and disables itself on arrival, so the
 * component only runs while animating.
 */
using UnityEngine;
public class GuiAnim : MonoBehaviour
{
	public bool useLocalPos;
	public Vector3 hideOrDeltaPos;
	public bool delta;
	public bool hideAtAwake;
	public bool showAnimAtAwake;
	public float speed = .5f;
	[HideInInspector]
	public Vector3 showPosLocal;
	[HideInInspector]
	public Vector3 hidePosLocal;
	public bool show;
	
	[HideInInspector]
	public Vector3 showPos, hidePos;
	Transform trans;
	float animStartTime, deltaTime;
	bool awaked;


	void Awake()
	{
		awaked=true;
		trans=transform;
		showPos=trans.position;
		showPosLocal=trans.localPosition;
		if(useLocalPos)
		{
			hidePos=delta ? showPosLocal+hideOrDeltaPos : hideOrDeltaPos;
			hidePos.z=showPosLocal.z;
			if(hideAtAwake)
			{
				show=false;
				trans.localPosition=hidePos;
			}
		}
		else
		{
			hidePos=delta ? showPos+hideOrDeltaPos : hideOrDeltaPos;
			hidePos.z=showPos.z;
			if(hideAtAwake)
			{
				show=false;
				trans.position=hidePos;
			}
		}
	}

	void Start()
	{
		// The component stays disabled until Show or Hide, so Update does nothing while idle.
		enabled=false;
		if(showAnimAtAwake)
		{
			if(useLocalPos)
				trans.localPosition=hidePos;
			else
				trans.position=hidePos;
			Show();
		}
		// Local mode animates toward hidePosLocal, which is only filled here from hidePos.
		hidePosLocal=hidePos;
	}
	
	public void HideImmediately()
	{
		show=false;
		if(useLocalPos)
			trans.localPosition=hidePos;
		else
			trans.position=hidePos;
		enabled=false;
	}

	public void EditPositions(Vector3 del)
	{
		// Before Awake no positions have been captured yet, so only the transform moves.
		if(awaked)
		{
			if(useLocalPos)
			{
				showPosLocal+=del;
				hidePosLocal+=del;
			}
			else
			{
				showPos+=del;
				hidePos+=del;
			}
		}
		transform.Translate(del);
	}
	
	public void EditHideDeltaPosition(Vector3 del)
	{
		hideOrDeltaPos+=del;
		if(useLocalPos)
			hidePosLocal+=del;
		else
			hidePos+=del;
	}

	public void Show()
	{
		animStartTime=Time.realtimeSinceStartup;
		show=true;
		enabled=true;
	}
	public void ShowWithoutAnim()
	{
		show=true;
		if(useLocalPos)
			trans.localPosition=showPosLocal;
		else
			trans.position=showPos;
	}

	public void Hide()
	{
		animStartTime=Time.realtimeSinceStartup;
		show=false;
		enabled=true;
	}

	void Update()
	{
		// Real time keeps the animation running when Time.timeScale is zero. The lerp factor grows
		// with the time since Show or Hide was called: with speed 0.5, after 1 s each frame covers
		// half the remaining gap, and from 2 s on it lands on the target.
		deltaTime=Time.realtimeSinceStartup-animStartTime;
		if(useLocalPos)
		{
			if(show)
			{
				// Within 0.01 units it snaps exactly to the target and disables itself.
				if(Vector3.Distance(trans.localPosition,showPosLocal)>.01f)
					trans.localPosition=Vector3.Lerp(trans.localPosition,showPosLocal,deltaTime*speed);
				else
				{
					trans.localPosition=showPosLocal;
					enabled=false;
				}
			}
			else
			{
				if(Vector3.Distance(trans.localPosition,hidePosLocal)>.01f)
					trans.localPosition=Vector3.Lerp(trans.localPosition,hidePosLocal,deltaTime*speed);
				else
				{
					trans.localPosition=hidePosLocal;
					enabled=false;
				}
			}
		}
		else
		{
			if(show)
			{
				if(Vector3.Distance(trans.position,showPos)>.01f)
					trans.position=Vector3.Lerp(trans.position,showPos,deltaTime*speed);
				else
				{
					trans.position=showPos;
					enabled=false;
				}
			}
			else
			{
				if(Vector3.Distance(trans.position,hidePos)>.01f)
					trans.position=Vector3.Lerp(trans.position,hidePos,deltaTime*speed);
				else
				{
					trans.position=hidePos;
					enabled=false;
				}
			}
		}
	}
	
	public void FixShowPos()
	{
		if(useLocalPos)
			trans.localPosition=showPosLocal;
		else
			trans.position=showPos;
		enabled=false;
	}
}

/*
 * Keeps a fixed pool of animated objects and plays one at a brick on request. Start fills the pool
 * with anim entries in the shares given by probability, using each source object once and
 * instantiated copies after that. ShowFbxAnim picks a never-played slot at random, or else the
 * least recently played one, moves it onto the brick, records the time and restarts its animation.
 */
using UnityEngine;

public class HideBrickFbxAnimManager : MonoBehaviour
{
	static HideBrickFbxAnimManager instance=null;
	public Vector3 fbxObjectPositionOffset;
	public bool rotationFromBrick;
	public int bufforLength;
	public GameObject[] anim;
	public int[] probability;
	private Transform [] animationTransBuffer;
	private Animation[] animationBuffer;
	private float [] useTime;
	public GameObject lastShownFbx;

	/// <summary>
	/// Searches the scene on first access and caches the result; OnDisable clears the cache so the
	/// next access searches again.
	/// </summary>
	public static HideBrickFbxAnimManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType(typeof(HideBrickFbxAnimManager)) as HideBrickFbxAnimManager;
				if (instance == null)
					return null;
			}
			
			return instance;
		}
	}

	void OnDisable()
	{
		instance = null;
	}

	void Start()
	{
		useTime = new float[bufforLength];
		animationTransBuffer = new Transform[bufforLength];
		animationBuffer = new Animation[bufforLength];
		bool[] used = new bool[anim.Length];
		int probid = -1;
		int index = -1;
		for (int i = 0; i < bufforLength; i++)
		{
			if(i >= probid && index+1 < probability.Length)
			{
				index++;
				// probability holds percentages of bufforLength. With length 10 and {30, 70},
				// slots 0-2 take anim[0] and slots 3-9 take anim[1]; if the shares sum below 100,
				// the last entry fills the remaining slots.
				probid = i+Mathf.RoundToInt(probability[index]*0.01f*bufforLength);
			}
			// The first slot of each entry reuses the source object itself, and later slots get
			// instantiated copies, all reparented under this object.
			if(used[index] == false)
			{
				used[index] = true;
				animationTransBuffer[i] = anim[index].transform;
			}
			else
			{
				 animationTransBuffer[i] = GameObject.Instantiate(anim[index]).transform;
			}
			animationTransBuffer[i].parent = transform;
			animationBuffer[i] = animationTransBuffer[i].GetComponent<Animation>();
		}
	}

	public void ShowFbxAnim(Brick brick)
	{
		bool wasUnused = false; 
		for (int i = 0; i < useTime.Length; i++)
		{
			// A zero useTime marks a slot that has never played, because Start leaves the array
			// zeroed.
			if(useTime[i] == 0)
			{
				wasUnused = true;
			}
		}
		int index = 0;
		if(wasUnused)
		{
			int safetyCounter = 0;
			do
			{
				index = Random.Range(0,bufforLength);
				safetyCounter++;
				if(safetyCounter > 10001)
				{
					Debug.LogError("wd exp");
				}
			}
			while (useTime[index] != 0);
		}
		else
		{
			// When every slot has played, the smallest recorded time wins, so the oldest animation
			// is restarted.
			float min = float.MaxValue;
			for (int i = 0; i < useTime.Length; i++)
			{
				if(useTime[i] < min)
				{
					min = useTime[i];
					index = i;
				}
			}
		}
		lastShownFbx = animationTransBuffer[index].gameObject;

		useTime[index] = Time.time;
		animationTransBuffer[index].position = brick.trans.position;
		animationTransBuffer[index].Translate(fbxObjectPositionOffset, Space.Self);
		if(rotationFromBrick)
		{
			animationTransBuffer[index].rotation = brick.trans.rotation;
		}
		animationBuffer[index].Rewind();
		animationBuffer[index].Play();

	}
}

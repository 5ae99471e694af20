/*
 * Drives its height from one entry of the game timer's samples like a peak meter. Rises jump
 * straight to the new value, falls ease down, and the y scale is the value times 10.
 */
using UnityEngine;

public class Star : MonoBehaviour 
{
	public int sampleIndex;
	Transform trans;
	float currentVal,
		newVal,
		lastVal;

	float maxSampleVal = -float.MaxValue,
		minSampleVal = float.MaxValue;

	void Start()
	{
		trans = transform;

		trans.localScale = new Vector3(1, 0, 1);
	}

	void Update()
	{
		if(!GameTimer.Instance.enabled) return;
		
		newVal = GameTimer.Instance.Samples[sampleIndex];

		if(maxSampleVal < newVal) maxSampleVal = newVal;
		if(minSampleVal > newVal) minSampleVal = newVal;

		// A decay rate of 5 closes about 8% of the gap per frame at 60 fps; the bar starts flat
		// from the zero y scale set in Start.
		if(newVal > lastVal)
		{
			currentVal = newVal;
		}
		else
			currentVal = Mathf.Lerp(currentVal, newVal, Time.deltaTime * 5);

		lastVal = currentVal;

		trans.localScale = new Vector3(1, currentVal * 10, 1);
	}
}

/*
 * On each enable, places the object at a random local offset, within ±random on each axis, around
 * its parent's origin.
 */
using System;
using UnityEngine;

public class RandomLocalPosition : MonoBehaviour
{
	private void OnEnable()
	{
		base.transform.localPosition = new Vector3(UnityEngine.Random.Range(-this.random.x, this.random.x), UnityEngine.Random.Range(-this.random.y, this.random.y), UnityEngine.Random.Range(-this.random.z, this.random.z));
	}

	[SerializeField]
	private Vector3 random;
}

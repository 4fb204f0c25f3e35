/*
 * Destroys its own GameObject as soon as the component wakes.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
	private void Awake()
	{
		Destroy(gameObject);
	}
}

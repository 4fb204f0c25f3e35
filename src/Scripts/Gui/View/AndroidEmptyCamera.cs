/*
 * A component whose Awake is empty, so attaching it runs no code.
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidEmptyCamera : MonoBehaviour
{
	void Awake()
	{
	}
}

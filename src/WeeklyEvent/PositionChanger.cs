/*
 * Snaps the object's local position to one of a serialized list of points and reports which one it
 * currently matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class PositionChanger : MonoBehaviour
{
	[SerializeField]
	private List<Vector3> positions;

	public int PositionIndex
	{
		get
		{
			Vector3 pos = base.transform.localPosition;
			int num = this.positions.FindIndex((Vector3 v) => v == pos);
			return (num >= 0) ? num : 0;
		}
		set
		{
			base.transform.localPosition = this.positions[value];
		}
	}
}

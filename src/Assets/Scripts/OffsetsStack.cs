/*
 * Lays out pushed objects as children, stepping back from End toward Start. Init splits the span
 * into Capacity steps and masks which axes move. Each Push places the new child one step before
 * the last child, and keeps the object's own position on axes that do not step.
 */
using UnityEngine;

public class OffsetsStack : MonoBehaviour
{
	private int Capacity { get; set; }

	private Vector3 Start { get; set; }

	private Vector3 End { get; set; }

	private Vector3 Step { get; set; }

	private Vector3 StepMask { get; set; }

	private Vector3 StepInverseMask { get; set; }

	private int ChildCount
	{
		get
		{
			return base.transform.childCount;
		}
	}

	public void Init(int capacity, Vector3 preferredStart, Vector3 preferredEnd)
	{
		this.Capacity = capacity;
		this.Start = preferredStart;
		this.End = preferredEnd;
		this.Step = (this.End - this.Start) / (float)this.Capacity;
		Vector3 vector = this.Step;
		vector.x = ((vector.x == 0f) ? 0 : 1);
		vector.y = ((vector.y == 0f) ? 0 : 1);
		vector.z = ((vector.z == 0f) ? 0 : 1);
		// Flips the mask: a step of (0, 2, 0) gives a mask of (0, 1, 0) and an inverse of (1, 0,
		// 1).
		Vector3 vector2 = vector - Vector3.one;
		vector2 *= -1f;
		this.StepMask = vector;
		this.StepInverseMask = vector2;
	}

	private bool IsStackOverflow(Vector3 offset)
	{
		Vector3 start = this.Start;
		start.Scale(this.StepMask);
		return offset.x < start.x || offset.y < start.y || offset.z < start.z;
	}

	private Vector3 CalculateCurrentOffset()
	{
		Vector3 vector = this.End;
		if (this.ChildCount > 0)
		{
			vector = base.transform.GetChild(this.ChildCount - 1).transform.localPosition;
		}
		vector -= this.Step;
		vector.Scale(this.StepMask);
		return vector;
	}

	public void Push(GameObject obj)
	{
		Vector3 vector = obj.transform.position;
		vector.Scale(this.StepInverseMask);
		Vector3 vector2 = this.CalculateCurrentOffset();
		obj.transform.SetParent(base.transform, false);
		obj.transform.localPosition = vector + vector2;
		// With Start (0,0,0), End (0,10,0) and capacity 5, the step is (0,2,0), so pushes land at
		// y 8, 6, 4, 2, 0, then −2. That sixth offset is below Start, so End and every child move
		// up by 7 steps (14), and the children end up at y 22 down to 12.
		if (this.IsStackOverflow(vector2))
		{
			Vector3 b = this.Step * (float)(this.Capacity + 2);
			this.End += b;
			for (int i = 0; i < this.ChildCount; i++)
			{
				Transform child = base.transform.GetChild(i);
				child.localPosition += b;
			}
		}
	}
}

/*
 * Turns depth into a vertical sprite shift at half scale: in the editor and in play, each
 * LateUpdate sets the local position to (0, world z × 0.5, 0).
 */
using UnityEngine;

[ExecuteInEditMode]
public class ApplySpriteOffsetY : MonoBehaviour
{
	public static float Get(float z)
	{
		return z * 0.5f;
	}

	/// <summary>
	/// Moves depth into height and flattens z: for example, (3, 1, 10) becomes (3, 5, 0).
	/// </summary>
	public static Vector3 Get(Vector3 original)
	{
		original.y = ApplySpriteOffsetY.Get(original.z);
		original.z = 0f;
		return original;
	}

	private void Start()
	{
		this.ApplyOffsetY();
	}

	private void LateUpdate()
	{
		this.ApplyOffsetY();
	}

	public void ApplyOffsetY()
	{
		float z = base.transform.position.z;
		Vector3 localPosition = new Vector3(0f, ApplySpriteOffsetY.Get(z), 0f);
		base.transform.localPosition = localPosition;
	}

	public const float Coef = 0.5f;
}

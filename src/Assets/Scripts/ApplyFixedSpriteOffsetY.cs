/*
 * Every frame, in the editor as well, sets this object's local position to (0, (world z − fixedZ)
 * × 0.5, 0), so depth measured from a fixed plane becomes a vertical sprite shift.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class ApplyFixedSpriteOffsetY : MonoBehaviour
{
	private void Start()
	{
		this.ApplyOffsetY();
	}

	private void LateUpdate()
	{
		this.ApplyOffsetY();
	}

	private void ApplyOffsetY()
	{
		float z = base.transform.position.z;
		Vector3 localPosition = new Vector3(0f, ApplyFixedSpriteOffsetY.Get(z - this.fixedZ), 0f);
		base.transform.localPosition = localPosition;
	}

	public static float Get(float z)
	{
		return z * 0.5f;
	}

	public const float Coef = 0.5f;

	[SerializeField]
	[FormerlySerializedAs("FixedZ")]
	private float fixedZ;
}

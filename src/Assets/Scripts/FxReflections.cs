/*
 * Exposes the Animator assigned in the inspector through a read-only property.
 */
using UnityEngine;

public class FxReflections : MonoBehaviour
{
	public Animator ReflectionsAnimator
	{
		get
		{
			return this.animator;
		}
	}

	[SerializeField]
	private Animator animator;
}

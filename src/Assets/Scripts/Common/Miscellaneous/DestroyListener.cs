/*
 * Lets other code ask whether a GameObject is gone or marked destroyed. A null object counts as
 * destroyed, and an object without this component counts as alive.
 */
using UnityEngine;

public class DestroyListener : MonoBehaviour
{
	public bool Destroyed { get; private set; }

	public static bool IsDestroyCalled(GameObject o)
	{
		if( o == null )
		{
			return true;
		}

		DestroyListener listener = o.GetComponent<DestroyListener>();

		if( listener == null )
		{
			return false;
		}

		return listener.Destroyed;
	}

	public void MarkAsDestroyed()
	{
		Destroyed = true;
	}

	private void OnDestroy()
	{
		MarkAsDestroyed();
	}
}

/*
 * Moves a chosen transform down by 8 local units while the Button on the same object is held, and
 * back up when it is released or the pointer leaves. Re-entering while still held moves it down
 * again. The rest position is captured on first use and reused afterwards. Down, enter and exit
 * are ignored while the Button is inactive or not interactable; pointer-up is not.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MovableButton : MonoBehaviour, 
	IPointerDownHandler, IPointerUpHandler, 
	IPointerEnterHandler, IPointerExitHandler
{
	private const int PressOffsetY = -8;

	[SerializeField]
	private Transform transformToMove;

	private Button button;
	/// <summary>
	/// Nullable so the rest position is read once, on first use, rather than in Awake; later moves
	/// of the transform are not picked up.
	/// </summary>
	private Vector3? origPosition;

	public bool IsPressed
	{
		get;
		private set;
	}

	private void Awake()
	{
		this.button = this.GetComponent<Button>();
	}

	private Vector3 GetOrigPosition()
	{
		if (origPosition.HasValue == false)
		{
			origPosition = transformToMove.transform.localPosition;
		}

		return origPosition.Value;
	}
	#region IPointerDownHandler implementation
	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		if (button.IsActive() == false || button.IsInteractable() == false)
		{
			return;
		}

		OnPointerDown();
	}
	#endregion
	#region IPointerUpHandler implementation
	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		// Not gated on interactable, so a button disabled in the middle of a press still returns
		// to its rest position.
		if (IsPressed)
		{
			OnPointerUp();
		}
	}
	#endregion

	#region IPointerEnterHandler implementation
	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		if (button.IsActive() == false || button.IsInteractable() == false)
		{
			return;
		}

		if (IsPressed)
		{
			OnPointerEnter();
		}
	}
	#endregion 
	#region IPointerExitHandler implementation
	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		if (button.IsActive() == false || button.IsInteractable() == false)
		{
			return;
		}

		if (IsPressed)
		{
			OnPointerExit();
		}
	}
	#endregion

	protected virtual void OnPointerDown()
	{
		transformToMove.transform.localPosition = this.GetOrigPosition() + new Vector3(0f, PressOffsetY, 0f);
		IsPressed = true;
	}

	protected virtual void OnPointerUp()
	{
		transformToMove.transform.localPosition = this.GetOrigPosition();
		IsPressed = false;
	}

	protected virtual void OnPointerEnter()
	{
		if (IsPressed)
		{
			transformToMove.transform.localPosition = this.GetOrigPosition() + new Vector3(0f, PressOffsetY, 0f);
		}
	}

	/// <summary>
	/// Leaves IsPressed true, so a later re-entry or pointer-up still sees the press.
	/// </summary>
	protected virtual void OnPointerExit()
	{
		transformToMove.transform.localPosition = this.GetOrigPosition();
	}
}

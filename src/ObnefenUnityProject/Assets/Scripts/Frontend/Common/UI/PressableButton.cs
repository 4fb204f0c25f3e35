/*
 * A Unity UI Button that raises parameterless events after the base pointer down, up, enter and
 * exit handling. It also lets code force the pressed or normal visual state. Each event is
 * null-checked, so having no subscribers is fine.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PressableButton : Button
{
	public delegate void OnPressAction();
	public event OnPressAction Pressed;

	public delegate void OnReleaseAction();
	public event OnReleaseAction Released;

	public delegate void OnPointerExitAction();
	public event OnPointerExitAction PointerExited;

	public delegate void OnPointerEnterAction();
	public event OnPointerEnterAction PointerEntered;

	public override void OnPointerDown(PointerEventData eventData)
	{
		// The base handling runs first, so the button's own state transition has already happened
		// when subscribers are notified.
		base.OnPointerDown(eventData);
		if (Pressed != null)
		{
			Pressed();
		}
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		if (Released != null)
		{
			Released();
		}		
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData);
		if (PointerExited != null)
		{
			PointerExited();
		}
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);
		if (PointerEntered != null)
		{
			PointerEntered();
		}
	}

	/// <summary>
	/// Plays the Pressed transition instantly (the second argument is true) with no pointer
	/// involved; it changes only the visuals and does not invoke onClick.
	/// </summary>
	public void SetPressed()
	{
		this.DoStateTransition(Button.SelectionState.Pressed, true);
	}

	public void SetReleased()
	{
		this.DoStateTransition(Button.SelectionState.Normal, true);
	}
}

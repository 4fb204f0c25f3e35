/*
 * Forwards pointer down, up, enter and exit from the EventSystem to serializable UnityEvents.
 * These can be wired in the Inspector or subscribed in code through the public properties.
 * DisallowMultipleComponent keeps one instance per object, so each callback is raised once per
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class PointerEvents : MonoBehaviour,
	IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	PointerEvent pointerDownCallback = new PointerEvent();
	[SerializeField]
	PointerEvent pointerUpCallback = new PointerEvent();
	[SerializeField]
	PointerEvent pointerEnterCallback = new PointerEvent();
	[SerializeField]
	PointerEvent pointerExitCallback = new PointerEvent();

	/// <summary>
	/// Each property returns its serialized field's instance, so code and Inspector listeners share
	/// one event.
	/// </summary>
	public UnityEvent<PointerEventData> PointerDown { get { return pointerDownCallback; } }
	public UnityEvent<PointerEventData> PointerUp { get { return pointerUpCallback; } }
	public UnityEvent<PointerEventData> PointerEnter { get { return pointerEnterCallback; } }
	public UnityEvent<PointerEventData> PointerExit { get { return pointerExitCallback; } }

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		pointerDownCallback.Invoke(eventData);
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		pointerUpCallback.Invoke(eventData);
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		pointerEnterCallback.Invoke(eventData);
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		pointerExitCallback.Invoke(eventData);
	}

	/// <summary>
	/// A non-generic subclass so Unity can serialize the event fields.
	/// </summary>
	[Serializable]
	class PointerEvent : UnityEvent<PointerEventData> { }
}

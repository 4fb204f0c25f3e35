/*
 * Forwards the EventSystem's four drag callbacks to serializable UnityEvents. These can be wired
 * in the Inspector or subscribed through the public properties. Each explicit interface method
 * invokes only its matching event, with the pointer data.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DragEvents : MonoBehaviour,
	IBeginDragHandler, IInitializePotentialDragHandler, IDragHandler, IEndDragHandler
{
	[SerializeField]
	DragEvent beginDragCallback = new DragEvent();
	[SerializeField]
	DragEvent initializePotentialDragCallback = new DragEvent();
	[SerializeField]
	DragEvent dragCallback = new DragEvent();
	[SerializeField]
	DragEvent endDragCallback = new DragEvent();

	/// <summary>
	/// Properties return the same instances as the serialized fields, so listeners added in code
	/// and in the Inspector share one event.
	/// </summary>
	public UnityEvent<PointerEventData> BeginDrag { get { return beginDragCallback; } }
	public UnityEvent<PointerEventData> InitializePotentialDrag { get { return initializePotentialDragCallback; } }
	public UnityEvent<PointerEventData> Drag { get { return dragCallback; } }
	public UnityEvent<PointerEventData> EndDrag { get { return endDragCallback; } }

	void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
	{
		beginDragCallback.Invoke(eventData);
	}

	void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData)
	{
		initializePotentialDragCallback.Invoke(eventData);
	}

	void IDragHandler.OnDrag(PointerEventData eventData)
	{
		dragCallback.Invoke(eventData);
	}

	void IEndDragHandler.OnEndDrag(PointerEventData eventData)
	{
		endDragCallback.Invoke(eventData);
	}

	/// <summary>
	/// A concrete non-generic subclass lets Unity serialize the event fields.
	/// </summary>
	[Serializable]
	class DragEvent : UnityEvent<PointerEventData> { }
}

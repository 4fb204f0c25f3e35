/*
 * Turns drags on this RectTransform into OnFlick events carrying the cursor and its movement in
 * the rect's local space. While a drag is active, it holds a high frame rate request with
 * FpsManager.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwitchMenuScroll : MonoBehaviour, ISwipeHandler, IInitializePotentialDragHandler, IDragHandler, IEndDragHandler
{
	public bool IsEnabled { get; set; }
	
	public event Action<Vector2, Vector2> OnFlick = (a, b) => { };
    public event Action OnFlickEnded = () => { };
    
	private Camera mainCamera;
	private bool isDragging;
	private RectTransform rectTransform;
	private Vector2 prevPos = new Vector2();
	private string fpsSender;
	
	private void Awake()
	{
		// Joins the base and runtime type names, so each subclass pushes and pops under its own
		// key.
		fpsSender = typeof(SwitchMenuScroll).Name + "_" + GetType().Name;
		
		rectTransform = (RectTransform)transform;
		// The nearest ancestor Camera maps screen points into the rect; if none is found, a
		// warning is logged and null is passed on.
		mainCamera = FindCamera();
	}
	
	private void OnDestroy()
	{
		FpsManager.Instance.PopFps(fpsSender);
	}

	private Camera FindCamera()
	{
		for (var parent = transform.parent; parent != null; parent = parent.parent)
		{
			var camera = parent.GetComponent<Camera>();
			if (camera != null)
			{
				return camera;
			}
		}
		
		Debug.LogWarning("SwitchMenuScroll, can not find camera");
		return null;
	}

	void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData)
	{
		isDragging = false;
	}

	void IDragHandler.OnDrag(PointerEventData eventData)
	{
		if (!IsEnabled)
		{
			return;
		}
		
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, mainCamera, out Vector2 localCursor);

		Vector2 delta;
		if (!isDragging) 
		{
			isDragging = true;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.pressPosition, mainCamera, out Vector2 pressPos);
			// The first delta is measured from the press point and so includes any movement made
			// before the drag began; later deltas are measured from the previous event.
			delta = localCursor - pressPos;
			prevPos = localCursor;
		}
		else
		{
			delta = localCursor - prevPos;
			prevPos = localCursor;
		}
		OnFlick(localCursor, delta);
		FpsManager.Instance.PushHighFps(fpsSender);
	}


	void IEndDragHandler.OnEndDrag(PointerEventData eventData)
	{
		// Only a drag that produced a flick ends one and releases the frame rate request.
		if (isDragging)
		{
			OnFlickEnded();
			isDragging = false;
			FpsManager.Instance.PopFps(fpsSender);
		}
	}
}

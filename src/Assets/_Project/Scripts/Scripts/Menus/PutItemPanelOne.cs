/*
 * Shows one item panel at a given position, fading it in over fadeTime. Hiding fades it out and
 * then deactivates the object.
 */
using DG.Tweening;
using UnityEngine;

public class PutItemPanelOne : MonoBehaviour
{
	[ SerializeField ] private PrefabInstance panelInstance;
	[ SerializeField ] private float fadeTime = 0f;
	[ SerializeField ] private SpriteHolder holderItems;
	private CanvasGroup	fadeGroup;
	private PutItemPanel panel;

	public void ShowPanel( CollectableItem item, int count, Vector3 position )
	{
		// The panel and the fade group are looked up lazily on the first show, so HidePanel relies
		// on ShowPanel having run first.
		if( panel == null )
		{
			panel = panelInstance.GetInstance<PutItemPanel>();
		}

		if( fadeGroup == null )
		{
			fadeGroup = GetComponent<CanvasGroup>();
		}

		transform.position = position;

		var itemsWrapper = new PutItemPanel.CollectableItemsWrapper( item, count, holderItems );
		panel.Init( itemsWrapper, false, -1 );

		fadeGroup.alpha = 0f;
		fadeGroup.DOFade( 1f, fadeTime );
	}

	public void HidePanel()
	{
		fadeGroup.DOFade( 0f, fadeTime ).OnComplete( () => gameObject.SetActive( false ) );
	}
}

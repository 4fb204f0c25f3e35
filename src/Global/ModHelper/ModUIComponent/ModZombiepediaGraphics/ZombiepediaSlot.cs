/*
 * Spawns a copy of its element prefab under itself when the page side in the info matches the
 * slot's side or the slot is Universal, then passes the info to the copy's Init.
 */
using UnityEngine;

public class ZombiepediaSlot : MonoBehaviour {
	[SerializeField]
	private ZombiepediaPageElement element;
	[SerializeField]
	private ZombiepediaMenu.PageSideType sideType;
	[SerializeField]
	private SpecialFlag flag;

	public SpecialFlag Flag {
		get { return flag; }
	}

	public ZombiepediaMenu.PageSideType SideType {
		get {
			return sideType;
		}
	}

	public void InstantiateElement(ZombiepediaInitInfo info) {
		if(sideType != ZombiepediaMenu.PageSideType.Universal) {
			if(info.PageSide != sideType) return;
		}
		var newElement = Object.Instantiate(element);
		// Passing false keeps the prefab's local layout values instead of its world position.
		newElement.transform.SetParent(transform, false);
		newElement.Init(info);
	}

	public enum SpecialFlag {
		None = 0,
		Scraper = 1,
	}
}

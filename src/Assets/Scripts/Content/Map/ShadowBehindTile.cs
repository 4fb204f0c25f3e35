/*
 * Moves one shared two-half shadow behind a tapped tile and shows each half only when the cell
 * up-left or up-right is visible. Hide does nothing unless it names the last shown cell, so an
 * older jump finishing leaves a newer shadow visible.
 */
using UnityEngine;

public class ShadowBehindTile : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer leftHalf, rightHalf;

	private Cell tappedCell;

	public void Show(Cell tappedCell)
	{
		this.tappedCell = tappedCell;
		gameObject.SetActive(true);
		var showLeft = TilesStorage.Instance.CellCollection.IsCellVisible(TileUtils.GetUpLeftCoord(tappedCell.Coord));
		var showRight = TilesStorage.Instance.CellCollection.IsCellVisible(TileUtils.GetUpRightCoord(tappedCell.Coord));
		leftHalf.gameObject.SetActive(showLeft);
		rightHalf.gameObject.SetActive(showRight);
		transform.position = tappedCell.Viewer.transform.position + new Vector3(0, 79, 10);
	}

	public void Hide(Cell tappedCell)
	{
		if (this.tappedCell != tappedCell)
			return;

		gameObject.SetActive(false);
	}
}

/*
 * Draws one map tile and keeps its look in step with its Cell. Init places the tile and stores the
 * materials, and UpdateColor picks a material from the cell's colour. The stamina cost icon, the
 * tutorial balloon and the blocked-neighbour shader stay off until MapDrawingFinished sets
 * mapDrawingComplete. After that, UpdateCostIconAndBalloon creates or removes the cost icon,
 * unless SpendStamina's fade-out animation, held in costOutAnimation, is running and owns the
 * icon. Jump and SetShadowEnabled handle the tap bounce and the per-half shadow sprites.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class CellViewer : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer cellSprite;
	[SerializeField]
	private Material defaultMaterial;
	[SerializeField]
	private CellCostIcon tileCostIcon;
	[SerializeField]
	private RewardIcon rewardIconPrefab;
	[SerializeField]
	private Sprite spriteTileShadow;

	private Material blackMaterial;
	private Material preGreenMaterial;
	private Material permanentlyBlockedMaterial;

	private Tweener tweenJump;
	private Cell cell;
	private CellCostIcon tileCostInstance;
	private RewardIcon rewardIcon;

	/// <summary>
	/// Stays false after Init until MapDrawingFinished; while false, UpdateLockedCover and
	/// UpdateCostIconAndBalloon return without doing anything.
	/// </summary>
	private bool mapDrawingComplete;
	/// <summary>
	/// Set by SpendStamina; while it is non-null, UpdateCostIconAndBalloon neither creates nor
	/// destroys the cost icon, so the icon is left to the fade animation.
	/// </summary>
	private Sequence costOutAnimation;

	private SpriteRenderer leftShadow, rightShadow;
	private BalloonMessage staminaTutorialBalloon;

	public SpriteRenderer CellSprite
	{
		get { return cellSprite; }
	}

	private void Awake()
	{
		// Paired with the unsubscribe in OnDestroy, so the singleton's event does not keep calling
		// a destroyed tile.
		TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
	}

	public void Init(Transform parent, Cell cell, Material blackMaterial, Material preGreenMaterial, Material permanentlyBlockedMaterial, SpriteHolder tilesHolder)
	{
		transform.SetParent(parent, false);
		// Isometric placement: cell (2,1) moves by x=(2-1)*80=80, y=(2+1)*40=120, z=3. Cells
		// further along X+Y get a larger z.
		transform.localPosition += new Vector3((cell.X - cell.Y) * 160 / 2, (cell.X + cell.Y) * 80 / 2, cell.X + cell.Y);

		name = string.Format("Cell[{0}][{1}]", cell.X, cell.Y);

		var tileSprite = tilesHolder.GetSprite("tile" + cell.TileId);
		if (tileSprite == null)
		{
			// The alert does not stop Init; a null sprite is still assigned below.
			NativeAlert.Instance.Show("Tile not found in AssetBundle: tile" + cell.TileId);
		}

		cellSprite.sprite = tileSprite;

		this.blackMaterial = blackMaterial;
		this.preGreenMaterial = preGreenMaterial;
		this.permanentlyBlockedMaterial = permanentlyBlockedMaterial;

		this.cell = cell;
		// Clears the icon, animation and drawing flag, so nothing stamina-related appears before
		// MapDrawingFinished.
		tileCostInstance = null;
		mapDrawingComplete = false;
		costOutAnimation = null;
	}

	public void UpdateColor()
	{
		UpdateCostIconAndBalloon();

		switch (cell.CellColor)
		{
			case Cell.Color.None:
				// A None cell is hidden by a transparent colour, and its material is left as it
				// was.
				cellSprite.color = Color.clear;
				break;
			case Cell.Color.Black:
				cellSprite.color = Color.white;
				cellSprite.material = blackMaterial;
				break;
			case Cell.Color.PreGreen:
				cellSprite.color = Color.white;
				// Pre-green cells that are permanently blocked get their own material instead of
				// the pre-green one.
				cellSprite.material = cell.IsPermanentlyBlocked ? permanentlyBlockedMaterial : preGreenMaterial;
				break;
			case Cell.Color.Green:
				cellSprite.color = Color.white;
				cellSprite.material = defaultMaterial;
				break;
		}
	}

	public void SpendStamina()
	{
		if (tileCostInstance == null)
		{
			Debug.LogWarning("Trying to spend stamina, but icon not instantiated", this);
			return;
		}

		// The sequence is paused while it is built and then started with Restart. The icon rises
		// 40 units over 0.6s and fades from 0.25s to 0.75s, and OnComplete destroys it.
		costOutAnimation = DOTween.Sequence().Pause();
		costOutAnimation.Insert(0, tileCostInstance.transform.DOLocalMoveY(tileCostInstance.transform.localPosition.y + 40, 0.6f).SetEase(Ease.OutCubic));
		costOutAnimation.Insert(0.25f, tileCostInstance.GetComponent<CanvasGroup>().DOFade(0, 0.5f));
		costOutAnimation.OnComplete(() =>
		{
			Destroy(tileCostInstance.gameObject);
			tileCostInstance = null;
		});
		costOutAnimation.Restart();
	}

	public void Jump(bool isBigJump)
	{
		// Stops a running jump before a new one reads the current position.
		TweenUtils.KillAndNull(ref tweenJump, true);

		var shadow = MapController.Instance.Map.ShadowBehindTile;
		shadow.Show(cell);

		// The tile is dropped by 10 (big jump) or 2 units at once, then tweened back to its rest y
		// over 0.2s.
		var y = isBigJump ? 10 : 2;
		var localPosition = transform.localPosition;
		var initialLocalY = localPosition.y;
		localPosition.y -= y;
		transform.localPosition = localPosition;

		// Paired with PopFps in OnKill, which runs both when the tween is killed and after it
		// completes and auto-kills.
		FpsManager.Instance.PushHighFps(GetType().Name);
		tweenJump = transform.DOLocalMoveY(initialLocalY, 0.2f)
			.OnComplete(() => shadow.Hide(cell))
			.OnKill(() =>
			{
				FpsManager.Instance.PopFps(GetType().Name);

				tweenJump = null;
			});
	}

	private void OnTutorialPassed(string name)
	{
		if (name.Equals("tutorialStaminaTile"))
			UpdateStaminaTutorialBalloon();
	}

	public void MapDrawingFinished()
	{
		mapDrawingComplete = true;
		UpdateLockedCover();
		UpdateCostIconAndBalloon();
	}

	public void UpdateLockedCover()
	{
		// Only pre-green cells get the cover, and only after the map is drawn.
		if (cell.CellColor != Cell.Color.PreGreen || !mapDrawingComplete)
			return;

		// Each blocked neighbour adds its edge or corner. Merge keeps the maximum per field, so
		// offsets (1,1) and (1,0) give Top=1 and TopRight=1.
		if (!cell.IsPermanentlyBlocked && cell.BlockedBy.Any())
		{
			var shaderData = new TileShaderData();

			foreach (var n in TileUtils.NeighbourOffsetsClockwise)
			{
				if (!cell.BlockedByOffsets.Contains(n))
					continue;

				var shader = TileShaderData.GetData(Mathf.RoundToInt(n.x), Mathf.RoundToInt(n.y)); // Находим конфиг под тайл с нужными координатами
				shaderData.Merge(shader);
			}

			shaderData.SetToMaterial(CellSprite.material);
		}
	}

    private BalloonMessage TutorialBalloonSpawner()
    {
        var text = LocalizationManager.Instance.Get("gui.map.tile.stamina.tutorial");
        // Spawns the balloon 70 units above the tile and 20 units lower on z.
        return MapController.Instance.BalloonMsgManager.SpawnBalloonAtMap(text, transform.position + new Vector3(0, 70, -20), Corners.CornerType.Bottom);
    }

	private void UpdateStaminaTutorialBalloon()
    {
        var passed = TutorialStorage.Instance.IsTutorialPassed("tutorialStaminaTile");
        var show = IsCellWithStamina() && !passed;
        // CheckBalloon gets the desired state and the field by ref, and calls the spawner only
        // when a balloon is needed.
        MapController.Instance.BalloonMsgManager.CheckBalloon(show, ref staminaTutorialBalloon, TutorialBalloonSpawner);
    }

	private void UpdateCostIconAndBalloon()
	{
		// Only cells with Type.None carry a stamina cost.
		if (cell.CellType != Cell.Type.None || !mapDrawingComplete)
			return;

		if (IsCellWithStamina())
		{
			// No new icon is made while the fade from SpendStamina is still running.
			if (tileCostInstance == null && costOutAnimation == null)
			{
				tileCostInstance = Instantiate(tileCostIcon);
				tileCostInstance.Init(WebConfigParams.Instance.StaminaSpendTile);
				tileCostInstance.transform.SetParent(transform, false);
				// Vector3.back puts the icon one unit lower on z than the tile.
				tileCostInstance.transform.position = transform.position + Vector3.back;
			}
		}
		else if (tileCostInstance != null && costOutAnimation == null)
		{
			Destroy(tileCostInstance.gameObject);
			tileCostInstance = null;
		}

        UpdateStaminaTutorialBalloon();
	}

	public void UpdateRewardIcon(Cell.VisualCellReward visualReward)
	{
		// Green cells always qualify. Pre-green cells qualify only when the type is None, and
		// typed cells hide a reward that is already collected. When needShow is false, an existing
		// icon is left as it is.
		var needShow = cell.CellColor == Cell.Color.Green;
		var hasRewardToShow = visualReward != Cell.VisualCellReward.None;

		if (cell.CellType == Cell.Type.None)
		{
			needShow = needShow || cell.CellColor == Cell.Color.PreGreen;
		}
		else
		{
			hasRewardToShow = hasRewardToShow && cell.RewardStatus != Cell.Reward.Collected; // Если награда уже получена - показывать не нужно
		}

		if (needShow)
		{
			if (hasRewardToShow)
			{
				if (rewardIcon == null)
				{
					rewardIcon = Instantiate(rewardIconPrefab);
					rewardIcon.transform.SetParent(transform, false);
					rewardIcon.transform.position += new Vector3(49, 43, 0);
				}

				rewardIcon.Set(visualReward);
				rewardIcon.gameObject.SetActive(true);
			}
			else if (rewardIcon != null)
			{
				Destroy(rewardIcon.gameObject);
			}
		}
	}

	private bool IsCellWithStamina()
	{
		// For example, a Free pre-green cell shows a cost, but not once it is permanently blocked
		// or not Free.
		return cell.CellColor == Cell.Color.PreGreen && cell.CellStatus == Cell.Status.Free && !cell.IsPermanentlyBlocked;
	}

	public void Destroy()
	{
		Destroy(gameObject);
	}

	public void SetShadowEnabled(bool isLeftHalf, bool enable)
	{
		if (isLeftHalf)
			SetShadowEnabled(ref leftShadow, isLeftHalf, enable);
		else
			SetShadowEnabled(ref rightShadow, isLeftHalf, enable);
	}

	private void SetShadowEnabled(ref SpriteRenderer currentShadow, bool isLeftHalf, bool enable)
	{
		// Returns when the half is already in the requested state, e.g. enable=true with an
		// existing shadow.
		if (enable == (currentShadow != null))
			return;

		if (!enable)
		{
			Destroy(currentShadow.gameObject);
			currentShadow = null;
		}
		else
		{
			var shadowInstance = new GameObject(string.Format("Shadow[{0};{1}] {2}", cell.X, cell.Y, isLeftHalf ? @"\" : "/"));
			shadowInstance.transform.SetParent(transform);
			// The shadow sits 39 units above the tile and 80 units higher on z.
			var shadowPos = transform.position + new Vector3(0, 39, 80);
			shadowInstance.transform.position = shadowPos;

			currentShadow = shadowInstance.AddComponent<SpriteRenderer>();
			currentShadow.sprite = spriteTileShadow;
			// The right half reuses the same sprite, mirrored.
			currentShadow.flipX = !isLeftHalf;
		}
	}

	private void OnDestroy()
	{
		TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;
	}

}

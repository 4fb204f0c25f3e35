/*
 * Moves a map camera to follow a scroll rect. The scrolled content is sized from the tile map
 * borders scaled by Zoom. Each scroll change converts the content's anchored position back to map
 * units, snaps it to an eighth-unit grid and places the camera at cameraStartPosition plus that
 * offset. Init needs the config loaded: it sizes the content, takes the map center as the camera
 * base and scrolls to the last played mission's tile. A press released without any drag raises
 * Tapped.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class ScrollMap : InverseScrollRect, IPointerDownHandler, IPointerUpHandler
{
    private const int PreferredElasticZoneSize = 300;

    [SerializeField]
    [FormerlySerializedAs("_mainCamera")]
    private Camera mainCamera;

    protected float Zoom => GetZoom();
    
    /// <summary>
    /// Borders from the previous resize, compared with the new ones in GetResizeDirection; they
    /// start at zero and are first filled by the resize in Init.
    /// </summary>
    private Vector2 lastScrollHorizontalBorder = Vector2.zero;
    private Vector2 lastScrollVerticalBorder = Vector2.zero;

    protected Camera MainCamera => mainCamera;
    private float downmostCameraY = 0;
    /// <summary>
    /// Camera position in map units while content.anchoredPosition is zero; OnScrollValueChanged
    /// adds the content offset divided by Zoom to it.
    /// </summary>
    private Vector2 cameraStartPosition;

    public event Action<Vector2> Tapped = v => { };
    
    /// <summary>
    /// Set in OnPointerDown when vertical scroll speed is low and cleared by OnDrag, so only a
    /// press without dragging raises Tapped.
    /// </summary>
    bool willFireTappedOnPointerUp;
    protected override void Awake()
    {
        base.Awake();

        gameObject.AddComponent<InverseScrollRectWatchDog>();
    }

    protected virtual float GetZoom()
    {
        return MapController.Instance.ScaleFactor;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Paired with RemoveAllListeners in OnDisable, so repeated enable cycles keep a single
        // subscription.
        onValueChanged.AddListener(OnScrollValueChanged);
    }

    protected override void OnDisable()
    {
        Stop();
        onValueChanged.RemoveAllListeners();
        base.OnDisable();
    }

    protected override void Start()
    {
        base.Start();
    }

    public virtual void Init()
    {
        if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
        {
            throw new InvalidOperationException("ScrollMap: config not loaded");
        }
        
        gameObject.SetActive(true);

        var horizontalMapBorders = TilesStorage.Instance.GetMapHorizontalBorders();
        var verticalMapBorders = TilesStorage.Instance.GetMapVerticalBorders();

        IncreaseScrollZone(horizontalMapBorders, verticalMapBorders, false);

        var mapCenter = GetMapCenter(horizontalMapBorders, verticalMapBorders);
        cameraStartPosition = mapCenter;
        elasticClampedZoneSize = Vector2.one * PreferredElasticZoneSize * Zoom;

        // Needs cameraStartPosition set just above, because the mission offset is measured from
        // it.
        ReplaceCameraToLastPlayedMission();
    }

    public void ReqireScrollZoneUpdate()
    {
        var horizontalMapBorders = TilesStorage.Instance.GetMapHorizontalBorders();
        var verticalMapBorders = TilesStorage.Instance.GetMapVerticalBorders();
        
        IncreaseScrollZone(horizontalMapBorders, verticalMapBorders, true);
    }

    private void IncreaseScrollZone(Vector2 horizontalMapBorders, Vector2 verticalMapBorders, bool savePosition)
    {
        var mapSize = GetMapSize(horizontalMapBorders, verticalMapBorders);

        // Example: horizontal borders (0,100) at Zoom 2 on a 1080-pixel-wide screen give 200 + 160
        // + 540 = 900; Screen.width / 2 is integer division.
        var newSize = new Vector2(mapSize.x + 160 + Screen.width / 2, mapSize.y + 80 + Screen.height / 2);

        var delta = (newSize - content.sizeDelta) / 2;
        content.sizeDelta = newSize;

        if (savePosition)
        {
            var horizotalSign = GetResizeDirection(lastScrollHorizontalBorder, horizontalMapBorders);
            var verticalSign = GetResizeDirection(lastScrollVerticalBorder, verticalMapBorders);

            var dx = horizotalSign * delta.x;
            var dy = verticalSign * delta.y;

            content.anchoredPosition += new Vector2(dx, dy);
            // The base moves the opposite way in map units, so base + anchoredPosition / Zoom, and
            // with it the camera, stays where it was.
            cameraStartPosition -= new Vector2(dx, dy) / Zoom;
        }

        lastScrollHorizontalBorder = horizontalMapBorders;
        lastScrollVerticalBorder = verticalMapBorders;
    }

    /// <summary>
    /// Returns 1 when only the lower border decreased, -1 when only the upper border increased, and
    /// 0 otherwise, including no change or both borders moving; e.g. (0,100) to (-20,100) gives 1.
    /// </summary>
    private int GetResizeDirection(Vector2 previous, Vector2 current)
    {
        if (previous.x > current.x && previous.y == current.y)
        {
            return 1;
        }

        if (previous.x == current.x && previous.y < current.y)
        {
            return -1;
        }

        return 0;
    }

    private Vector2 GetMapSize(Vector2 horizontalMapBorders, Vector2 verticalMapBorders)
    {
        var tileSize = new Vector2(horizontalMapBorders.y - horizontalMapBorders.x, verticalMapBorders.y - verticalMapBorders.x);
        return tileSize * Zoom;
    }
    
    private Vector2 GetMapCenter(Vector2 horizontalMapBorders, Vector2 verticalMapBorders)
    {
        return new Vector2((horizontalMapBorders.y + horizontalMapBorders.x) / 2, (verticalMapBorders.y + verticalMapBorders.x) / 2);
    }
    
    private void ReplaceCameraToLastPlayedMission()
    {
        int mission = MissionsStorage.Instance.LastPlayedMissionId;
        var cell = TilesStorage.Instance.CellCollection.GetCellByMission(mission);
        var tile = cell == null ? TilesStorage.Instance.CellCollection.StartingTile : cell.Coord;
        var tilePosition = TileUtils.Map2RealCoords(tile);

        // The 40 subtracted in y puts the camera 40 units above the tile: with anchoredPosition =
        // -vector * Zoom, base + anchoredPosition / Zoom equals tile.x, tile.y + 40 before
        // snapping.
        var vector = cameraStartPosition - tilePosition;
        vector.y -= 40;

        content.anchoredPosition = Vector2.zero;
        content.anchoredPosition -= vector * Zoom;

        // Called directly so the camera jumps to the new position at once.
        OnScrollValueChanged(normalizedPosition);
    }

    public void Stop()
    {
        StopMovement();
    }

    protected virtual void OnScrollValueChanged(Vector2 normalizedPosition)
    {
        // Snaps to steps of 1/8 unit and adds 1/16 to reach the middle of a step; e.g. 1.3 * 8 =
        // 10.4 rounds to 10, giving 1.25 + 0.0625 = 1.3125.
        var realMapPosition = content.anchoredPosition / Zoom;
        var tileSize = 8;
        var offset = 1f / (2 * tileSize);
        
        realMapPosition.x = Mathf.Round(realMapPosition.x * tileSize) / tileSize + offset;
        realMapPosition.y = Mathf.Round(realMapPosition.y * tileSize) / tileSize + offset;

        mainCamera.transform.localPosition = new Vector3(cameraStartPosition.x + realMapPosition.x,
                                                         cameraStartPosition.y + realMapPosition.y,
                                                         mainCamera.transform.localPosition.z);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press while content still moves vertically at 150 * Zoom or faster does not arm a tap.
        if (Math.Abs(velocity.y) < 150*Zoom)
        {
            willFireTappedOnPointerUp = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (willFireTappedOnPointerUp)
        {
            Tapped(eventData.position);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        willFireTappedOnPointerUp = false;
        base.OnDrag(eventData);
    }
}

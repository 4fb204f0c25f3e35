using UnityEngine;

// Scrolls the battle camera along the road with the finger; the view stops at the ends of the level,
// which it may pass by half of its elastic zone.
public class ScrollBattle : MonoBehaviour
{
    private const float LevelLeftX = -382f;
    private const float LevelRightX = 384f;

    [SerializeField] private float elasticZoneSize = 40f;

    private Camera battleCamera;
    private bool scrollEnabled;
    private bool dragging;
    private Vector3 lastPointerPosition;

    public bool IsBlocked { get; set; }

    public float HalfElasticZoneSize
    {
        get { return elasticZoneSize / 2f; }
    }

    // The view shows the level at the battle's pixel zoom, from its left end (the bus), its top at the top of the background.
    public void Init(bool scrollEnabled, BackgroundManager backgroundManager, Camera battleCamera)
    {
        this.scrollEnabled = scrollEnabled;
        this.battleCamera = battleCamera;

        battleCamera.orthographicSize = Screen.height / (2f * ScreenUtils.GetZoomForBattleCamera());
        float halfWidth = battleCamera.orthographicSize * battleCamera.aspect;
        float y = backgroundManager.MaxHeight - battleCamera.orthographicSize;
        battleCamera.transform.position = new Vector3(LevelLeftX + halfWidth, y, battleCamera.transform.position.z);
    }

    private void Update()
    {
        if (!scrollEnabled || IsBlocked || battleCamera == null)
        {
            dragging = false;
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            dragging = true;
            lastPointerPosition = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            dragging = false;
        }

        if (!dragging)
        {
            return;
        }

        Vector3 pointerPosition = Input.mousePosition;
        float deltaX = battleCamera.ScreenToWorldPoint(lastPointerPosition).x - battleCamera.ScreenToWorldPoint(pointerPosition).x;
        lastPointerPosition = pointerPosition;

        float halfWidth = battleCamera.orthographicSize * battleCamera.aspect;
        Vector3 position = battleCamera.transform.position;
        position.x = Mathf.Clamp(position.x + deltaX, LevelLeftX + halfWidth - HalfElasticZoneSize, LevelRightX - halfWidth + HalfElasticZoneSize);
        battleCamera.transform.position = position;
    }
}

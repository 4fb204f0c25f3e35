/*
 * Base for objects placed on map tiles. Init parents the object and positions it from map
 * coordinates. The object stays hidden until the cell color reaches PreGreen, and Tap replays a
 * small hop.
 */
using DG.Tweening;
using UnityEngine;

public class SpecialMapObject : MonoBehaviour
{
    [SerializeField] 
    private SpriteRenderer border;
    
    [SerializeField] 
    private SpriteRenderer additLabel;
    
    private Vector2 mapPosition;
    private Sequence tileTappedAnim;

    protected Vector2 MapPosition
    {
        get { return mapPosition; }
    }

    protected SpriteRenderer Border
    {
        get { return border; }
    }

    protected SpriteRenderer AdditLabel
    {
        get { return additLabel; }
    }

    public void Init(Vector2 mapPosition, Transform parent, Cell.Color cellColor)
    {
        this.mapPosition = mapPosition;
        
        transform.SetParent(parent,false);
        var position = TileUtils.Map2RealCoords(mapPosition);
        transform.localPosition = new Vector3(position.x, position.y, -5f);
        
         UpdateByColor(cellColor);
    }

    public void Tap()
    {
        if (tileTappedAnim != null)
            tileTappedAnim.Restart();
    }
    
    protected virtual void Start()
    {
        // The sequence is built paused and not auto-killed so Tap can restart it repeatedly. A tap
        // before Start does nothing.
        tileTappedAnim = DOTween.Sequence()
            .Pause()
            .SetAutoKill(false);
        // Two yoyo loops lift the object 26 units over 0.1 s and bring it back.
        tileTappedAnim.Append(transform.DOLocalMoveY(transform.localPosition.y + 26, 0.1f)
            .SetLoops(2, LoopType.Yoyo));
    }

    protected virtual void OnDestroy()
    {
        if (tileTappedAnim != null)
            tileTappedAnim.Kill();
    }

    public virtual void UpdateByColor(Cell.Color cellColor)
    {
        // This relies on enum order: colors at or after PreGreen show the object.
        gameObject.SetActive(cellColor >= Cell.Color.PreGreen);
    }
}

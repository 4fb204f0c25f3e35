/*
 * Plays a grenade animation, then spawns the grenader explosion and blast sound at a point offset
 * by MoveDirX, and destroys itself. SetupAsPreview instead turns the object into a static
 * red-cross marker at that same point.
 */
using System.Collections;
using UnityEngine;

public class GrenadeBehaviour : BaseBattleFx
{
    public float MoveDirX { get; set; }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Animate());
    }

    public void SetupAsPreview()
    {
        Sprite.sprite = null;
        SpriteRenderer spriteRenderer = Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab, Sprite.transform.parent, worldPositionStays: false);
        spriteRenderer.transform.localScale = new Vector3(2f, 2f, 1f);
        transform.localPosition += GetExplosionOffset();
        // Destroying this component stops Animate, so the preview never explodes or destroys its
        // object.
        Destroy(this);
    }

    /// <summary>
    /// Example: MoveDirX 1 puts the blast 148 units right and 85 units back in z; -1 mirrors it to
    /// the left.
    /// </summary>
    private Vector3 GetExplosionOffset() => new Vector3(MoveDirX * 148f, 0f, -85f);

    private IEnumerator Animate()
    {
        while (!IsClipEnded())
        {
            yield return WaitFor.FixedUpdate;
        }

        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.GrenaderGrenadeExplosion, transform.position + GetExplosionOffset());
        SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate (SoundsBattle m)
        {
            m.PlayGrenadeBlast();
        });

        Destroy(gameObject);
    }
}

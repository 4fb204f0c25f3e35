/*
 * The cooldown is shared by every balloon through a static time that each one's Awake stamps and
 * CanSpawnBalloon compares against; Start plays the scale sequence that ends by destroying the
 * object.
 */
using DG.Tweening;
using UnityEngine;

// A speech balloon over a unit: pops up with its text, stays a moment and goes; balloons keep a cooldown between them.
public class FxBalloon : MonoBehaviour
{
    private const float Cooldown = 4f;
    private const float AppearTime = 0.2f;
    private const float ShowTime = 2.5f;
    private const float HideTime = 0.2f;

    /// <summary>
    /// Starting at -Cooldown lets the first check pass at once: at time 0, 0 - (-4) = 4 meets the
    /// cooldown.
    /// </summary>
    private static float lastSpawnTime = -Cooldown;

    [SerializeField]
    private TextV2 text;

    private Sequence sequence;

    public float BalloonFullLifeTimeSec
    {
        // 0.2 + 2.5 + 0.2 = 2.9 s.
        get { return AppearTime + ShowTime + HideTime; }
    }

    public string Text
    {
        get { return text.text; }
        set { text.text = value; }
    }

    public static bool CanSpawnBalloon(bool ignoreCooldown)
    {
        return ignoreCooldown || Time.time - lastSpawnTime >= Cooldown;
    }

    private void Awake()
    {
        lastSpawnTime = Time.time;
    }

    private void Start()
    {
        transform.localScale = Vector3.zero;
        sequence = DOTween.Sequence()
            .Append(transform.DOScale(1f, AppearTime))
            .AppendInterval(ShowTime)
            .Append(transform.DOScale(0f, HideTime))
            .OnComplete(() => Destroy(gameObject));
    }

    private void OnDestroy()
    {
        // Kills the sequence if the balloon is destroyed before it completes.
        TweenUtils.KillAndNull(ref sequence);
    }
}

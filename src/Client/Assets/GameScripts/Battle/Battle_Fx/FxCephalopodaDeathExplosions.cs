/*
 * Plays a boss-death explosion sequence: each pass plays the base explosion sound and then spawns
 * four explosion prefabs as children, 0.4s apart. The passes run one after another. positionIndex
 * is shared across all passes and is never reset, so each pass takes the next four of the eight
 * local positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxCephalopodaDeathExplosions : MonoBehaviour
{
    [SerializeField]
    private FxExplosion explosionProt;
    [SerializeField]
    private AudioSource audioSource;

    private int positionIndex;
    /// <summary>
    /// Two groups of four local offsets, so one pass consumes the first four and a second pass
    /// consumes the last four.
    /// </summary>
    private List<Vector3> positions = new List<Vector3>
    {
        new Vector3(85f, 100f),
        new Vector3(95f, 75f),
        new Vector3(15f, 110f),
        new Vector3(15f, 20f),

        new Vector3(65f, 130f),
        new Vector3(60f, 45f),
        new Vector3(15f, 85f),
        new Vector3(10f, 55f)
    };

    public void PlayExplosions(int count)
    {
        StartCoroutine(DeathExplosions(count));
    }

    private IEnumerator DeathExplosions(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Yielding the nested routine makes each pass finish its four spawns (about 1.6s)
            // before the next pass starts.
            yield return DeathExplosionsOnce();
        }
    }

    private IEnumerator DeathExplosionsOnce()
    {
        SoundManager.Instance.TryPlayOn((SoundsBattle s)=>s.PlayBaseExplosion(audioSource));
        yield return StartCoroutine(PlayExplosionAnimations());
    }

    private IEnumerator PlayExplosionAnimations()
    {
        for (int i = 0; i < 4; i++)
        {
            FxExplosion explosion = Instantiate(explosionProt);
            explosion.transform.SetParent(transform);
            explosion.transform.localPosition = positions[positionIndex++];
            yield return new WaitForSeconds(0.4f);
        }
    }
}

/*
 * Adds a DOTween helper that animates an AudioSource's volume through getter and setter closures.
 */
using DG.Tweening;
using UnityEngine;

namespace Sound
{
    public static class AudioSourceExtensions
    {
        // Tweens the source's volume.
        public static Tween DOVolume(this AudioSource source, float endValue, float duration)
        {
            return DOTween.To(() => source.volume, v => source.volume = v, endValue, duration);
        }
    }
}

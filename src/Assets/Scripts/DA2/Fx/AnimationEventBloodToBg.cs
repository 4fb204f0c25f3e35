/*
 * Resets local position on enable; BloodToBg pushes the object onto StackedEffects, then sets its
 * local scale to its earlier world scale.
 */
using UnityEngine;

namespace DA2.Fx {
    public class AnimationEventBloodToBg : MonoBehaviour {
        private void OnEnable() {
            transform.localPosition = Vector3.zero;
        }

        // Called by animation event
        public void BloodToBg() {
            var scale = transform.lossyScale;
	        GameController.Instance.StackedEffects.Push(gameObject);
            transform.localScale = scale;
        }
    }
}

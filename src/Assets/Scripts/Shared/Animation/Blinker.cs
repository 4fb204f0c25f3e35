/*
 * Flashes a UI Image by giving it a per-instance material from a lerp-color shader. It tweens the
 * material's _LerpColor from opaque white to transparent white over a third of a second, then
 * removes the material from the Image. While a tween is held, Blink restarts it instead of
 * building a new one. The material is destroyed with the component.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class Blinker : MonoBehaviour
{
   private int idLerpColor;
   private Material materialBlink;
   private Tweener tweener;
   private Image image;


   private void Awake()
   {
      idLerpColor = Shader.PropertyToID("_LerpColor");
      // One material per Blinker, so setting its color affects no other Image.
      materialBlink = new Material(Shaders.Instance.UIShaderLerpColor);
   }

   private void OnDestroy()
   {
      Destroy(materialBlink);
   }


   #region Public

   private Image GetImage()
   {
      return image ?? (image = GetComponent<Image>());
   }

   public void Blink()
   {
      if (tweener != null)
      {
         tweener.Restart();
      }
      else
      {
         GetImage()
            .material = materialBlink;

         materialBlink.SetColor(idLerpColor, Color.white);

         // The getter always returns white, so every run starts fully opaque whatever color was
         // last set.
         tweener = DOTween
            .To(
               () => Color.white,
               c => { materialBlink.SetColor(idLerpColor, c); },
               new Color32(255, 255, 255, 0),
               1f / 3f)
            .OnComplete(() => { image.material = null; })
            .OnKill(() => tweener = null);
      }
   }



   #endregion
}

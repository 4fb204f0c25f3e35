/*
 * Cycles a twinkle light's hue. Awake picks a random start from four hue offsets, and while the
 * object is enabled a coroutine tweens the shader's HueDegrees to a different offset over half a
 * second, every half second. OnDisable stops the coroutine, so re-enabling starts one fresh loop.
 */
using DG.Tweening;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeeklyEventMenuLight : MonoBehaviour
{
    [SerializeField] private HueShader twinkle;

    private int[] colors = { -120, 0, 25, 120 };
    private int currentColor;

    private IEnumerator coMain;

    private void Awake()
    {
        currentColor = colors[Random.Range(0, 4)];
        twinkle.HueDegrees = currentColor;
    }

    private void OnEnable()
    {
        coMain = CoChangeLightColor();
        StartCoroutine(coMain);
    }

    private void OnDisable()
    {
        if (coMain != null)
        {
            StopCoroutine(coMain);
            coMain = null;
        }
    }

    private IEnumerator CoChangeLightColor()
    {
        while (this != null)
        {
            yield return new WaitForSeconds(0.5f);

            List<int> newColors = new List<int>();
            foreach (var color in colors)
            {
                if (color != currentColor)
                {
                    newColors.Add(color);
                }
            }

            // currentColor always comes from colors, so leaving it out leaves exactly three
            // choices, and Random.Range(0, 3) picks index 0 to 2.
            currentColor = newColors.ElementAt(Random.Range(0, 3));
            ChangeLightColor(currentColor, 0.5f);
        }
    }

    private void ChangeLightColor(float value, float duration)
    {
        DOTween.To(
            () => { return twinkle.HueDegrees; },
            x => { twinkle.HueDegrees = x; },
            value, duration);
    }
}

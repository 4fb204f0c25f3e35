/*
 * Button i and count label i stand for the buff type whose enum value is i, so both lists must
 * follow the enum's order. Counts refresh on enable and on each BuffStorageChanged while the panel
 * is enabled. A click is forwarded only for a buff the player holds.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The buff buttons of the battle HUD, one for each battle buff, with the number the player has.
public class BuffPanel_v2 : MonoBehaviour
{
    [SerializeField] private List<Button> buffButtons = new List<Button>();
    [SerializeField] private List<TextV2> buffCounts = new List<TextV2>();

    public event Action<BuffManager.Type> BuffButtonClicked = t => { };

    private void Awake()
    {
        for (int i = 0; i < buffButtons.Count; i++)
        {
            // Copied on each iteration so each listener keeps its own type instead of the loop's
            // last index.
            var type = (BuffManager.Type)i;
            buffButtons[i].onClick.AddListener(() => OnBuffButtonClicked(type));
        }
    }

    private void OnEnable()
    {
        BuffManager.Instance.BuffStorageChanged += UpdateCounts;
        UpdateCounts();
    }

    private void OnDisable()
    {
        BuffManager.Instance.BuffStorageChanged -= UpdateCounts;
    }

    public void AnimateClickedBuff(BuffManager.Type buffType)
    {
        Transform buttonTransform = buffButtons[(int)buffType].transform;
        DOTween.Sequence()
            .Append(buttonTransform.DOScale(1.2f, 0.15f))
            .Append(buttonTransform.DOScale(1f, 0.15f));
    }

    private void OnBuffButtonClicked(BuffManager.Type buffType)
    {
        if (BuffManager.Instance.GetBuffCount(buffType) > 0)
        {
            BuffButtonClicked(buffType);
        }
    }

    private void UpdateCounts()
    {
        // Stops at the shorter list, so a button without a label is neither updated nor disabled
        // here.
        for (int i = 0; i < buffButtons.Count && i < buffCounts.Count; i++)
        {
            int count = BuffManager.Instance.GetBuffCount((BuffManager.Type)i);
            buffCounts[i].text = count.ToString();
            buffButtons[i].interactable = count > 0;
        }
    }
}

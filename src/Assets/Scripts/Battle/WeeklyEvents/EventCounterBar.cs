/*
 * Shows an event counter as text next to an icon chosen by name. After Init, each ValueChanged
 * from the counter rewrites the text, so the text keeps its old value until the first change
 * arrives.
 */
using PRILEVIO.WeeklyEvent.Battle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class EventCounterBar : MonoBehaviour
    {
        [SerializeField]
        TextV2 counterText;
        [SerializeField]
        Image icon;
        [SerializeField]
        SpriteHolder icons;

        public void Init(IEventCounter counter, string iconName)
        {
            icon.sprite = icons.GetSprite(iconName);
            counter.ValueChanged += OnCounterIncremented;
        }

        void OnCounterIncremented(int value)
        {
            counterText.text = value.ToString();
        }
    }

}

/*
 * Counts claimed Xmas boxes, one point per BoxClaimed from the drop controller. It reports each
 * new count through ValueChanged, which needs a subscriber by the first claim.
 */
using System;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class XmasScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        public int Value
        {
            get { return currentScore; }
        }

        int currentScore;

        public XmasScoreController(XmasBoxesDropController xmasBoxesDropController)
        {
            xmasBoxesDropController.BoxClaimed += OnXmasBoxClaimed;
        }

        void OnXmasBoxClaimed()
        {
            ValueChanged(++currentScore);
        }
    }
}

/*
 * Read-only integer value with a ValueChanged event that carries an int.
 */
using System;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public interface IEventCounter
    {
        event Action<int> ValueChanged;

        int Value { get; }
    }
}

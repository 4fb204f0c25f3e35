/*
 * Detects a loop that never ends within one game tick. Call CheckTimelessWhile once per iteration;
 * it throws once a single Game.Ticks value has seen more than MaxIterations calls.
 */
using System;

// Проверка на зацикливание
public class TimelessWhileChecker
{
    private const int MaxIterations = 1000000;
    
    private int lastTick;
    private int iterationsInTick;

    public void CheckTimelessWhile(Func<string> getLogData)
    {
        if (lastTick != Game.Ticks)
        {
            lastTick = Game.Ticks;
            iterationsInTick = 0;
        }
        else
        {
            // The first call in a tick only resets the count, so the exception comes on the
            // 1,000,002nd call. getLogData runs only at that point.
            iterationsInTick++;
            if (iterationsInTick > MaxIterations)
            {
                throw new Exception($"{nameof(TimelessWhileChecker)}. Detected max iterations: {getLogData.Invoke()}");
            }
        }
    }
}

/*
 * Pairs an integer state with a factory that creates that state's coroutine.
 */
using System;
using System.Collections;

public class StateDefinition
{
    public StateDefinition(int state, Func<IEnumerator> coroutine)
    {
        State = state;
        Coroutine = coroutine;
    }

    public int State { get; set; }
    public Func<IEnumerator> Coroutine { get; set; }
}

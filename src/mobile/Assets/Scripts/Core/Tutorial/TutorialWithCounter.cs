/*
 * A progress counter for one tutorial. It passes when Current reaches Target and raises
 * TutorialPassed once, on that transition.
 */
using System;

public class TutorialWithCounter
{
    public event System.Action<string> TutorialPassed = (a) => { };

    public TutorialWithCounter(string key, int target)
    {
        Name = key;
        Target = target;
        Current = 0;
    }

    public string Name { get; private set; }
    public int Target { get; private set; }
    public int Current { get; private set; }

    public bool Passed
    {
        get { return Current == Target; }
    }

    public void LoadTutorialValueOnSaveLoaded(int loadedValue)
    {
        // Loaded values are stored as given, without clamping or raising the event.
        this.Current = loadedValue;
    }

    public virtual void UpdateProgress(int delta)
    {
        var oldPassed = Passed;
        int newCur = Current + delta;
        // Overshoot is clamped; for example, target 3, current 2 and delta 5 gives 3 and fires the
        // event.
        if (newCur > Target)
            newCur = Target;
        Current = newCur;
        var newPassed = Passed;
        if (!oldPassed && newPassed)
        {
            TutorialPassed(Name);
        }
    }
}

/*
 * An elite-unit tutorial step that only supplies its name to UnscriptedStep.
 */
using UnityEngine;

public class TutorialEliteUnit : UnscriptedStep
{
    public override string TutorialName
    {
        get { return "TutorialEliteUnit"; }
    }
}

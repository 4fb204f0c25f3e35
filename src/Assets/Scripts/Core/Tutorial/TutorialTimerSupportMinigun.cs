/*
 * A minigun tutorial step that only supplies its name to UnscriptedStep.
 */
using UnityEngine;

public class TutorialMinigun : UnscriptedStep
{
    public override string TutorialName
    {
        get { return "TutorialMinigun"; }
    }
}

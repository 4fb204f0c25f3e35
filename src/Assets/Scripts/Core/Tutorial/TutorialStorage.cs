/*
 * Keeps track of which tutorials the player has passed and saves them through the server saver.
 * Plain tutorials are stored as a list of names. Three counter tutorials track progress toward a
 * target and report passing through their own event, which is forwarded as TutorialPassed.
 * CleanupBeforeOnLoad must run before OnLoad and before any lookup, because it creates the
 * counters that OnLoad fills by position and that every query searches first.
 */
using SaveGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialStorage : ISaveable
{
    public const string TutorialBuyUnit = "tutorialBuyUnit";
    public const string TutorialUnitsUpgrade = "tutorialUnitsUpgrade";
    public const string TutorialBuffCook = "tutorialBuffCook";
    public const string TutorialStaminaTile = "tutorialStaminaTile";
    public const string TutorialStartMissionKey = "tutorialStartMissin";
    public const string TutorialKTPlay = "tutorialKTPlay";
    public const string TutorialBarrel = "TutorialBarrel";
    public const string TutorialChangeUnitStats = "tutorialChangeUnitStats";

    private static TutorialStorage instance = new TutorialStorage();
    
    private List<string> passedTutorials;
    private TutorialWithCounter[] counterTutorials;


    /// <summary>
    /// The event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event System.Action<string> TutorialPassed = (a) => { };

    private TutorialStorage()
    {

    }

    public static TutorialStorage Instance
    {
        get { return instance; }
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Names are stored comma-joined, so a name containing a comma would load back as two
        // names.
        saverServer.SaveItem("TutorialStorage.passedTutorials", string.Join(",", passedTutorials.ToArray()));

        // Only each counter's Current is written, in array order; OnLoad matches the values back
        // by index.
        saverServer.SaveItem("TutorialStorage.counterTutorials", string.Join(",",
            counterTutorials.Select(t => t.Current.ToString()).ToArray()));
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        // The array order here is the save order: reordering it would give loaded values to the
        // wrong tutorials.
        counterTutorials = new TutorialWithCounter[3];
        counterTutorials[0] = new TutorialWithCounter(TutorialStaminaTile, 3);
        counterTutorials[1] = new TutorialStartMission();
        counterTutorials[2] = new TutorialWithCounter(TutorialKTPlay, 1);

        for (int i = 0; i < counterTutorials.Length; i++)
            counterTutorials[i].TutorialPassed += OnCounterTutorialPassed;
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        string passedConcat = loaderServer.LoadItem("TutorialStorage.passedTutorials", String.Empty);
        // An empty or missing save gives an empty list, because empty entries are dropped.
        passedTutorials = passedConcat.Split(new[] { ',' },System.StringSplitOptions.RemoveEmptyEntries).ToList();

        string[] counters = loaderServer.LoadItem("TutorialStorage.counterTutorials", String.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < counters.Length; i++)
        {
            int value = 0;
            try
            {
                // An unparsable value is logged and loaded as 0; values beyond the three counters
                // are logged and ignored.
                value = Convert.ToInt32(counters[i]);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Cant parse tutorial value: " + e.Message);
            }

            if (counterTutorials.Length > i)
            {
                counterTutorials[i].LoadTutorialValueOnSaveLoaded(value);
            }
            else
            {
                Debug.LogWarning("Found value for tutorial, but tutorial not found, index: " + i);
            }
        }
    }

    private void OnCounterTutorialPassed(string name)
    {
        TutorialPassed(name);
    }

    public TutorialWithCounter GetTutorialWithCounter(string name)
    {
        for (int i = 0; i < counterTutorials.Length; i++)
        {
            if (counterTutorials[i].Name.Equals(name))
                return counterTutorials[i];
        }
        return null;
    }

    public bool IsTutorialPassed(string name)
    {
        TutorialWithCounter t = GetTutorialWithCounter(name);
        // Counter tutorials are judged by their own count; plain names are compared ordinally
        // against the list.
        if (t != null)
            return t.Passed;
        else
        {
            if (passedTutorials.Contains(name, StringComparer.Ordinal))
                return true;
        }
        return false;
    }

    public void UpdateTutorial(string name, int param = 0)
    {
        TutorialWithCounter t = GetTutorialWithCounter(name);
        if (t != null)
        {
            // For counters, param is the delta, or the mission number for TutorialStartMission.
            // For plain names it is ignored and the name is added once.
            t.UpdateProgress(param);
        }
        else
        {
            if (IsTutorialPassed(name) == false)
            {
                passedTutorials.Add(name);
                TutorialPassed(name);
            }
        }
    }

    public void PassAll()
    {
        ForcePassTutorial(TutorialBuyUnit);
        ForcePassTutorial(TutorialUnitsUpgrade);
        ForcePassTutorial(TutorialBuffCook);
        ForcePassTutorial(TutorialStaminaTile);
        ForcePassTutorial(TutorialStartMissionKey);
        ForcePassTutorial(TutorialKTPlay);
        ForcePassTutorial(TutorialStorage.TutorialBarrel);
        // These strings match the TutorialName values of the battle steps; for example,
        // TutorialStep1 is the first hire step.
        ForcePassTutorial("TutorialStep1");
        ForcePassTutorial("TutorialMedkit");
        ForcePassTutorial("TutorialMorale");
        ForcePassTutorial("TutorialNoise");
        ForcePassTutorial("TutorialEliteUnit");
        ForcePassTutorial("TutorialFinalBar");
        ForcePassTutorial("TutorialMinigun");
        ForcePassTutorial(TutorialChangeUnitStats);

        Shop.Instance.CompleteTutorial();
        SetManager.Instance.MarkSetAsShowed(2);
    }

    private void ForcePassTutorial(string name)
    {
        if (IsTutorialPassed(name))
            return;

        TutorialWithCounter t = GetTutorialWithCounter(name);
        if (t != null)
        {
            // Every mission is fed in order because this counter only advances on the mission it
            // is waiting for.
            if (t is TutorialStartMission)
            {
                foreach (var item in TutorialStartMission.Missions)
                {
                    t.UpdateProgress(item);
                }
            }
            else
            {
                // Adds exactly the remaining distance; for example, target 3 and current 1 gives a
                // delta of 2.
                t.UpdateProgress(t.Target - t.Current);
            }
            return;
        }

        passedTutorials.Add(name);
        TutorialPassed(name);
    }
}

/*
 * Slides a PvP start screen's level, car and team panels from off-screen to the centre and fills
 * the team row with unit icons. Init must run before ShowSide, because it sets the start X and
 * builds the paused, reusable tween that ShowSide resets and replays.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StartPvPSide : MonoBehaviour {

    [SerializeField]
    private RectTransform level, car, team;
    [SerializeField]
    private List<Image> teamPresets; 
    [SerializeField]
    private List<Sprite> unitSprites;

    private Sequence showSideSequence;
    private float defaultPosition;
    
    public void Init(bool leftSide)
    {
        RectTransform rect = (RectTransform) MapController.Instance.CanvasHUD.transform;
        // Half the HUD width, so a 1920-wide canvas gives a start X of -960 or 960.
        float width = rect.sizeDelta.x/2;
        defaultPosition = leftSide ? -width : width;
        showSideSequence = DOTween.Sequence();
        // Kept alive and paused so that ShowSide can restart it any number of times.
        showSideSequence.SetAutoKill(false);
        showSideSequence.Pause();

        level.localPosition = new Vector3(defaultPosition, 0, 0);
        car.localPosition = new Vector3(defaultPosition, 0, 0);
        team.localPosition = new Vector3(defaultPosition, 0, 0);

        // All three panels start together but land at 0.25, 0.3 and 0.35 seconds.
        showSideSequence.Insert(0f, level.transform.DOLocalMoveX(0, 0.25f));
        showSideSequence.Insert(0f, car.transform.DOLocalMoveX(0, 0.3f));
        showSideSequence.Insert(0f, team.transform.DOLocalMoveX(0, 0.35f));
    }

    public void InitTeam(IEnumerable<CreatureTemplate.CreatureType> presets)
    {
        foreach (Image unitPreset in teamPresets)
        {
            unitPreset.gameObject.SetActive(false);
        }

        int counter = 0;
        foreach (CreatureTemplate.CreatureType unit in presets)
        {
            // Uses the first sprite whose name starts with the type name. More types than slots,
            // or no matching sprite, throws.
            teamPresets[counter].sprite = unitSprites.First(sp => sp.name.StartsWith(unit.ToString()));
            teamPresets[counter].gameObject.SetActive(true);
            counter++;
        }
    }

    public void InitTeam()
    {
        foreach (Image unitPreset in teamPresets)
        {
            unitPreset.gameObject.SetActive(false);
            unitPreset.sprite = unitSprites[Random.Range(0, unitSprites.Count)];
        }

        int presetCounter = 0;
        // Integer Random.Range excludes the upper bound, so this picks 5 to 8 units, capped at the
        // slot count.
        int numberUnits = Mathf.Min(Random.Range(5, 9), teamPresets.Count);
        while (presetCounter < numberUnits)
        {
            var unitPreset = teamPresets[Random.Range(0, teamPresets.Count)];
            // Active slots are skipped and drawn again, so the loop ends once numberUnits distinct
            // slots are shown.
            if (unitPreset.gameObject.activeSelf)
                continue;
            unitPreset.gameObject.SetActive(true);
            presetCounter++;;
        }
    }

    public void ShowSide()
    {
        level.localPosition = new Vector3(defaultPosition, 0, 0);
        car.localPosition = new Vector3(defaultPosition, 0, 0);
        team.localPosition = new Vector3(defaultPosition, 0, 0);

        showSideSequence.Restart();
    }

    private void OnDestroy()
    {
        showSideSequence.Kill();
    }

}

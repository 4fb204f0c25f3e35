/*
 * Sets up a mission tile on the map: its tint, its star display, an icon for unplayed missions and
 * a tutorial balloon. InitMission places the tile through the base Init, then reads the mission
 * and its saved stars from MissionsStorage to pick the color and the icon. The tutorial balloon is
 * checked again on every color update. AnimateStars plays a short bounce of the stars as a
 * coroutine.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MissionPrefab : SpecialMapObject
{
    /// <summary>
    /// The reddish tint marks missions with no stars yet, and the faint yellow marks missions that
    /// already have stars.
    /// </summary>
    private static readonly Color ColorMissionNew = new Color32(209, 51, 4, 153);
    private static readonly Color ColorMissionPassed = new Color32(255, 255, 0, 51);
    
    [SerializeField] 
    private EmptyStar stars;

    [SerializeField] 
    private SpriteRenderer missionCell;

    [SerializeField] 
    private Canvas skull;

    [SerializeField] 
    private Image image;
    private MissionInfo missionInfo;
    
    private BalloonMessage tutorialBalloonMessage;

    public int MissionId { get; private set; }

    public void InitMission(Vector2 mapPosition, Transform parent, Cell.Color cellColor, int missionId)
    {
        // The base Init calls the overridden UpdateByColor, whose balloon check sees a null
        // missionInfo on first setup. The check at the end repeats it once the mission is known.
        Init(mapPosition, parent, cellColor);
        
        MissionId = missionId;
        missionInfo = MissionsStorage.Instance.GetMission(missionId);
        
        int allStars = MissionsStorage.Instance.GetMissionData(missionId, true).Stars;
        missionCell.color = allStars == 0 ? ColorMissionNew : ColorMissionPassed;
        
        bool isAdditional = missionInfo.IsAdditional;
        bool isBossMission = MissionsStorage.Instance.IsBossMission(missionInfo);
        
        stars.Init(allStars, isBossMission);
        skull.gameObject.SetActive(false);

        if (allStars == 0)
        {
            string imageName;
            
            // Icon priority: the boss skull comes first, then missions with UnlockStars above
            // zero, and otherwise the zombies icon.
            if (MissionsStorage.Instance.IsBossMission(missionInfo))
            {
                imageName = "skullMap";
            }
            else if(missionInfo.UnlockStars > 0)
            {
                imageName = "starsMap";
            }
            else
            {
                 imageName = "zombiesMap";
            }

            image.sprite = MapController.Instance.SpriteHolderMissionIcons
                .GetSprite(imageName);
            skull.gameObject.SetActive(true);

            if (isAdditional)
            {
                AdditLabel.gameObject.SetActive(true);
            }
        }
        
        CheckTutorialBalloon();
    }

    public void HideStars()
    {
        stars.gameObject.SetActive(false);
    }

    public IEnumerator AnimateStars()
    {
        stars.gameObject.SetActive(true);
        Vector3 startPos = stars.transform.localPosition;
        // The stars start at y 63, rise to 80 in 0.2 s, then settle at 72 over 0.3 s.
        startPos.y = 63;
        stars.transform.localPosition = startPos;

        Sequence seq = DOTween.Sequence()
            .Append(stars.transform.DOLocalMoveY(80, 0.2f).SetEase(Ease.OutQuad))
            .Append(stars.transform.DOLocalMoveY(72, 0.3f).SetEase(Ease.InOutQuad));

        yield return seq.WaitForCompletion();
    }

    #region TutorialBalloon
    private BalloonMessage TutorialBalloonSpawner()
    {
        string text = LocalizationManager.Instance.Get("gui.map.tile.mission.tutorial");
        
        return MapController.Instance.BalloonMsgManager.SpawnBalloonAtMap(text,
            transform.position + new Vector3(0f, 75, -20), Corners.CornerType.Bottom);
    }
    
    private void CheckTutorialBalloon()
    {
        bool needShow = false;

        var tutStartMission = TutorialStorage.Instance.GetTutorialWithCounter("tutorialStartMissin") as TutorialStartMission;

        // The balloon is shown only for an active tile whose mission is the one the unpassed
        // start-mission tutorial is waiting for.
        if (tutStartMission != null 
            && missionInfo != null 
            && gameObject.activeSelf
            && !tutStartMission.Passed
            && tutStartMission.WaitingMission == missionInfo.Id)
        {
            needShow = true;
        }
        
        // The stored balloon is passed by ref, so the manager can set or clear it according to
        // needShow.
        MapController.Instance.BalloonMsgManager.CheckBalloon(needShow, ref tutorialBalloonMessage, TutorialBalloonSpawner);
    }                              
    #endregion
    
    public override void UpdateByColor(Cell.Color cellColor)
    {
        base.UpdateByColor(cellColor);
        
        CheckTutorialBalloon();
    }
}

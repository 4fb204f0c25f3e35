/*
 * Places a radio mission object at the configured x and z. In game it keeps cycling through the
 * radio replics as speech balloons. Both init paths share CommonInit. Only InitGame starts the
 * balloon coroutine, which runs until the component's coroutines stop.
 */
using System.Collections;
using UnityEngine;

public class MissionObjectRadio : MonoBehaviour, MissionObjectsManager.IMissionObject
{
    [SerializeField]
    private string originalName;

    [SerializeField]
    private Transform balloonHolder;

    public MissionInfo.MissionObject ConvertToInfo()
    {
        return new MissionInfo.MissionObject
        {
            Name = originalName,
            X = Mathf.RoundToInt(transform.position.x),
            Z = Mathf.RoundToInt(transform.position.z)
        };
    }

    public void InitEditor(MissionInfo.MissionObject configData)
    {
        CommonInit(configData);
    }

    public void InitGame(MissionInfo.MissionObject configData)
    {
        CommonInit(configData);
        StartCoroutine(SpawnBalloons());
    }

    private void CommonInit(MissionInfo.MissionObject configData)
    {
        originalName = configData.Name;
        transform.position = new Vector3(configData.X, 0, configData.Z);
    }

    /// <summary>
    /// Each cycle waits 10 seconds and then shows the radio replics in order. After each balloon it
    /// waits for that balloon's full lifetime plus 0.2 seconds. If a balloon cannot spawn, the rest
    /// of the cycle is skipped and a new cycle starts after another 10 seconds.
    /// </summary>
    IEnumerator SpawnBalloons()
    {
        while (true)
        {
            yield return new WaitForSeconds(10);
            // The replic count is read again on every pass. An empty list makes each cycle only
            // the 10-second wait.
            for (int i = 0; i < UnitReplics.Instance.Infos[UnitReplics.ReplicType.Radio].Count; i++)
            {
                var balloon = SpawnBalloon(i);
                if (balloon == null)
                {
                    break;
                }
                yield return new WaitForSeconds(balloon.BalloonFullLifeTimeSec + 0.2f);
            }
        }
    }

    /// <summary>
    /// Returns null when FxBalloon refuses a new balloon. The caller stops its cycle on null.
    /// </summary>
    public FxBalloon SpawnBalloon(int replicIndex)
    {
        if (!FxBalloon.CanSpawnBalloon(true))
        {
            return null;
        }
        var text = UnitReplics.Instance.GetReplic(UnitReplics.ReplicType.Radio, replicIndex);
        // The balloon is parented to balloonHolder without keeping its world position, so the
        // local position set next is relative to the holder.
        var balloon = Instantiate(GameController.Instance.BattleEffects.FxBalloon, balloonHolder, false);
        balloon.transform.localPosition = new Vector3(0f, 50, -0.01f);
        balloon.Text = text;
        return balloon;
    }
}

/*
 * Holds a status reply parsed from JSON: the player's index, a top place, and parallel nick and
 * medal arrays. FromJson is the only builder because the constructor is private. It applies only
 * the keys present and leaves zero or the constructor's empty arrays for the rest.
 */
using Newtonsoft.Json.Linq;

public class StatusData
{
    StatusData()
    {
        Nicks = new string[0];
        Medals = new int[0];
    }

    #region Serializable properties

    public int PlayerIndex { get; private set; }
    public int TopPlace { get; private set; }
    public string[] Nicks { get; private set; }
    public int[] Medals { get; private set; }

    #endregion    
    
    public static StatusData FromJson(JObject statusData)
    {
        JToken token;
        StatusData sd = new StatusData();
        if (statusData.TryGetValue("PlayerIndex", out token)) sd.PlayerIndex = token.ToObject<int>();
        if (statusData.TryGetValue("TopPlace", out token)) sd.TopPlace = token.ToObject<int>();
        if (statusData.TryGetValue("Nicks", out token)) sd.Nicks = token.ToObject<string[]>();
        if (statusData.TryGetValue("Medals", out token)) sd.Medals = token.ToObject<int[]>();
        return sd;
    }
}

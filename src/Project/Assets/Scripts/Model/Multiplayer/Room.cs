/*
 * Holds one multiplayer room snapshot parsed from JSON: a league, an end value, parallel arrays of
 * user ids, nicks and medals, and the current user's index and results. FromJson is the only way
 * to build one, because the constructor is private. ToJson writes the eleven serialized fields
 * back but leaves out the four custom lists. GetDisappearedUsers and GetAppearedUsers are called
 * on the newer room with the older one as argument, and report who left or who joined between the
 * two snapshots.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public class Room
{
    /// <summary>
    /// Starts every array and list empty so that fields absent from the JSON, and the custom lists,
    /// are never null.
    /// </summary>
    Room()
    {
        UserIds = new string[0];
        Nicks = new string[0];
        Medals = new int[0];
        CurUserMedals = new int[0];
        CurUserLostTo = new int[0];
        DogTagsToMe = new int[0];
        DogTagsFromMe = new int[0];
        NewUsers = new int[0];
        PromotedUsers = new List<string>();
    }

    #region Serializable properties

    public int League { get; private set; }
    public int Ends { get; private set; }
    public string[] UserIds { get; private set; }
    public string[] Nicks { get; private set; }
    public int[] Medals { get; private set; }
    public int CurUserIdx { get; private set; }
    public int[] CurUserMedals { get; private set; }
    public int[] CurUserLostTo { get; private set; }
    public int Size { get; private set; }
    public int MinPromotePlace { get; private set; }
    public int MaxLeague { get; private set; }

    #endregion
    #region Custom properties

    /// <summary>
    /// Neither FromJson nor ToJson touches these, so they hold values only while this instance
    /// lives.
    /// </summary>
    public int[] DogTagsToMe { get; set; }
    public int[] DogTagsFromMe { get; set; }
    public int[] NewUsers { get; set; }
    public List<string> PromotedUsers { get; set; }
    #endregion

    /// <summary>
    /// Only keys present in the object are applied. An absent key keeps the constructor default,
    /// zero or an empty array, so a partial object still yields a usable room.
    /// </summary>
    public static Room FromJson(JObject room)
    {
        JToken token;
        Room r = new Room();
        if (room.TryGetValue("League", out token)) r.League = token.ToObject<int>();
        if (room.TryGetValue("Ends", out token)) r.Ends = token.ToObject<int>();
        if (room.TryGetValue("UserIds", out token)) r.UserIds = token.ToObject<string[]>();
        if (room.TryGetValue("Nicks", out token)) r.Nicks = token.ToObject<string[]>();
        if (room.TryGetValue("Medals", out token)) r.Medals = token.ToObject<int[]>();
        if (room.TryGetValue("CurUserIdx", out token)) r.CurUserIdx = token.ToObject<int>();
        if (room.TryGetValue("CurUserMedals", out token)) r.CurUserMedals = token.ToObject<int[]>();
        if (room.TryGetValue("CurUserLostTo", out token)) r.CurUserLostTo = token.ToObject<int[]>();
        if (room.TryGetValue("Size", out token)) r.Size = token.ToObject<int>();
        if (room.TryGetValue("MinPromotePlace", out token)) r.MinPromotePlace = token.ToObject<int>();
        if (room.TryGetValue("MaxLeague", out token)) r.MaxLeague = token.ToObject<int>();
        return r;
    }

    public JObject ToJson()
    {
        JObject result = new JObject();
        result.Add(new JProperty("League", League));
        result.Add(new JProperty("Ends", Ends));
        result.Add(new JProperty("UserIds", new JArray(UserIds)));
        result.Add(new JProperty("Nicks", new JArray(Nicks)));
        result.Add(new JProperty("Medals", new JArray(Medals)));
        result.Add(new JProperty("CurUserIdx", CurUserIdx));
        result.Add(new JProperty("CurUserMedals", new JArray(CurUserMedals)));
        result.Add(new JProperty("CurUserLostTo", new JArray(CurUserLostTo)));
        result.Add(new JProperty("Size", Size));
        result.Add(new JProperty("MinPromotePlace", MinPromotePlace));
        result.Add(new JProperty("MaxLeague", MaxLeague));
        return result;
    }

    public List<string> GetDisappearedUsers(Room previousRoom, UsersGetOption option)
    {
        if (previousRoom == null)
        {
            return new List<string>();
        }

        // When the Ends values differ, the rooms are treated as unrelated and nobody is reported.
        if (Ends != previousRoom.Ends)
        {
            return new List<string>();
        }

        var result = new List<string>();
        // Walks the older room. With previous ids a,b,c and current ids a,c,d, this returns only
        // b, or b's nick. Nicks is read at the same index, so it must be at least as long as
        // UserIds.
        for (var i = 0; i < previousRoom.UserIds.Length; i++)
        {
            if (UserIds.Contains(previousRoom.UserIds[i]))
            {
                continue;
            }

            // An option outside the two enum values adds nothing, so the result stays empty.
            switch (option)
            {
                case UsersGetOption.Nick: 
                    result.Add(previousRoom.Nicks[i]);
                    break;
                case UsersGetOption.UserId:
                    result.Add(previousRoom.UserIds[i]);
                    break;
            }
        }
        return result;
    }    
    
    public List<string> GetAppearedUsers(Room previousRoom,  UsersGetOption option)
    {
        if (previousRoom == null)
        {
            return new List<string>();
        }

        if (Ends != previousRoom.Ends)
        {
            return new List<string>();
        }

        var result = new List<string>();
        // Works like GetDisappearedUsers but walks the current room, so the same example returns
        // d. Each Contains call is a linear scan, so the cost grows with the product of both
        // sizes.
        for (var i = 0; i < UserIds.Length; i++)
        {
            if (previousRoom.UserIds.Contains(UserIds[i]))
            {
                continue;
            }

            switch (option)
            {
                case UsersGetOption.Nick: 
                    result.Add(Nicks[i]);
                    break;
                case UsersGetOption.UserId:
                    result.Add(UserIds[i]);
                    break;
            }
        }
        return result;
    }

    public enum UsersGetOption
    {
        Nick,
        UserId
    }
}

/*
 * Immutable record of one Facebook friend: name, id and picture URL (empty when the friend has
 * only a default silhouette).
 */
using System;

public class FbFriend
{
    public FbFriend(string name, string id, string pictureUrl) {
        this.Name = name;
        this.Id = id;
        this.PictureUrl = pictureUrl;
    }

    public string Name { get; private set; }

    public string Id { get; private set; }

    public string PictureUrl { get; private set; }

    public override int GetHashCode() {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Two friends are equal when their ids match ignoring case; anything that is not an FbFriend,
    /// including null, is unequal.
    /// </summary>
    public override bool Equals(object obj) {
        var vFriend = obj as FbFriend;

        if (vFriend == null) {
            return false;
        }

        return Id.Equals(vFriend.Id, StringComparison.CurrentCultureIgnoreCase);
    }
}

/*
 * Row that shows one promoted player's nickname.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPPromotedUserPanel : MonoBehaviour
{
    [SerializeField]
    private TextV2 userName;

    public void Init(string nick)
    {
        userName.text = nick;
    }
}

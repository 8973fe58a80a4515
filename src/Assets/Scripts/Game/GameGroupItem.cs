/*
 * Serializable record of a currency, group ID and name, plus a button click event.
 */
using UnityEngine.UI;

[System.Serializable]
public class GameGroupItem
{
    public string currency;
    public string groupID;
    public string groupName;

    public Button.ButtonClickedEvent getRoomList;
}

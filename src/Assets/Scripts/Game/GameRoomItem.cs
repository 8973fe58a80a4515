/*
 * Serializable record of one room: number, name, user count and limit, bet as text and number,
 * password flag, plus a click event.
 */
using UnityEngine.UI;

[System.Serializable]
public class GameRoomItem
{
    public int roomID;
    public string roomNo;
    public string roomName;
    public int roomUserCount;
    public int maxUser;
    public string roomBetMoneyString;
    public double roomBetMoneyVal;
    public bool isPasswordProtected;

    public Button.ButtonClickedEvent playGame;
}

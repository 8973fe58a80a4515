using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// dinh nghia class item dung de hien thi vong lap
/// </summary>
[System.Serializable]
public class LeaderboardGameItem
{

    public int stt;
    public int userId;
    public string userName;
    public string userAvatar;
    /// <summary>
    /// Raw counts; a win ratio computed from them must handle zero totalGame.
    /// </summary>
    public int totalGame;
    public int winGame;

}

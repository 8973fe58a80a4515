using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// dinh nghia class item dung de hien thi vong lap
/// </summary>
[System.Serializable]
public class ChatItem
{

    /// <summary>
    /// Unity serializes these public fields, so they appear and persist in the Inspector.
    /// </summary>
    public string userID;
    public string userName;
    public string userChatText;
    public string urlAvata;
    public int avataID;

}

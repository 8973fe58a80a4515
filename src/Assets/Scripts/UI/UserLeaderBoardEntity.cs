/*
 * Leaderboard row component exposing a medal Image, name and VIP texts, and two amount texts with
 * their holders. It also holds a star holder with five star Images, an avatar and a Button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserLeaderBoardEntity : MonoBehaviour
{
    public Button button;
    public Image imgHuyChuong;
    public Text txtUserName;
    public Text txtVipName;
    public Text txtAmt_K;
    public Text txtAmt_S;
    public GameObject cashHolder;
    public GameObject cashHolder_K;
    public GameObject cashHolder_S;
    public GameObject starHolder;
    public Image imgStar1, imgStar2, imgStar3, imgStar4, imgStar5;
    public Image avatar;
}

/*
 * Row component exposing txtSTT, name, total and win game Texts, an avatar and a Button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserLeaderBoardGameEntity : MonoBehaviour
{
    public Button button;
    public Text txtSTT;
    public Text txtUserName;
    public Text txtTotalGame;
    public Text txtWinGame;
    public Image avatar;
}

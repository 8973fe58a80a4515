/*
 * Component exposing a chat row's text, player name, avatar and Button.
 */
using UnityEngine;
using UnityEngine.UI;
using Syrevia.Utility;
public class ChatEntity : MonoBehaviour
{
    public Button button;
    public Text chatText;
    public Text playerName;
    public Image avata;
}

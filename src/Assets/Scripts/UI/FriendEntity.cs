/*
 * Friend row component with avatar and state Images, a username, a star holder, and accept and
 * remove Buttons.
 */
using UnityEngine;
using UnityEngine.UI;
public class FriendEntity : MonoBehaviour
{
    public Image imgAvatar;
    public Image imgState;
    public Text username;
    public GameObject StarHolder;
    public Button btnAccept, btnRemove;
}

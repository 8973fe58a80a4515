/*
 * Friend row component with an id, name text, avatar, and row and check Buttons.
 */
using UnityEngine;
using UnityEngine.UI;
public class FBFriendEntity : MonoBehaviour
{
    public Button button;
    public string id;
    public Text frname;
    public Image avatar;
    public Button check;
}

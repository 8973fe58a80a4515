/*
 * Component holding an avatar Image, its Button and an avatarname string.
 */
using UnityEngine;
using UnityEngine.UI;
public class AvatarEntity : MonoBehaviour
{
    public Image imgAvatar;
    public Button button;

    public string avatarname;
}

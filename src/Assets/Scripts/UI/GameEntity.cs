/*
 * Component linking a Button and icon and mask Images to a gamezone string.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Syrevia.Utility;
using Syrevia;
public class GameEntity : MonoBehaviour
{
    public Button button;
    public string gamezone;//tên game
    public Image imgIcon;
    public Image imgMaskIcon;
}

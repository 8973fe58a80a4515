/*
 * Component pairing a Button and a group name Text with a groupID string.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Syrevia.Utility;
using Syrevia;
public class GroupEntity : MonoBehaviour
{
    public Button button;
    public string groupID;
    public Text groupName;
}

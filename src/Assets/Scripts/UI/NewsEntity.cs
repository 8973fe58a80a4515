using UnityEngine;
using UnityEngine.UI;
using Syrevia.Utility;
/// <summary>
/// Like EmailEntity but with no sender, avatar or delete button.
/// </summary>
public class NewsEntity : MonoBehaviour
{
    public Text txtTitle;
    public Text txtDes;
    public Text txtCreatedTime;
    public Image imgUnderLine;
    public string description;//field ứng với description từ server
    public Button button;
}

/*
 * Component exposing an award row's price text, icon, Button, code and description.
 */
using UnityEngine;
using UnityEngine.UI;
public class AwardEntity : MonoBehaviour
{
    public Text txtPrice;
    public Image icon;
    public string commodityCode;
    public string description;
    public Button button;
}

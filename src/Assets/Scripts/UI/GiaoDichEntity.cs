/*
 * Component exposing four Text fields, an underline Image and a Button for one list row.
 */
using UnityEngine;
using UnityEngine.UI;
public class GiaoDichEntity : MonoBehaviour
{
    public Text txtNo;
    public Text txtAmt;
    public Text txtReason;
    public Text txtDate;
    public Image imgUnderLine;
    public Button button;
}

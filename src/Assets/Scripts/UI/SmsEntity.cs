/*
 * Component exposing two Text fields and a Button for one row.
 */
using UnityEngine;
using UnityEngine.UI;
public class SmsEntity : MonoBehaviour
{
    public Text txtMenhGia;
    public Text txtQuyDoi;
    public Button button;
}

/*
 * Component exposing an email row's UI: four Text fields, avatar and status Images, a description
 * string, a delete Button and a row Button.
 */
using UnityEngine;
using UnityEngine.UI;
public class EmailEntity : MonoBehaviour
{
    public Text txtTitle;
    public Text txtNoiDung;
    public Text txtNguoiGui;
    public Text txtNgayGui;
    public Image imgAvatar;
    public Image imgStatus;
    public string description; // field ứng với description từ server
    public Button btnDel;
    public Button button;
}

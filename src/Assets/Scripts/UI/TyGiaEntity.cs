/*
 * Component exposing three Text fields: txtLoaiThe, txtMenhGiaThe and txtTyGiaQuyDoi.
 */
using UnityEngine;
using UnityEngine.UI;
public class TyGiaEntity : MonoBehaviour
{
    public Text txtLoaiThe;
    public Text txtMenhGiaThe;
    public Text txtTyGiaQuyDoi;
}

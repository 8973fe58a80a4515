/*
 * Component exposing title, expiry date and cash texts and a coin Image.
 */
using UnityEngine;
using UnityEngine.UI;
public class GiftEntity : MonoBehaviour
{
    public Text txtTitle;
    public Text txtExpiredDate;
    public Image imgCoin;
    public Text txtCash;
}

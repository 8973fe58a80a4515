using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Display holder only; amounts arrive as formatted text, never as numbers.
/// </summary>
public class NapTienEntity : MonoBehaviour {
    public Text txtTienThuc;//gia tiền thực (456.000 đ)
    public Text txtTienGame;//giá tiền trong game (12.000K)
    public Text txtPercent;//% khuyen mai(+5%)
    public Button button;
    public Image imgIcon;
}

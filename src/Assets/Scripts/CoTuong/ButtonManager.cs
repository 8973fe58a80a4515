using UnityEngine;

namespace Syrevia.CoTuong
{
    // Các nút của bàn cờ tướng: như Cờ úp; xin hòa lại được sau vài nước đi
    public class ButtonManager : CoUp.ButtonManager
    {
        public override void Ready_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            SendReady(gameManager._btnReady, gameManager._players[0]);
        }

        public override void XinHoa_OnClick()
        {
            // Blocked while the counter is positive; PlayerMove lowers it by one for each move of
            // either side.
            if (BanCo.moveToDrawRequest > 0)
            {
                GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().ShowModal(string.Format("Bạn được xin hòa lại sau {0} nước đi nữa", BanCo.moveToDrawRequest));
                return;
            }
            // Set before the request goes out, so the next request must wait 10 moves in total.
            BanCo.moveToDrawRequest = 10;
            base.XinHoa_OnClick();
        }
    }
}

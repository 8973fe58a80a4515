using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.CoUp
{
    // Ghế của một người chơi cờ: phe, giờ còn của nước đi và của cả ván, dấu tới lượt, các quân đã ăn
    public class Player : BasePlayer
    {
        public GameObject turnActive;
        public Text txtTimeTurn;
        public Text txtTimePlay;
        public Transform quanAnHolder;

        private ePhe _phe = ePhe.KHONG_CO;
        private float _timeTurn = -1f;
        private float _timePlay;

        public ePhe Phe
        {
            get { return _phe; }
        }

        // Giờ còn của nước đi; -1 khi không tới lượt
        public float TimeTurn
        {
            get { return _timeTurn; }
            set
            {
                _timeTurn = value;
                // The value is rounded up, so 0.2 s left still shows 1 rather than 0.
                txtTimeTurn.text = value < 0f ? string.Empty : Mathf.CeilToInt(value).ToString();
            }
        }

        public float TimePlay
        {
            get { return _timePlay; }
            set
            {
                _timePlay = value;
                // The value is clamped at 0 and rounded up. For example, 125.3 s becomes 126 and
                // shows 02:06.
                int seconds = Mathf.Max(0, Mathf.CeilToInt(value));
                txtTimePlay.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
            }
        }

        public void SetPlayerExtraInfo(ePhe phe, float timeWaiting)
        {
            _phe = phe;
            // Setting the side also resets the timers, the turn mark and the captured pieces.
            ClearGameInfo();
        }

        // Quân đối phương bị ăn; KHONG_CO là quân úp chưa biết
        public void AddQuanAn(eQuanCo quanCo, bool isUp = false)
        {
            GameObject quanAn = new GameObject(quanCo.ToString());
            quanAn.transform.SetParent(quanAnHolder, false);
            // Captured pieces are the opponent's colour. A side of KHONG_CO, as for a spectator,
            // gets DO sprites.
            quanAn.AddComponent<Image>().sprite = QuanCo.LoadSprite(_phe == ePhe.DO ? ePhe.DEN : ePhe.DO, quanCo);
        }

        public void ClearGameInfo()
        {
            TimeTurn = -1f;
            TimePlay = 0f;
            turnActive.SetActive(false);
            foreach (Transform quanAn in quanAnHolder)
            {
                // Destroy takes effect later in the frame, so the children can be iterated while
                // being destroyed.
                Destroy(quanAn.gameObject);
            }
        }

        public override void Leave()
        {
            // The side is cleared before the seat's own Leave runs.
            _phe = ePhe.KHONG_CO;
            ClearGameInfo();
            base.Leave();
        }
    }
}

/*
 * Shows a gift's cash amount and counts its remaining time down to zero as mm:ss. Init reads
 * timeRemain and giftCash from the server object; a missing key gives 0 seconds or empty text.
 * Update then subtracts frame time and stops at 0.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class OnlineGift : MonoBehaviour
    {
        public Text txtTime;
        public Text txtCash;

        private float _timeRemain;

        public void Init(ISFSObject info)
        {
            if (info == null)
            {
                return;
            }
            _timeRemain = info.ContainsKey("timeRemain") ? info.GetFloat("timeRemain") : 0f;
            txtCash.text = info.ContainsKey("giftCash") ? string.Format("{0:N0}", info.GetDouble("giftCash")) : string.Empty;
            gameObject.SetActive(true);
            ShowTime();
        }

        void Update()
        {
            if (_timeRemain <= 0)
            {
                return;
            }
            _timeRemain -= Time.deltaTime;
            if (_timeRemain < 0)
            {
                _timeRemain = 0;
            }
            ShowTime();
        }

        void ShowTime()
        {
            // Rounding up means 0.2 s left still shows 00:01 and 00:00 appears only at zero; 125.3
            // s becomes 126, shown as 02:06.
            int seconds = Mathf.CeilToInt(_timeRemain);
            txtTime.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
        }
    }
}

using System.Collections.Generic;
using UnityEngine.UI;

namespace Syrevia.XocDia
{
    // Ghế Xóc đĩa: các lần đặt cược trong ván và dấu làm cái
    public class Player : BasePlayer
    {
        public Image imgLamCai;
        public int PlayerID;
        public List<DatCuoc> playerBetList = new List<DatCuoc>();

        /// <summary>
        /// Write-only; needs imgLamCai assigned, since setting it reads imgLamCai.gameObject.
        /// </summary>
        public bool IsLamCai
        {
            set { imgLamCai.gameObject.SetActive(value); }
        }

        public override void Leave()
        {
            // -1 is the PlayerID a seat holds after Leave.
            PlayerID = -1;
            playerBetList.Clear();
            IsLamCai = false;
            base.Leave();
        }
    }

    public class DatCuoc
    {
        public double BetCash;
    }
}

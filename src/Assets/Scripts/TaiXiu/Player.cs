/*
 * Extends BasePlayer with a PlayerID seat number, a setter that shows or hides the imgLamCai
 * image, and a list of DatCuoc bet records, each holding a bet type, time text, display name,
 * refund amount and bet amount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Syrevia.TaiXiuMini;

namespace Syrevia.TaiXiu
{
    public class Player : BasePlayer {
        public Image imgLamCai;
        public int PlayerID;

        public List<DatCuoc> playerBetList =  new List<DatCuoc>();

        public bool IsLamCai {
            set {
                imgLamCai.gameObject.SetActive(value);
            }
        }

        new void Start () {
            
        }
	
        void Update () {
		
        }

        public void SetPlayerExtraInfo(int playerID) {
            this.PlayerID = playerID;
        }

        /// <summary>
        /// Clears PlayerID to -1 before handing over to the base Leave.
        /// </summary>
        public override void Leave() {
            this.PlayerID = -1;
            base.Leave();
        }
    }

    public class DatCuoc
    {
        public CuocType kieuCuoc;
        public string thoiGian;
        public string displayName;
        public double refunCash;
        public double betCash;
    }
}

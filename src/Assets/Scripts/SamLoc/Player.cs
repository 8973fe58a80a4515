using UnityEngine;

namespace Syrevia.SamLoc
{
	// Ghế Sâm: ghế Tiến lên thêm dấu báo 1
	public class Player : TLMN.Player
	{
		public GameObject imgBao1;

		public bool Bao1
		{
			set
			{
				imgBao1.SetActive(value);
			}
		}

		public void SetPlayerExtraInfo(int noPlayer, bool isConfirm, bool boLuot, bool bao1)
		{
			SetPlayerExtraInfo(noPlayer, isConfirm, boLuot);
			// The one-card mark shows only for a ready seat, whatever bao1 says.
			Bao1 = IsReady && bao1;
		}
	}
}

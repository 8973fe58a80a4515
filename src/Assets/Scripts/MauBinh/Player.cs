/*
 * Mậu Binh seat: it keeps whether the arrangement is confirmed and whether the player left during
 * a hand.
 */
using UnityEngine;

namespace Syrevia.MauBinh
{
    public class Player : BasePlayer {
        public GameObject cardBack;
        public bool IsConfirm = false;
        public bool isLeave = false;     // rời bàn giữa ván: ghế được dọn khi chờ ván mới

        public void SetPlayerExtraInfo(bool isConfirm) {
            IsConfirm = isConfirm;
        }

        public void ClearGameInfo() {
            IsConfirm = false;
            cardBack.SetActive(false);
        }

        public override void Leave() {
            // Resetting isLeave here keeps the seat from being cleared again later.
            isLeave = false;
            ClearGameInfo();
            base.Leave();
        }
    }
}

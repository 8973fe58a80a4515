/*
 * Turns Tiến lên table button clicks into actions. Dialogs are opened locally, while ready, play
 * and pass are sent as SmartFox extension commands to the last joined room. The play, deselect and
 * pass handlers read seat 0's hand and its Card components from the GameManager found by tag. Card
 * IDs map to _cards at index id − 9.
 */
using UnityEngine;
using System.Collections.Generic;
using Scripts.Network;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Syrevia.TLMN
{
    public class ButtonManager : MonoBehaviour
    {
        public void Back_OnClick()
        {
            var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.PlayerLeaveRoom();
        }

        public void Camera_OnClick()
        {
            CaptureScreen captureDialog = GameObject.FindGameObjectWithTag("CaptureDialog").GetComponent<CaptureScreen>();
            captureDialog.filename = string.Format("TLMN_{0}.png", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            captureDialog.Show();
        }

        public void NapTien_OnClick()
        {
            QuickSMS.Show();
        }

        public void Chat_OnClick()
        {
            ChatManager chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            chatManager.Show();
        }

        public void Setting_OnClick()
        {
            SettingDialog settingDialog = GameObject.FindGameObjectWithTag("SettingControl").GetComponent<SettingDialog>();
            settingDialog.Show();
            // Besides calling Show, the dialog's first child is switched on here as well.
            GameObject dialog = settingDialog.transform.GetChild(0).gameObject;
            dialog.SetActive(true);
        }

        public void Ready_OnClick()
        {
            GameManager tlmn = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            tlmn._btnReady.gameObject.SetActive(false);

            ISFSObject pars = new SFSObject();
            // Sends the opposite of seat 0's current ready state.
            pars.PutBool("isReady", !tlmn._players[0].IsReady);

            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_READY", pars, sfs.LastJoinedRoom));
        }

        public void DanhBai_OnClick()
        {
            GameManager tlmn = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            List<int> cardThrow = new List<int>();
            for (int i = 0; i < tlmn._players[0].CardInHand.Count; i++)
            {
                int cardId = tlmn._players[0].CardInHand[i];
                // Card IDs start at 9. For example, ID 9 maps to _cards[0] and ID 60 maps to
                // _cards[51].
                Card card = tlmn._cards[cardId - 9].GetComponent<Card>();
                if (card.wasSelected)
                {
                    cardThrow.Add(cardId);
                }
            }

            // The play request is sent only if CanThrow accepts the chosen cards. The play and
            // pass buttons are hidden first, so the move cannot be sent twice.
            if (tlmn.CanThrow(cardThrow))
            {
                tlmn._btnDanhBai.SetActive(false);
                tlmn._btnBoLuot.SetActive(false);

                ISFSObject pars = new SFSObject();
                pars.PutIntArray("cardThrow", cardThrow.ToArray());

                var sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("PLAYER_DANH_BAI", pars, sfs.LastJoinedRoom));
            }
            else
            {
                // If the chosen cards are not a valid play, a message is shown and the selection
                // stays as it is.
                tlmn.ShowModal("Lá bài bạn chọn không hợp lệ");
            }
        }

        public void BoChon_OnClick()
        {
            GameManager tlmn = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            for (int i = 0; i < tlmn._players[0].CardInHand.Count; i++)
            {
                int cardId = tlmn._players[0].CardInHand[i];
                Card card = tlmn._cards[cardId - 9].GetComponent<Card>();
                if (card.wasSelected)
                {
                    // Only selected cards are changed; unselected ones keep their state.
                    card.wasSelected = false;
                }
            }

            // Lays the hand out again so the deselected cards return to their resting positions.
            tlmn.MoveUserCardToPos(0);

            tlmn._btnBoChon.SetActive(false);
        }

        public void BoLuot_OnClick()
        {
            GameManager tlmn = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            tlmn._btnDanhBai.SetActive(false);
            tlmn._btnBoLuot.SetActive(false);

            // A pass carries no data; the server only needs the command name.
            ISFSObject pars = new SFSObject();

            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_BO_LUOT", pars, sfs.LastJoinedRoom));
        }
    }
}

/*
 * Handles the Chắn table's buttons. Each handler finds the GameManager by tag, hides or disables
 * the buttons its action ends, then sends an extension request through gm.sfs to the last joined
 * room. The chosen cards are read from the local player's hand by each card's WasSelected flag.
 * Ready goes through GopGaDialog and the camera through CaptureScreen, both found in the scene at
 * click time.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.Chan
{
    public class ButtonManager : MonoBehaviour
    {
        GameManager Manager()
        {
            return GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        }

        /// <summary>
        /// A null pars becomes an empty SFSObject, so commands without parameters still send a
        /// body.
        /// </summary>
        void Send(string cmd, ISFSObject pars = null)
        {
            GameManager gm = Manager();
            gm.sfs.Send(new ExtensionRequest(cmd, pars ?? SFSObject.NewInstance(), gm.sfs.LastJoinedRoom));
        }

        // Các lá trên tay đang chọn
        int[] SelectedCards()
        {
            GameManager gm = Manager();
            List<int> cards = new List<int>();
            // Follows CardInHand order, so the result is in hand order, not click order. ListCards
            // is indexed by card id.
            foreach (int cardId in gm.ListPlayers[0].CardInHand)
            {
                if (gm.ListCards[cardId].GetComponent<Card>().WasSelected)
                {
                    cards.Add(cardId);
                }
            }
            return cards.ToArray();
        }

        public void Back_OnClick()
        {
            Manager().PlayerLeaveRoom();
        }

        public void Camera_OnClick()
        {
            CaptureScreen captureDialog = GameObject.FindGameObjectWithTag("CaptureDialog").GetComponent<CaptureScreen>();
            // The name ends in a 14-digit timestamp to the second, so two captures in the same
            // second get the same name.
            captureDialog.filename = string.Format("Chan_{0}.png", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            captureDialog.Show();
        }

        // Bàn nuôi gà: phải góp gà mới được sẵn sàng
        public void Ready_OnClick()
        {
            GameManager gm = Manager();
            // Back is disabled as soon as ready is pressed, whichever branch follows.
            gm._btnBack.GetComponent<Button>().interactable = false;
            GopGaDialog gopGa = FindObjectOfType<GopGaDialog>();
            // The dialog appears only in a gà room for a player not yet ready, and it shows the
            // room variable GopGaNuoi. Any other case calls Accept_OnClick directly, skipping the
            // dialog.
            if (gm.CoGa && !gm.ListPlayers[0].IsReady)
            {
                gopGa.Show(gm.sfs.LastJoinedRoom.GetVariable("GopGaNuoi").GetDoubleValue());
            }
            else
            {
                gopGa.Accept_OnClick();
            }
        }

        public void BocBai_OnClick()
        {
            GameManager gm = Manager();
            // Drawing ends the choice between drawing and eating, so both buttons go.
            gm._btnBocBai.SetActive(false);
            gm._btnAnBai.SetActive(false);
            Send("OPEN_CARD");
        }

        public void AnBai_OnClick()
        {
            GameManager gm = Manager();
            gm._btnAnBai.SetActive(false);
            gm._btnBocBai.SetActive(false);
            gm._btnDuoi.SetActive(false);
            ISFSObject pars = SFSObject.NewInstance();
            // Sends every selected card. Because Card's MouseDown clears the others on each click,
            // selecting that way leaves at most one card.
            pars.PutIntArray(Constants.PARS_CARD_IN_HAND, SelectedCards());
            Send("PLAYER_EAT_CARD", pars);
        }

        public void DanhBai_OnClick()
        {
            int[] cards = SelectedCards();
            // With nothing selected it returns before hiding the button, so the player can pick a
            // card and press again.
            if (cards.Length == 0)
            {
                return;
            }
            Manager()._btnDanhBai.SetActive(false);
            ISFSObject pars = SFSObject.NewInstance();
            // Only the first selected card in hand order is thrown.
            pars.PutInt(Constants.PARS_TURNING_CARD, cards[0]);
            Send("PLAYER_THROW_CARD", pars);
        }

        public void Duoi_OnClick()
        {
            GameManager gm = Manager();
            gm._btnAnBai.SetActive(false);
            gm._btnDuoi.SetActive(false);
            // Dưới passes the turn by sending NEXT_PLAYER; the draw button stays as it was.
            Send("NEXT_PLAYER");
        }

        public void Chiu_OnClick()
        {
            GameManager gm = Manager();
            gm._btnChiu.SetActive(false);
            gm._btnBoChiu.SetActive(false);
            Send("PLAYER_CHIU");
        }

        public void BoChiu_OnClick()
        {
            GameManager gm = Manager();
            gm._btnChiu.SetActive(false);
            gm._btnBoChiu.SetActive(false);
            Send("PLAYER_HUY_CHIU");
        }

        public void U_OnClick()
        {
            GameManager gm = Manager();
            gm._btnU.SetActive(false);
            gm._btnBoU.SetActive(false);
            Send("PLAYER_U");
        }

        public void BoU_OnClick()
        {
            GameManager gm = Manager();
            gm._btnU.SetActive(false);
            gm._btnBoU.SetActive(false);
            Send("PLAYER_BO_U");
        }

        public void XemNoc_OnClick()
        {
            // The button stays visible but disabled after one press.
            Manager()._btnXemNoc.GetComponent<Button>().interactable = false;
            Send("XEM_NOC");
        }
    }
}

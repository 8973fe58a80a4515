/*
 * Turns Ba cây table buttons into server extension requests on the last joined room. Most handlers
 * first hide or disable their own control so it cannot be pressed again before the server answers.
 * Cuoc_OnClick sends nothing and only asks GameManager to show the bet choice.
 */
using UnityEngine;
using Scripts.Network;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Syrevia.BaCay
{
    // Các nút của bàn Ba cây: sẵn sàng, đặt cược, vào gà, ngửa bài, bốc cái
    public class ButtonManager : MonoBehaviour
    {
        /// <summary>
        /// Found by tag on every access, so an object tagged "GameManager" with that component must
        /// exist.
        /// </summary>
        GameManager Gm
        {
            get { return GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>(); }
        }

        public void Ready_OnClick()
        {
            GameManager gm = Gm;
            gm._btnReady.gameObject.SetActive(false);

            ISFSObject pars = new SFSObject();
            // Sends the opposite of the local seat's ready flag, so the button toggles readiness.
            pars.PutBool("isReady", !gm._players[0].IsReady);
            Send("PLAYER_READY", pars);
        }

        public void Cuoc_OnClick()
        {
            GameManager gm = Gm;
            gm.ActiveBetButton("DAT_CUOC", gm._noPlayer);
        }

        public void VaoGa_OnClick()
        {
            Gm._btnVaoGa.gameObject.SetActive(false);
            Send("PLAYER_VAO_GA", new SFSObject());
        }

        public void NguaBai_OnClick()
        {
            Gm._btnNguaBai.gameObject.SetActive(false);
            Send("PLAYER_NGUA_BAI", new SFSObject());
        }

        public void BocCai_OnClick()
        {
            // Disables the card pile's button rather than hiding it.
            Gm.stilt.interactable = false;
            Send("PLAYER_BOC_CAI", new SFSObject());
        }

        void Send(string cmd, ISFSObject pars)
        {
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest(cmd, pars, sfs.LastJoinedRoom));
        }
    }
}

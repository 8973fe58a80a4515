/*
 * Turns table button clicks into actions. Some clicks call the GameManager directly, and others
 * send SmartFox extension commands to the last joined room, such as ready, confirm and unconfirm
 * of the card arrangement.
 */
using UnityEngine;
using Scripts.Network;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Syrevia.MauBinh
{
    public class ButtonManager : MonoBehaviour {
        /// <summary>
        /// Each access looks up the GameManager by tag, so handlers copy it into a local variable
        /// when they need it more than once.
        /// </summary>
        private GameManager Manager {
            get { return GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>(); }
        }

        public void Back_OnClick() {
            Manager.PlayerLeaveRoom();
        }

        public void Camera_OnClick() {
            CaptureScreen captureDialog = GameObject.FindGameObjectWithTag("CaptureDialog").GetComponent<CaptureScreen>();
            captureDialog.filename = string.Format("MauBinh_{0}.png", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            captureDialog.Show();
        }

        public void Ready_OnClick() {
            GameManager manager = Manager;
            manager._btnReady.SetActive(false);
            ISFSObject pars = new SFSObject();
            // Asks for the opposite of seat 0's current ready state. For example, if IsReady is
            // false, the request sends true.
            pars.PutBool("isReady", !manager._players[0].IsReady);
            Send("PLAYER_READY", pars);
        }

        // Sơ bài: sắp các lá trong từng chi rồi gửi cách xếp 13 lá
        public void SoBai_OnClick() {
            GameManager manager = Manager;
            // XepBaiConfirm runs first, so the order of _cardInHand that is sent is the one after
            // confirming.
            manager.XepBaiConfirm();
            ISFSObject pars = new SFSObject();
            pars.PutIntArray("cardInHand", manager._cardInHand.ToArray());
            Send("PLAYER_CONFIRM", pars);
        }

        // Xếp lại: hủy sơ bài để xếp tiếp
        public void XepLai_OnClick() {
            Send("PLAYER_UNCONFIRM", new SFSObject());
        }

        /// <summary>
        /// Every command goes out as an extension request scoped to the last joined room.
        /// </summary>
        private void Send(string cmd, ISFSObject pars) {
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest(cmd, pars, sfs.LastJoinedRoom));
        }
    }
}

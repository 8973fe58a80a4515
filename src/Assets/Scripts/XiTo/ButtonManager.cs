/*
 * Button handlers for the XiTo table, each finding the GameManager by its tag. Ready hides its
 * button and sends the inverse of _players[0]'s ready flag. Theo, NhuongTo and UpBo hide the
 * action buttons and then send an empty request. To only opens the bet buttons and sends nothing.
 * Requests go through the shared connection to its last joined room.
 */
using System;
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Scripts.Network;

namespace Syrevia.XiTo
{
    public class ButtonManager : MonoBehaviour
    {
        public void Back_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.PlayerLeaveRoom();
        }

        public void Camera_OnClick()
        {
            CaptureScreen captureDialog = GameObject.FindGameObjectWithTag("CaptureDialog").GetComponent<CaptureScreen>();
            // The file name carries a local timestamp to the second, so two captures within the
            // same second get the same name.
            captureDialog.filename = string.Format("XiTo_{0}.png", DateTime.Now.ToString("yyyyMMddHHmmss"));
            captureDialog.Show();
        }

        public void Ready_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // The button is hidden before sending, so a second tap cannot send the request again.
            gameManager._btnReady.gameObject.SetActive(false);
            var p = SFSObject.NewInstance();
            // Requests the opposite of _players[0]'s current ready state, so a ready player is set
            // back to not ready.
            p.PutBool("isReady", !gameManager._players[0].IsReady);
            Send("PLAYER_READY", p);
        }

        public void To_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.ActiveBetButton();
        }

        public void Theo_OnClick()
        {
            Act("PLAYER_THEO");
        }

        public void NhuongTo_OnClick()
        {
            Act("PLAYER_NHUONG_TO");
        }

        public void UpBo_OnClick()
        {
            Act("PLAYER_UP_BO");
        }

        // Theo, nhường tố, úp bỏ: ẩn các nút rồi gửi yêu cầu
        void Act(string cmd)
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.DisActiveButton();
            Send(cmd, SFSObject.NewInstance());
        }

        void Send(string cmd, ISFSObject p)
        {
            var sfs = ConnectionManager.Connection;
            // ConnectionManager.Connection must already be set, and the request goes to the room
            // joined most recently.
            sfs.Send(new ExtensionRequest(cmd, p, sfs.LastJoinedRoom));
        }
    }
}

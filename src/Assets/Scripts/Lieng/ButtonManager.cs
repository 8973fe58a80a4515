/*
 * Handles the button clicks on the Lieng table. Each click is passed either to a scene object
 * found by tag or to the SmartFox connection. The back, camera, chat, settings and flip handlers
 * only call into the matching component. The ready, Theo and UpBo handlers send extension requests
 * to the room last joined through ConnectionManager.Connection. The lookups run on every click, so
 * each tagged object must exist in the scene when its button is pressed.
 */
#region

using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Scripts.Network;

#endregion

namespace Syrevia.Lieng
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
            CaptureScreen captureDialog =
                GameObject.FindGameObjectWithTag("CaptureDialog").GetComponent<CaptureScreen>();

            // The timestamp goes down to the second, so two captures in the same second get the
            // same filename. The name is assigned before Show is called.
            captureDialog.filename = string.Format("Lieng_{0}.png", DateTime.Now.ToString("yyyyMMddHHmmss"));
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

            // Besides calling Show, this activates the dialog's first child directly, so the
            // settings panel must stay at child index 0.
            GameObject panel = settingDialog.transform.GetChild(0).gameObject;
            panel.SetActive(true);
        }

        public void Ready_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // The ready button is hidden before the request goes out. The request sends the
            // inverse of the flag on the player at index 0, so IsReady false sends isReady true,
            // toggling the state.
            gameManager._btnReady.gameObject.SetActive(false);
            var p = SFSObject.NewInstance();
            p.PutBool("isReady", !gameManager._players[0].IsReady);
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_READY", p, sfs.LastJoinedRoom));
        }

        public void LatLa1_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.FlipCard(1);
        }

        public void LatLa2_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.FlipCard(2);
        }

        public void LatLa3_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.FlipCard(3);
        }

        public void Lat3La_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // Passes 99 instead of a card index from 1 to 3 like the other flip handlers.
            gameManager.FlipCard(99);
        }

        public void Theo_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // Buttons are deactivated before sending, and the parameter object stays empty, so
            // only the command name and the room go with the request.
            gameManager.DisActiveButton();
            var p = SFSObject.NewInstance();
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_THEO", p, sfs.LastJoinedRoom));
        }

        public void To_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // Unlike Theo and UpBo, this sends no request; it only calls ActiveBetButton on the
            // game manager.
            gameManager.ActiveBetButton();
        }

        public void UpBo_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            gameManager.DisActiveButton();
            var p = SFSObject.NewInstance();
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_UP_BO", p, sfs.LastJoinedRoom));
        }
    }
}

/*
 * Connects to a SmartFox zone, logs in with the user name, password and login type from
 * GameUserData, then hands the live connection to ConnectionManager and loads a scene.
 * JoinOtherZone must run first, because it stores the zone and next scene that OnConnection and
 * OnLogin read later. Since ThreadSafeMode is on, events are queued and only delivered when
 * FixedUpdate calls ProcessEvents. A failed connection or login error stops the waiting indicator
 * and shows a message, and a lost connection reloads the Login scene.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Syrevia.Utility;
using Scripts.Network;

namespace Syrevia.Game
{
    // Logs the user into a zone on a new connection, as JoinOtherZone does, then loads the next scene.
    public class King7ZoneController : MonoBehaviour
    {
        protected SmartFox sfs;
        protected ModalPanel modalPanel;
        private string zone;
        private string nextScene;

        /// <summary>
        /// An existing connection is reused only when ConnectionManager is initialized. Otherwise
        /// sfs stays null until JoinOtherZone creates one.
        /// </summary>
        protected virtual void Awake()
        {
            modalPanel = ModalPanel.Instance();
            if (ConnectionManager.IsInitialized)
            {
                sfs = ConnectionManager.Connection;
                sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            }
        }

        void FixedUpdate()
        {
            if (sfs != null)
            {
                sfs.ProcessEvents();
            }
        }

        public void JoinOtherZone(string otherZone, string scene)
        {
            Waiting.Start();
            zone = otherZone;
            nextScene = scene;
            if (sfs != null)
            {
                // Listeners are removed before Disconnect so that closing the old connection does
                // not run OnConnectionLost and send the user back to Login.
                sfs.RemoveAllEventListeners();
                sfs.Disconnect();
            }
            sfs = new SmartFox();
            sfs.ThreadSafeMode = true;
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            ConfigData cfg = new ConfigData();
            cfg.Host = Config.SFS_DEFAULT_HOST;
            cfg.Port = Config.SFS_DEFAULT_TCP_PORT;
            cfg.Zone = otherZone;
            GameUserData.setGameServerId(Config.SFS_DEFAULT_HOST);
            sfs.Connect(cfg);
        }

        private void OnConnection(BaseEvent evt)
        {
            if ((bool)evt.Params["success"])
            {
                SFSObject loginObj = SFSObject.NewInstance();
                loginObj.PutUtfString("type", GameUserData.getLoginType());
                loginObj.PutInt("version", GameConfig.CLIENT_VERSION);
                // The extra login data carries the login type, the client version and, under
                // "pass", the MD5 hash of the stored password.
                loginObj.PutUtfString("pass", Util.CalculateMD5Hash(GameUserData.getPassword()));
                sfs.Send(new LoginRequest(GameUserData.getUserName(), GameUserData.getPassword(), zone, loginObj));
            }
            else
            {
                Waiting.Stop();
                // Setting sfs to null stops FixedUpdate from polling the failed connection.
                sfs = null;
                modalPanel.Show("Server đang quá tải vui lòng chờ một chút");
            }
        }

        protected virtual void OnLogin(BaseEvent evt)
        {
            Waiting.Stop();
            // Listeners are removed before the connection is published, so this controller stops
            // reacting to it once the next scene takes over.
            sfs.RemoveAllEventListeners();
            ConnectionManager.Connection = sfs;
            AutoFade.LoadLevel(nextScene);
        }

        private void OnLoginError(BaseEvent evt)
        {
            Waiting.Stop();
            sfs.RemoveAllEventListeners();
            sfs.Disconnect();
            sfs = null;
            modalPanel.Show((string)evt.Params["errorMessage"]);
        }

        /// <summary>
        /// Both reused and new connections route here.
        /// </summary>
        protected void OnConnectionLost(BaseEvent evt)
        {
            sfs.RemoveAllEventListeners();
            AutoFade.LoadLevel("Login");
        }
    }
}

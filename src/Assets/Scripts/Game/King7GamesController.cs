using System;
using UnityEngine;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Syrevia.Utility;
using Scripts.Network;

namespace Syrevia.Game
{
    // Root of the home screen "Syrevia Games": one button per game zone.
    public class King7GamesController : King7ZoneController
    {
        public GameObject gameList;
        public King7HopThu hopThu;
        private int countEmailUnread;

        // The zones Util.LoadTableGame knows that have code.
        public static readonly string[] GameZones =
        {
            Config.SFS_ZONE_TLMN,
            Config.SFS_ZONE_SAM_LOC,
            Config.SFS_ZONE_LIENG,
            Config.SFS_ZONE_CO_UP,
            Config.SFS_ZONE_CO_TUONG,
            Config.SFS_ZONE_TA_LA,
            Config.SFS_ZONE_BA_CAY,
            Config.SFS_ZONE_XI_TO,
            Config.SFS_ZONE_MAU_BINH,
            Config.SFS_ZONE_TAI_XIU,
            Config.SFS_ZONE_XOC_DIA,
            Config.SFS_ZONE_CHAN,
        };

        protected override void Awake()
        {
            base.Awake();
            // Without a connection there is nothing to list or ask, so the scene goes back to
            // Login before any button or listener is made.
            if (sfs == null)
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            foreach (string zone in GameZones)
            {
                GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/GameEntity"));
                g.name = zone;
                GameEntity game = g.GetComponent<GameEntity>();
                game.gamezone = zone;
                // game is declared inside the loop, so each button's closure keeps its own zone.
                game.button.onClick.AddListener(() => JoinOtherZone(game.gamezone, "Syrevia Lobby"));
                g.transform.SetParent(gameList.transform);
                g.transform.localScale = Vector3.one;
            }
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            // The mailbox calls this after each delete or read, so the count held here is current
            // for the next Show.
            hopThu.updateEmailCount = GetEmailCount;
            GetEmailCount();
        }

        // The mailbox opens on the inbox while a mail is unread (status 0); it asks for a new count after each change.
        private void GetEmailCount()
        {
            ISFSObject pm = SFSObject.NewInstance();
            pm.PutUtfString("emailAction", "list");
            pm.PutInt("emailListType", 1);
            ConnectionManager.SendRequest("GET_EMAIL_LIST", pm);
        }

        private void ResponseReceived(BaseEvent evt)
        {
            ISFSObject pars = (SFSObject)evt.Params["params"];
            if ((string)evt.Params["cmd"] == "GET_EMAIL_LIST" && pars.GetBool("status"))
            {
                // Unread mails are the ones with status 0; for example, statuses {0, 1, 0} give 2.
                countEmailUnread = Array.FindAll(pars.GetIntArray("arrEmailStatus"), status => status == 0).Length;
            }
        }

        public void HopThu_OnClick()
        {
            hopThu.Show(countEmailUnread);
        }
    }
}

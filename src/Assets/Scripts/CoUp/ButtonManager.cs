/*
 * Turns the table's buttons into actions. Leaving is passed to the GameManager object through
 * SendMessage. Ready, offer draw and resign each become an extension request to the connection's
 * last joined room.
 */
using Scripts.Network;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

namespace Syrevia.CoUp
{
    // Các nút của bàn cờ: rời bàn, sẵn sàng, xin hòa, xin thua
    public class ButtonManager : MonoBehaviour
    {
        public void Back_OnClick()
        {
            GameObject.FindGameObjectWithTag("GameManager").SendMessage("PlayerLeaveRoom");
        }

        /// <summary>
        /// Virtual so that a subclass can change how the GameManager and the local player are
        /// found; the Cờ tướng subclass overrides it.
        /// </summary>
        public virtual void Ready_OnClick()
        {
            GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            SendReady(gameManager._btnReady, gameManager._players[0]);
        }

        protected void SendReady(GameObject btnReady, Player player)
        {
            btnReady.SetActive(false);

            ISFSObject pars = new SFSObject();
            // Sends the opposite of the player's current ready flag, so one button both readies
            // and unreadies.
            pars.PutBool("isReady", !player.IsReady);
            Send("PLAYER_READY", pars);
        }

        public virtual void XinHoa_OnClick()
        {
            Send("PLAYER_XIN_HOA", new SFSObject());
        }

        public void XinThua_OnClick()
        {
            Send("PLAYER_XIN_THUA", new SFSObject());
        }

        static void Send(string cmd, ISFSObject pars)
        {
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest(cmd, pars, sfs.LastJoinedRoom));
        }
    }
}

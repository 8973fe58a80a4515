/*
 * Handles the button clicks of the XocDia table and turns them into changes on the GameManager or
 * requests to the game server. Each handler looks up its target by tag on every click and keeps no
 * state of its own; the chosen bet level lives in GameManager._userBetType. The level buttons set
 * that field and their highlight, and the bet buttons read it later, so a level must be chosen
 * before a bet can be priced. The bet, cancel, repeat, double and dealer handlers check the local
 * game state, cash and bet count. They then send a SmartFox ExtensionRequest to the last joined
 * room and leave the outcome to the server's reply.
 */
using Scripts.Network;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

namespace Syrevia.XocDia
{
    public class ButtonManager : MonoBehaviour
    {

        /// <summary>
        ///chat
        /// </summary>
        public void Chat_OnClick()
        {
            // The tag lookup runs on each click and is not cached. It throws if no active object
            // carries the tag, because FindGameObjectWithTag then returns null.
            var chatManager = GameObject.FindGameObjectWithTag("ChatManager")
                                            .GetComponent<ChatManager>();
            chatManager.Show();
        }

        /// <summary>
        /// trở lại sảnh
        /// </summary>
        public void Back_OnClick()
        {
            var gameManager = GameObject.FindGameObjectWithTag("GameManager")
                                            .GetComponent<GameManager>();
            // Leaving is delegated entirely to GameManager; this handler does nothing else.
            gameManager.PlayerLeaveRoom();
        }

        /// <summary>
        /// chụp ảnh màn hình
        /// </summary>
        public void Camera_OnClick()
        {
            var captureScreenManager = GameObject.FindGameObjectWithTag("CaptureDialog")
                                                .GetComponent<CaptureScreen>();

            // The file name carries a 14-digit local timestamp from year to second. Two captures
            // within the same second therefore get the same name.
            captureScreenManager.filename = string.Format("XocDia_{0}.png", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            captureScreenManager.Show();
        }

        /// <summary>
        /// sms nạp tiền
        /// </summary>
        public void NapTien_OnClick()
        {
            // Top-up goes through the static QuickSMS dialog, so no tag lookup is needed.
            QuickSMS.Show();
        }

        /// <summary>
        /// setting themes
        /// </summary>
        public void Setting_OnClick()
        {
            var settingDialog = GameObject.FindGameObjectWithTag("SettingControl")
                                            .GetComponent<SettingDialog>();
            settingDialog.Show();
        }

        /// <summary>
        /// Mức cược 1
        /// </summary>
        public void Cuoc1_OnClick()
        {
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // The four fixed levels share one group: enabling the Image on the chosen index and
            // disabling it on the other three leaves exactly one level visibly selected.
            for (int i = 0; i < 4; i++)
            {
                if (i == 0) gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = true;
                else gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
            // Index 4 is the max button, which is highlighted by its "Actived" child and its
            // scale, not by its Image. It is reset here so that a fixed level and max are never
            // shown as selected together.
            gm._btnMucCuoc[4].transform.Find("Actived").gameObject.SetActive(false);
            gm._btnMucCuoc[4].transform.localScale = Vector3.one;

            // Level 0 is used as an index into _userBetCashList when a bet button is pressed.
            gm._userBetType = 0;
        }

        /// <summary>
        /// Mức cược 2
        /// </summary>
        public void Cuoc2_OnClick()
        {
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // Same pattern as the first level, with index 1 kept highlighted.
            for (int i = 0; i < 4; i++)
            {
                if (i == 1) gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = true;
                else gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
            gm._btnMucCuoc[4].transform.Find("Actived").gameObject.SetActive(false);
            gm._btnMucCuoc[4].transform.localScale = Vector3.one;

            // Selects the second entry of _userBetCashList for later bets.
            gm._userBetType = 1;
        }

        /// <summary>
        /// Mức cược 3
        /// </summary>
        public void Cuoc3_OnClick()
        {
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // Same pattern with index 2 highlighted.
            for (int i = 0; i < 4; i++)
            {
                if (i == 2) gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = true;
                else gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
            gm._btnMucCuoc[4].transform.Find("Actived").gameObject.SetActive(false);
            gm._btnMucCuoc[4].transform.localScale = Vector3.one;

            // Selects the third entry of _userBetCashList.
            gm._userBetType = 2;
        }

        /// <summary>
        /// Mức cược 4
        /// </summary>
        public void Cuoc4_OnClick()
        {
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // Same pattern with index 3 highlighted.
            for (int i = 0; i < 4; i++)
            {
                if (i == 3) gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = true;
                else gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
            gm._btnMucCuoc[4].transform.Find("Actived").gameObject.SetActive(false);
            gm._btnMucCuoc[4].transform.localScale = Vector3.one;

            // Selects the fourth entry of _userBetCashList.
            gm._userBetType = 3;
        }

        /// <summary>
        /// Cược max
        /// </summary>
        public void CuocMax_OnClick()
        {
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // The loop covers all five buttons, so each one needs a child named "Actived". Max is
            // shown by that child and a 1.05 scale, while the other four lose their highlight
            // Image; the max button's own Image is left as it is.
            for (int i = 0; i < 5; i++)
            {
                if (i == 4)
                {
                    gm._btnMucCuoc[i].transform.Find("Actived").gameObject.SetActive(true);
                    gm._btnMucCuoc[i].transform.localScale = new Vector3(1.05f, 1.05f, 1);
                }
                else
                {
                    gm._btnMucCuoc[i].transform.Find("Actived").gameObject.SetActive(false);
                    gm._btnMucCuoc[i].transform.localScale = Vector3.one;
                    gm._btnMucCuoc[i].GetComponent<UnityEngine.UI.Image>().enabled = false;
                }
            }

            // Level 4 is not an index into _userBetCashList. The bet handlers read it as "bet all
            // of UserCash".
            gm._userBetType = 4;
        }

        /// <summary>
        /// Đặt cược chẵn
        /// </summary>
        public void CuocChan_OnClick()
        {
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // Bets are accepted only while the round is in DANG_CHOI; in any other state the click
            // is ignored.
            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player hien tai co tiền hay không
            if (gm._players[0].UserCash <= 0)
                return;

            /// đặt tối đa 10 lần trong 1 ván
            if (gm._players[0].playerBetList.Count >= 10)
            {
                // The limit counts entries in playerBetList, so the tenth bet is still allowed and
                // the eleventh is refused.
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            // Seat 0 of _players is the local player throughout this class.
            var mucCuoc = gm._userBetType;

            double betCash = 0;
            // Worked amounts: at level 4 with 500 cash, betCash is 500. At level 2, if
            // _userBetCashList[2] is 1000 and the player holds 500, betCash becomes -1 and the
            // modal below is shown.
            if (mucCuoc == 4)
            {
                betCash = gm._players[0].UserCash;
            }
            else if (gm._players[0].UserCash >= gm._userBetCashList[mucCuoc])
            {
                betCash = gm._userBetCashList[mucCuoc];
            }
            else betCash = -1;

            // betCash is used only for this local check and is never sent. The server receives
            // just the bet kind and the level index, and works out the amount itself.
            if (betCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            ISFSObject sendObj = SFSObject.NewInstance();
            // kieuCuoc tells the server which bet area was pressed; the six bet buttons send 0 to
            // 5, and this one sends 0.
            sendObj.PutInt("kieuCuoc", 0);
            sendObj.PutInt("mucCuoc", gm._userBetType);

            //---------------------------------------

            SmartFox sf = ConnectionManager.Connection;
            // No local state changes here. playerBetList and cash are only updated when the server
            // answers.
            sf.Send(new ExtensionRequest("PLAYER_DAT_CUOC", sendObj, sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt cược lẻ
        /// </summary>
        public void CuocLe_OnClick()
        {
            // Same flow as the other bet buttons. The only difference is that a player with no
            // cash gets a modal here instead of a silent return.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player hien tai co tiền hay không
            if (gm._players[0].UserCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            /// đặt tối đa 10 lần trong 1 ván
            if (gm._players[0].playerBetList.Count >= 10)
            {
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            var mucCuoc = gm._userBetType;

            double betCash = 0;
            if (mucCuoc == 4)
            {
                betCash = gm._players[0].UserCash;
            }
            else if (gm._players[0].UserCash >= gm._userBetCashList[mucCuoc])
            {
                betCash = gm._userBetCashList[mucCuoc];
            }
            else betCash = -1;

            if (betCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            ISFSObject sendObj = SFSObject.NewInstance();
            // This bet area sends kieuCuoc 1.
            sendObj.PutInt("kieuCuoc", 1);
            sendObj.PutInt("mucCuoc", gm._userBetType);

            //---------------------------------------

            SmartFox sf = ConnectionManager.Connection;
            // The request targets LastJoinedRoom, so it reaches the table room the client joined
            // most recently.
            sf.Send(new ExtensionRequest("PLAYER_DAT_CUOC", sendObj, sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt cược chẵn 4 đỏ
        /// </summary>
        public void Cuoc4Sap_OnClick()
        {
            // Same checks and pricing as the other bet buttons; only the kieuCuoc value differs.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player hien tai co tiền hay không
            if (gm._players[0].UserCash <= 0)
                return;

            /// đặt tối đa 10 lần trong 1 ván
            if (gm._players[0].playerBetList.Count >= 10)
            {
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            var mucCuoc = gm._userBetType;

            double betCash = 0;
            if (mucCuoc == 4)
            {
                betCash = gm._players[0].UserCash;
            }
            else if (gm._players[0].UserCash >= gm._userBetCashList[mucCuoc])
            {
                betCash = gm._userBetCashList[mucCuoc];
            }
            else betCash = -1;

            if (betCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            ISFSObject sendObj = SFSObject.NewInstance();
            // This bet area sends kieuCuoc 2.
            sendObj.PutInt("kieuCuoc", 2);
            sendObj.PutInt("mucCuoc", gm._userBetType);

            //---------------------------------------

            SmartFox sf = ConnectionManager.Connection;
            sf.Send(new ExtensionRequest("PLAYER_DAT_CUOC", sendObj, sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt cược 3 đỏ 1 trắng
        /// </summary>
        public void Cuoc3Sap1Ngua_OnClick()
        {
            // Same flow as the other bet buttons.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player hien tai co tiền hay không
            if (gm._players[0].UserCash <= 0)
                return;

            /// đặt tối đa 10 lần trong 1 ván
            if (gm._players[0].playerBetList.Count >= 10)
            {
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            var mucCuoc = gm._userBetType;

            double betCash = 0;
            if (mucCuoc == 4)
            {
                betCash = gm._players[0].UserCash;
            }
            else if (gm._players[0].UserCash >= gm._userBetCashList[mucCuoc])
            {
                betCash = gm._userBetCashList[mucCuoc];
            }
            else betCash = -1;

            if (betCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            ISFSObject sendObj = SFSObject.NewInstance();
            // This bet area sends kieuCuoc 3.
            sendObj.PutInt("kieuCuoc", 3);
            sendObj.PutInt("mucCuoc", gm._userBetType);

            //---------------------------------------

            SmartFox sf = ConnectionManager.Connection;
            sf.Send(new ExtensionRequest("PLAYER_DAT_CUOC", sendObj, sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt cược 1 đỏ 3 trắng
        /// </summary>
        public void Cuoc1Sap3Ngua_OnClick()
        {
            // Same flow as the other bet buttons.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player hien tai co tiền hay không
            if (gm._players[0].UserCash <= 0)
                return;

            /// đặt tối đa 10 lần trong 1 ván
            if (gm._players[0].playerBetList.Count >= 10)
            {
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            var mucCuoc = gm._userBetType;

            double betCash = 0;
            if (mucCuoc == 4)
            {
                betCash = gm._players[0].UserCash;
            }
            else if (gm._players[0].UserCash >= gm._userBetCashList[mucCuoc])
            {
                betCash = gm._userBetCashList[mucCuoc];
            }
            else betCash = -1;

            if (betCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            ISFSObject sendObj = SFSObject.NewInstance();
            // This bet area sends kieuCuoc 4.
            sendObj.PutInt("kieuCuoc", 4);
            sendObj.PutInt("mucCuoc", gm._userBetType);

            //---------------------------------------

            SmartFox sf = ConnectionManager.Connection;
            sf.Send(new ExtensionRequest("PLAYER_DAT_CUOC", sendObj, sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt cược 4 trắng
        /// </summary>
        public void Cuoc4Ngua_OnClick()
        {
            // Same flow as the other bet buttons.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player hien tai co tiền hay không
            if (gm._players[0].UserCash <= 0)
                return;

            /// đặt tối đa 10 lần trong 1 ván
            if (gm._players[0].playerBetList.Count >= 10)
            {
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            var mucCuoc = gm._userBetType;

            double betCash = 0;
            if (mucCuoc == 4)
            {
                betCash = gm._players[0].UserCash;
            }
            else if (gm._players[0].UserCash >= gm._userBetCashList[mucCuoc])
            {
                betCash = gm._userBetCashList[mucCuoc];
            }
            else betCash = -1;

            if (betCash <= 0)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược");
                return;
            }

            ISFSObject sendObj = SFSObject.NewInstance();
            // This bet area sends kieuCuoc 5, the last of the six values.
            sendObj.PutInt("kieuCuoc", 5);
            sendObj.PutInt("mucCuoc", gm._userBetType);

            //---------------------------------------

            SmartFox sf = ConnectionManager.Connection;
            sf.Send(new ExtensionRequest("PLAYER_DAT_CUOC", sendObj, sf.LastJoinedRoom));
        }


        /// <summary>
        /// Hủy mức cược
        /// </summary>
        public void HuyCuoc_OnClick()
        {
            // Cancelling is only offered during DANG_CHOI and only when at least one bet is
            // recorded. The request carries an empty object, so the server decides what is
            // removed.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// Player phải có cược tại bàn chơi
            if (gm._players[0].playerBetList.Count == 0)
                return;

            SmartFox sf = ConnectionManager.Connection;
            // No amount or bet index is sent, so the request applies to whatever the server holds
            // for this player.
            sf.Send(new ExtensionRequest("PLAYER_HUY_CUOC", new SFSObject(), sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt lại mức cược
        /// </summary>
        public void DatLai_OnClick()
        {
            // The guard is the reverse of cancel: repeating is allowed only while playerBetList is
            // empty in this round.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player đã đặt mức cược trong ván này là hợp lệ
            if (gm._players[0].playerBetList.Count > 0)
                return;

            SmartFox sf = ConnectionManager.Connection;
            // The server chooses which bets to repeat, since the request carries no data.
            sf.Send(new ExtensionRequest("PLAYER_DAT_LAI_CUOC", new SFSObject(), sf.LastJoinedRoom));
        }

        /// <summary>
        /// Đặt gấp đôi
        /// </summary>
        public void DatGapDoi_OnClick()
        {
            // Doubling needs at least one bet already placed in a DANG_CHOI round.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            if (gm._gameState != GameState.DANG_CHOI)
                return;

            /// player phải có cược tại bàn chơi
            if (gm._players[0].playerBetList.Count == 0)
                return;

            /// Toi da 10 lần đặt x2
            if (gm._players[0].playerBetList.Count > 5) // each player have max 10 bet chip in userBetList (Because each playerBetList has 2 bet chip)
            {
                // With more than 5 entries the doubled set would exceed 10. For example, 5 entries
                // pass and 6 are refused.
                gm.ShowModal("Tối đa được 10 lần đặt trong 1 ván");
                return;
            }

            /// Player phai có tiền mua cược gấp đôi
            double total = 0;
            // Doubling costs the sum of the current bets. For example, bets of 200 and 300 need
            // 500 more.
            for (var i = 0; i < gm._players[0].playerBetList.Count; i++)
            {
                total += gm._players[0].playerBetList[i].BetCash;
            }

            // The comparison is strict, so cash equal to the sum is enough. With bets of 200 and
            // 300, 500 cash passes and 400 is refused.
            if (total > gm._players[0].UserCash)
            {
                gm.ShowModal("Bạn không đủ tiền để đặt cược X2");
                return;
            }

            SmartFox sf = ConnectionManager.Connection;
            sf.Send(new ExtensionRequest("PLAYER_DAT_GAP_DOI", new SFSObject(), sf.LastJoinedRoom));
        }

        /// <summary>
        /// Làm cái
        /// </summary>
        public void LamCai_OnClick()
        {
            // Becoming dealer is only possible before the round starts, in CHUA_CHOI.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            /// chi lam cai khi game chua bat dau
            if (gm._gameState != GameState.CHUA_CHOI)
                return;

            /// Neu dang la cai thi no ko lam duoc
            if (gm._playerLamCaiID > 0)
                return;


            // The connection is fetched before the checks, but nothing is sent until they pass.
            SmartFox sf = ConnectionManager.Connection;

            double minBuyCash = 0; /// minBuyCash = MAX * 0.5; MAX là số tiền lớn nhất trong bàn;
            // The scan starts at seat 1, so the local player's own cash is left out, and only
            // active seats count.
            for (int i = 1; i < gm._players.Length; i++)
            {
                // The value kept is the ceiling of half the largest active opponent's cash. With
                // opponents holding 1001 and 800, 1001 gives 501, and 800 gives 400, which is not
                // above 501.
                if (gm._players[i].gameObject.activeSelf == true && gm._players[i].UserCash / 2 > minBuyCash)
                {
                    minBuyCash = System.Math.Ceiling(gm._players[i].UserCash / 2);
                }
            }

            // If no other seat is active, minBuyCash stays 0 and any cash passes. Otherwise the
            // player needs at least the rounded-up half, for example 501.
            if (minBuyCash > gm._players[0].UserCash)
            {
                // N0 formats the amount with group separators and no decimals.
                gm.ShowModal(string.Format("Bạn cần tối thiểu {0:N0} để làm cái!", minBuyCash));
                return;
            }


            // The server confirms the dealer; this click does not set _playerLamCaiID.
            sf.Send(new ExtensionRequest("PLAYER_LAM_CAI", new SFSObject(), sf.LastJoinedRoom));
        }

        /// <summary>
        /// Hủy làm cái
        /// </summary>
        public void HuyLamCai_OnClick()
        {
            // Cancelling the dealer role also applies only before the round starts.
            var gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            /// chi lam cai khi game chua bat dau
            if (gm._gameState != GameState.CHUA_CHOI)
                return;


            // The connection is needed here for its MySelf.PlayerId as well as for sending.
            SmartFox sf = ConnectionManager.Connection;

            /// chỉ cái mới được quyền HỦY làm cái
            if (gm._playerLamCaiID != sf.MySelf.PlayerId)
                return;


            // An empty request is sent; the server identifies the dealer from the connection.
            sf.Send(new ExtensionRequest("PLAYER_HUY_LAM_CAI", new SFSObject(), sf.LastJoinedRoom));
        }

        /// <summary>
        /// Calls KillConnection on the shared SmartFox client, which drops the connection abruptly
        /// instead of logging out.
        /// </summary>
        public void KillConnection_OnClick()
        {
            ConnectionManager.Connection.KillConnection();
        }
    }
}

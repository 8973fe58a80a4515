/*
 * Holds one past round's data, marks on the item's own Image whether its dice total was low or
 * high, and fetches the round's bets from the server on demand. Init stores the round number, date
 * and dice and empties the bet lists. ViewDetail_OnClick sends GET_HISTORY_DETAIL the first time,
 * and ResponseReceived passes the matching reply to ShowResult, which fills the xiu and tai lists
 * and hands this object to the scene's HistoryDetailManager. Later clicks reuse the loaded lists
 * until Init runs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using Sfs2X.Core;
using Syrevia.TaiXiuMini;

namespace Syrevia.TaiXiu
{
    public class TaiXiuHistory : MonoBehaviour {
        SmartFox sfs;

        public int phienID;
        public string thoiGian;
        public List<int> ketQua;
        public List<DatCuoc> xiuCuocList;
        public List<DatCuoc> taiCuocList;
        bool isLoaded = false;

        /// <summary>
        /// Without an initialized connection, the Login level is loaded and no listener is added.
        /// sfs then stays null, which OnDestroy checks before removing the listener.
        /// </summary>
        void Awake() {
            if (Scripts.Network.ConnectionManager.IsInitialized) {
                sfs = Scripts.Network.ConnectionManager.Connection;
            } else {
                AutoFade.LoadLevel("Login");
                return;
            }

            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }

        void OnDestroy() {
            if (sfs != null) {
                sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            }
        }

        /// <summary>
        /// Every history item registers its own listener, so each reply reaches all of them. Only a
        /// successful GET_HISTORY_DETAIL whose phienID equals this item's is shown.
        /// </summary>
        void ResponseReceived(BaseEvent evt) {
            string cmd = (string)evt.Params["cmd"];
            var pars = (SFSObject)evt.Params["params"];
            if (cmd == "GET_HISTORY_DETAIL") {
                bool status = pars.GetBool ("status");
                if (status == true) {
                    int _phienID = pars.GetInt ("phienID");
                    if (phienID == _phienID) {
                        ShowResult (pars);
                    }
                }
            }
        }

        public void Init (int _phienID, string _thoiGian, string _ketQua) {
            phienID = _phienID;
            thoiGian = _thoiGian;
            // The first three characters of _ketQua are read as digits: "253" gives 2, 5 and 3, a
            // score of 10 and the DongXuNgua sprite. char.GetNumericValue returns -1 for a
            // non-digit.
            ketQua = new List<int> { (int)char.GetNumericValue(_ketQua[0]), (int)char.GetNumericValue(_ketQua[1]), (int)char.GetNumericValue(_ketQua[2])};

            int score = ketQua [0] + ketQua [1] + ketQua [2];
            if (score <= 10) {
                GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/XocDia/DongXuNgua");
            }
            else {
                GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/XocDia/DongXuSap");
            }

            xiuCuocList = new List<DatCuoc> ();
            taiCuocList = new List<DatCuoc> ();

            // Clearing isLoaded makes the next click ask the server again for this round.
            isLoaded = false;
        }

        public void ViewDetail_OnClick() {
            if (!isLoaded) {
                ISFSObject pars = SFSObject.NewInstance();
                pars.PutInt ("phienID", phienID);

                SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
                sfs.Send (new ExtensionRequest ("GET_HISTORY_DETAIL", pars, sfs.LastJoinedRoom));

                Waiting.Start();
            }
            else {
                ShowResult();
            }
        }

        /// <summary>
        /// Parsed bets are appended to the existing lists, and the server key refundCash fills the
        /// refunCash field.
        /// </summary>
        public void ShowResult(ISFSObject pars) {
            var xiuBetList = pars.GetSFSArray ("xiuBetList");
            for (int i = 0; i < xiuBetList.Count; i++) {
                var cuoc = xiuBetList.GetSFSObject (i);
                DatCuoc _cuoc = new DatCuoc ();
                _cuoc.kieuCuoc = (CuocType)cuoc.GetInt ("kieuCuoc");
                _cuoc.thoiGian = cuoc.GetUtfString ("thoiGian");
                _cuoc.displayName = cuoc.GetUtfString ("displayName");
                _cuoc.betCash = cuoc.GetDouble ("betCash");
                _cuoc.refunCash = cuoc.GetDouble ("refundCash");
                xiuCuocList.Add (_cuoc);
            }

            var taiBetList = pars.GetSFSArray ("taiBetList");
            for (int i = 0; i < taiBetList.Count; i++) {
                var cuoc = taiBetList.GetSFSObject (i);
                DatCuoc _cuoc = new DatCuoc ();
                _cuoc.kieuCuoc = (CuocType)cuoc.GetInt ("kieuCuoc");
                _cuoc.thoiGian = cuoc.GetUtfString ("thoiGian");
                _cuoc.displayName = cuoc.GetUtfString ("displayName");
                _cuoc.betCash = cuoc.GetDouble ("betCash");
                _cuoc.refunCash = cuoc.GetDouble ("refundCash");
                taiCuocList.Add (_cuoc);
            }

            isLoaded = true;

            ShowResult ();
        }

        public void ShowResult() {
            HistoryDetailManager manager = GameObject.FindGameObjectWithTag ("HistoryDetailManager").GetComponent<HistoryDetailManager> ();
            manager.Show (this);
        }
    }
}

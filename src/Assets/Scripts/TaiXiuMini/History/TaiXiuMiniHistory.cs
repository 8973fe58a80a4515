/*
 * A Unity component for one entry in a history list: Init decodes a three-digit result string and
 * picks a sprite from the dice sum. Clicking it asks the server for that round's bets once, then
 * caches them. Awake registers a listener on the shared connection, and every instance hears every
 * extension response, so each one filters by its own phienID. Once parsed, the cached data is
 * handed to the HistoryDetailManager given in Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Syrevia.TaiXiuMini
{
    public class TaiXiuMiniHistory : MonoBehaviour
    {
        private SmartFox sfs;
        private HistoryDetailManager historyDetail;
        public int phienID;
        public string thoiGian;
        public List<int> ketQua;
        public List<DatCuoc> xiuCuocList;
        public List<DatCuoc> taiCuocList;
        private bool isLoaded;

        public TaiXiuMiniHistory()
        {
        }
        void Awake()
        {
            // If the connection is not initialized, sfs stays null and no listener is registered,
            // so this instance never receives detail replies.
            if (ConnectionManager.IsInitialized)
                sfs = ConnectionManager.Connection;
            else
                return;
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }
        private void ResponseReceived(BaseEvent evt)
        {
            string cmd = (string)evt.Params["cmd"];
            SFSObject param = (SFSObject)evt.Params["params"];

            if (cmd == "TAIXIU_HISTORY_DETAIL")
            {
                if (param.GetBool("status"))
                {
                    int pID = param.GetInt("phienID");
                    // Every history entry gets every reply, so only the entry whose round matches
                    // parses it.
                    if (phienID == pID)
                        ShowResult(param);
                }
            }
        }
        public void Init(int _phienID, string _thoiGian, string _ketQua, HistoryDetailManager hdm)
        {
            phienID = _phienID;
            thoiGian = _thoiGian;
            historyDetail = hdm;
            // Reads the first three characters as digits. For example, "346" becomes [3,4,6] with
            // a sum of 13. The string needs at least three characters.
            ketQua = new List<int>() { (int)Char.GetNumericValue(_ketQua[0]), (int)Char.GetNumericValue(_ketQua[1]), (int)Char.GetNumericValue(_ketQua[2]) };
            int s = ketQua[0] + ketQua[1] + ketQua[2];
            // A sum of 10 or less, for example 1+2+3=6, picks DongXuNgua; 11 or more picks
            // DongXuSap.
            if (s <= 10)
                GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/XocDia/DongXuNgua");
            else
                GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/XocDia/DongXuSap");

            xiuCuocList = new List<DatCuoc>();
            taiCuocList = new List<DatCuoc>();
            // Cleared so the first click fetches fresh data.
            isLoaded = false;
        }
        public void ViewDetail_OnClick()
        {
            // Only the first click sends a request. Later clicks reuse the cached lists.
            if (!isLoaded)
            {
                ISFSObject outData = SFSObject.NewInstance();
                outData.PutInt("phienID", phienID);
                SmartFox sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("TAIXIU_HISTORY_DETAIL", outData));
                Waiting.Start();
            }
            else
                ShowResult();
        }
        /// <summary>
        /// Appends both arrays to the lists and sets isLoaded. A second reply for the same round
        /// would add duplicate entries.
        /// </summary>
        public void ShowResult(ISFSObject pars)
        {
            ISFSArray xiuBetList = pars.GetSFSArray("xiuBetList");
            for (int i = 0; i < xiuBetList.Count; i++)
            {
                ISFSObject bet = xiuBetList.GetSFSObject(i);
                DatCuoc dc = new DatCuoc();
                dc.kieuCuoc = (CuocType)bet.GetInt("kieuCuoc");
                dc.thoiGian = bet.GetUtfString("thoiGian");
                dc.displayName = bet.GetUtfString("displayName");
                dc.betCash = bet.GetDouble("betCash");
                // The wire key "refundCash" fills the field named refunCash.
                dc.refunCash = bet.GetDouble("refundCash");
                xiuCuocList.Add(dc);
            }

            ISFSArray taiBetList = pars.GetSFSArray("taiBetList");
            for (int i = 0; i < taiBetList.Count; i++)
            {
                ISFSObject bet = taiBetList.GetSFSObject(i);
                DatCuoc dc = new DatCuoc();
                dc.kieuCuoc = (CuocType)bet.GetInt("kieuCuoc");
                dc.thoiGian = bet.GetUtfString("thoiGian");
                dc.displayName = bet.GetUtfString("displayName");
                dc.betCash = bet.GetDouble("betCash");
                dc.refunCash = bet.GetDouble("refundCash");
                taiCuocList.Add(dc);
            }
            isLoaded = true;

            ShowResult();
        }
        public void ShowResult()
        {
            // Passes this instance, whose public fields hold the decoded result and both bet
            // lists.
            historyDetail.Show(this);
        }
    }
}

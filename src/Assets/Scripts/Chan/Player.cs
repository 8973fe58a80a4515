/*
 * Holds one seat's state at a Chan table: seat index, several lists of card numbers, a
 * contribution amount and a status message, on top of the identity fields that come from
 * BasePlayer. CopyPlayerInfo first resets the round state through ClearGameInfo and then copies
 * identity fields from another Player, so the copy always starts with empty card lists. LeaveRoom
 * returns the seat to the unassigned Index of -1.
 */
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Syrevia.Chan
{
    public class Player : BasePlayer
    {

        /// <summary>
        /// -1 marks a seat with no player; LeaveRoom sets it back to this value.
        /// </summary>
        public int Index = -1;
        public int StatusCode;
        public Image progressTimer;
        public Text txtMessage;
        public GameObject[] CardHolderBackground;
        public List<int> CardInHand = new List<int>();
        public List<int> CardLeft = new List<int>();
        public List<int> CardChiu = new List<int>();
        public List<int> CardRight = new List<int>();
        public List<int> CardThrow = new List<int>();
        public List<int> CardReject = new List<int>();
        public bool LoiDuoiNoc;
        public double TienGa;
        public bool IsLeave = false;
        public List<CardHistory> ListCardHistory = new List<CardHistory>();
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }


        public void SetPlayerExtraInfo(int playerIndex, double ga)
        {
            Index = playerIndex;
            TienGa = ga;
        }


        public void CopyPlayerInfo(Player copy)
        {
            // Runs before the copy, so the IsReady it sets to false is then overwritten by the
            // copied value, and all six card lists end up empty.
            ClearGameInfo();
            UserID = copy.UserID;
            Index = copy.Index;
            UserName = copy.UserName;
            UserCash = copy.UserCash;
            TienGa = copy.TienGa;
            UserAvatar = copy.UserAvatar;
            UserVip = copy.UserVip;
            UserStar = copy.UserStar;
            IsReady = copy.IsReady;
            IsLeave = false;

            DisplayName = copy.DisplayName;
        }
        /// <summary>
        /// Resets round state only: identity fields, Index, TienGa and ListCardHistory are left as
        /// they are. txtMessage must be assigned, or this throws.
        /// </summary>
        public void ClearGameInfo()
        {
            IsReady = false;
            CardLeft.Clear();
            CardChiu.Clear();
            CardRight.Clear();
            CardInHand.Clear();
            CardThrow.Clear();
            CardReject.Clear();
            LoiDuoiNoc = false;
            txtMessage.text = string.Empty;
            txtMessage.gameObject.SetActive(false);

        }
        public void LeaveRoom()
        {
            // Leave is called only while the seat is active, but the field resets below run in
            // either case.
            if (IsActive())
            {
                Leave();
            }
            Index = -1;
            UserID = string.Empty;
            TienGa = 0;
            LoiDuoiNoc = false;

        }

        public void SetMessage(string msg)
        {
            txtMessage.text = msg;
            // A null or empty message hides the text object, so SetMessage(string.Empty) clears
            // the message.
            txtMessage.gameObject.SetActive(!string.IsNullOrEmpty(msg));
        }




        public void ShowWin(string msg)
        {
            ShowAffect(msg, PlayerAffectType.WIN);
        }

        public void ShowLose(string msg)
        {
            ShowAffect(msg, PlayerAffectType.LOSE);
        }
    }
}

/*
 * Click handlers for the TaLa table buttons. Each handler finds its target object by tag at click
 * time. The game-action handlers read the local player, always _players[0], from GameManager. They
 * check the chosen cards locally using each Card's _wasSeleted flag, with a card number n found at
 * _cards[n - 1]. When the check passes they send a SmartFoxServer extension request to the last
 * joined room. The actual move is left to the server; the client only hides or keeps buttons and
 * shows a modal when a local check fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Scripts.Network;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Util;
using System.Linq;
using Sfs2X.Entities.Variables;
using UnityEngine.SceneManagement;

namespace Syrevia.TaLa
{
    public class ButtonManager : MonoBehaviour
    {
        public void Back_OnClick()
        {
            // The lookup runs on every click; if no object carries the GameManager tag,
            // GetComponent on the null result throws.
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _gameManager.PlayerLeaveRoom();
        }
        public void Camera_OnClick()
        {
            CaptureScreen cs = GameObject.FindGameObjectWithTag("CaptureDialog").GetComponent<CaptureScreen>();
            // The timestamp only goes down to the second, so two captures in the same second get
            // the same file name.
            cs.filename = string.Format("TaLa_{0}.png", DateTime.Now.ToString("yyyyMMddHHmmss"));
            cs.Show();
        }

        public void NapTien_OnClick()
        {
            QuickSMS.Show();
        }

        public void Chat_OnClick()
        {
            ChatManager _cm = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            _cm.Show();
        }

        public void Setting_OnClick()
        {
            SettingDialog sd = GameObject.FindGameObjectWithTag("SettingControl").GetComponent<SettingDialog>();
            sd.Show();
        }

        public void Ready_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // The button is hidden at once, and the request carries the opposite of the current
            // IsReady, so pressing while ready asks to become not ready.
            _gameManager._btnReady.gameObject.SetActive(false);
            ISFSObject obj = SFSObject.NewInstance();
            obj.PutBool("isReady", !_gameManager._players[0].IsReady);

            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_READY", obj, sfs.LastJoinedRoom));
        }

        public void XepBai_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _gameManager.AutoCardSort();
        }

        public void DanhBai_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // indexToThrow ends up as the last selected position; it is used only after the checks
            // below prove exactly one card is selected.
            int indexToThrow = -1;
            int countSelected = 0;

            for (int i = 0; i < _gameManager._players[0].CardInHand.Count; i++)
            {
                int no = _gameManager._players[0].CardInHand[i];
                // Card numbers are 1-based: card 1 lives at _cards[0].
                Card card = _gameManager._cards[no - 1].GetComponent<Card>();

                if (card._wasSeleted == true)
                {
                    indexToThrow = i;
                    countSelected++;
                }
            }

            if (countSelected <= 0)
            {
                _gameManager.ShowModal("Chưa chọn lá bài để đánh");
                return;
            }

            if (countSelected > 1)
            {
                _gameManager.ShowModal("Chỉ được chọn 1 lá bài để đánh");
                return;
            }

            int cardNumber = _gameManager._players[0].CardInHand[indexToThrow];
            Card _card = _gameManager._cards[cardNumber - 1].GetComponent<Card>();

            // CanThrowCard results -1 and -2 each show their own refusal and stop; any other value
            // hides the throw, send and lay-down buttons and sends the card.
            if (_card._wasSeleted == true)
            {
                if (_gameManager.CanThrowCard(cardNumber) == -1)
                {
                    _gameManager.ShowModal("Không thể đánh lá bài này do là phỏm với lá bài đã ăn");
                    return;
                }
                else if (_gameManager.CanThrowCard(cardNumber) == -2)
                {
                    _gameManager.ShowModal("Bạn phải hạ phỏm tương ứng với cây ăn đã");
                    return;
                }
                else
                {
                    _gameManager._btnDanhBai.SetActive(false);
                    _gameManager._btnGuiBai.SetActive(false);
                    _gameManager._btnHaBai.SetActive(false);
                }

                ISFSObject obj = SFSObject.NewInstance();
                obj.PutInt("cardInAction", cardNumber);

                var sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("PLAYER_THROW_CARD", obj, sfs.LastJoinedRoom));
            }
        }

        public void AnBai_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _gameManager._btnAnBai.SetActive(false);
            _gameManager._btnBocBai.SetActive(false);

            // The previous player is taken to sit at index _totalPlayer - 1, e.g. 3 at a
            // four-player table, and the last card in their CardThrow is the one eaten.
            int preIndex = _gameManager._totalPlayer - 1;
            int cardNumber = _gameManager._players[preIndex].CardThrow[_gameManager._players[preIndex].CardThrow.Count - 1];
            // The eaten card is also stored in _cardInAction before the request is sent.
            _gameManager._cardInAction = cardNumber;

            ISFSObject obj = SFSObject.NewInstance();
            obj.PutInt("cardInAction", cardNumber);

            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_EAT_CARD", obj, sfs.LastJoinedRoom));
        }

        public void BocBai_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _gameManager._btnAnBai.SetActive(false);
            _gameManager._btnBocBai.SetActive(false);

            ISFSObject obj = SFSObject.NewInstance();

            var sfs = ConnectionManager.Connection;
            // The draw request carries an empty payload; the client does not choose the card.
            sfs.Send(new ExtensionRequest("PLAYER_ADD_CARD", obj, sfs.LastJoinedRoom));
        }

        public void HaBai_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // Collects every selected hand card, in hand order, as the cards to lay down.
            List<int> listCard = new List<int>();

            for (int i = 0; i < _gameManager._players[0].CardInHand.Count; i++)
            {
                int no = _gameManager._players[0].CardInHand[i];
                Card card = _gameManager._cards[no - 1].GetComponent<Card>();

                if (card._wasSeleted == true)
                {
                    listCard.Add(no);
                }

            }

            // Bỏ các cây đã ăn nằm trong phỏm đã hạ
            List<int> listSetCardEat = new List<int>(_gameManager._players[0].CardEat);

            // Works on a copy of CardEat, so the player's own list is not changed.
            for (int i = 0; i < listSetCardEat.Count; i++)
            {
                bool _isRemove = false;

                for (int j = 0; j < _gameManager._players[0].CardFlip.Count; j++)
                {
                    if (_gameManager._players[0].CardFlip[j].Contains(listSetCardEat[i]))
                    {
                        _isRemove = true;
                        break;
                    }
                }

                if (_isRemove)
                {
                    listSetCardEat.RemoveAt(i);
                    // Stepping i back makes the element that shifted into slot i get checked too
                    // instead of being skipped.
                    i -= 1;
                }
            }
            // Kết thúc

            List<CardSort> csList = _gameManager.XepCacPhom(listCard, listSetCardEat);

            // Test phỏm cuối cùng có xếp động mà không xếp tĩnh không
            int lastIndex = csList.Count - 1;

            // The lay-down counts as valid only when the last arrangement from XepCacPhom has
            // empty Ca and Le lists and at least one Phom, i.e. every selected card landed in some
            // phom.
            if (csList[lastIndex].Ca.Count == 0 &&
                csList[lastIndex].Le.Count == 0 &&
                csList[lastIndex].Phom.Count > 0)
            {
                List<List<int>> _phom = new List<List<int>>(csList[lastIndex].Phom);
                // Each phom becomes one SFSObject holding its cards as the int array cardFlipPhom,
                // and all of them go in one cardFlip array.
                ISFSArray arr = new SFSArray();
                for (int i = 0; i < _phom.Count; i++)
                {
                    ISFSObject obj1 = new SFSObject();
                    obj1.PutIntArray("cardFlipPhom", _phom[i].ToArray());
                    arr.AddSFSObject(obj1);
                }

                ISFSObject obj = SFSObject.NewInstance();
                obj.PutSFSArray("cardFlip", arr);

                var sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("PLAYER_FLIP_CARD", obj, sfs.LastJoinedRoom));
            }
            else
            {
                _gameManager.ShowModal("Phỏm bạn chọn không hợp lệ");
            }
        }

        public void GuiBai_OnClick()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            // Sending is allowed only on the player's own turn, after at least one phom is laid
            // down, and when exactly three cards have been thrown.
            if (_gameManager._noPlayer != _gameManager._curNoPlayer ||
                _gameManager._players[0].CardFlip.Count == 0 ||
                _gameManager._players[0].CardThrow.Count != 3)
            {
                _gameManager.ShowModal("Lựa chọn của bạn không hợp lệ!!!");
                return;
            }

            List<int> listCard = new List<int>();

            for (int i = 0; i < _gameManager._players[0].CardInHand.Count; i++)
            {
                int no = _gameManager._players[0].CardInHand[i];
                Card card = _gameManager._cards[no - 1].GetComponent<Card>();

                if (card._wasSeleted == true)
                {
                    // A result of -1 or -2 aborts the whole action; 0 queues the card; any other
                    // value leaves the card out without a message.
                    int _isCanSend = _gameManager.CanSendCard(no);

                    if (_isCanSend == -1)
                    {
                        _gameManager.ShowModal("Lá bài bạn chọn nằm trong phỏm với lá bài đã ăn!!!");
                        return;
                    }
                    else if (_isCanSend == -2)
                    {
                        _gameManager.ShowModal("Bạn chưa được phép gửi bài");
                        return;
                    }
                    else if (_isCanSend == 0)
                    {
                        listCard.Add(no);
                    }
                }
            }

            // Giải thuật mới về gửi bài
            List<CardSend> csList = _gameManager.GuiBaiNew(listCard);

            // Sending is all-or-nothing: if GuiBaiNew places fewer cards than were queued, nothing
            // is sent; with nothing queued both counts are 0 and an empty cardSend array still
            // goes out.
            if (csList.Count == listCard.Count)
            {
                ISFSArray arr = new SFSArray();
                for (int i = 0; i < csList.Count; i++)
                {
                    ISFSObject obj1 = new SFSObject();
                    obj1.PutInt("cardToSend", csList[i].CardToSend);
                    obj1.PutInt("sendToNoPlayer", csList[i].SendToNoPlayer);
                    obj1.PutInt("indexOfPhom", csList[i].IndexOfPhom);
                    arr.AddSFSObject(obj1);
                }

                ISFSObject obj = SFSObject.NewInstance();
                obj.PutSFSArray("cardSend", arr);

                var sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("PLAYER_SEND_CARD", obj, sfs.LastJoinedRoom));
            }
            else
            {
                _gameManager.ShowModal("Lá bài bạn chọn không hợp lệ");
            }
        }

        #region MyTest Button

        public void MakeException_OnClick()
        {
            
        }

        #endregion
    }
}

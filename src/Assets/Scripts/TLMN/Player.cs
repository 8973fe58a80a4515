/*
 * A table seat built on BasePlayer that holds the hand's card numbers, a seat number and the
 * confirm and pass flags. Setting BoLuot shows or hides the pass icon and dims the avatar's child
 * "Image" to half alpha while passed. SetPlayerExtraInfo takes the server's confirm and pass flags
 * only when IsReady, otherwise forces both false, and in every case wipes the round display
 * through ClearGameInfo. Leave sets the seat number to -1 and clears the same state before base
 * Leave runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.TLMN
{
    public class Player : BasePlayer
    {
        public Image imgBoLuot;
        public GameObject cardBack;
        public Image progressTimer;
        public List<int> CardInHand = new List<int>();
        public int NoPlayer = 0;
        public bool IsConfirm = false;
        private bool _boLuot = false;

        public bool BoLuot
        {
            get
            {
                return _boLuot;
            }

            set
            {
                _boLuot = value;
                // Color is a struct, so only this copy's alpha changes until it is assigned back
                // to the child image at the end of the setter.
                Color alpha = imgAvatar.transform.Find("Image").GetComponent<Image>().color;

                if (value)
                {
                    imgBoLuot.gameObject.SetActive(true);
                    alpha.a = 0.5f;
                }
                else
                {
                    imgBoLuot.gameObject.SetActive(false);
                    alpha.a = 1f;
                }
                imgAvatar.transform.Find("Image").GetComponent<Image>().color = alpha;
            }
        }

        public void SetPlayerExtraInfo(int noPlayer, bool isConfirm, bool boLuot)
        {
            NoPlayer = noPlayer;
            // A seat that is not ready never keeps server confirm or pass flags, so a passed look
            // cannot stay on an idle seat.
            if (IsReady)
            {
                IsConfirm = isConfirm;
                BoLuot = boLuot;
                
            }
            else
            {
                IsConfirm = false;
                BoLuot = false;
            }
            
            ClearGameInfo();
        }

        public void ClearGameInfo()
        {
            // A new list is assigned rather than the old one cleared, so any earlier reference to
            // the previous list still sees its old cards.
            CardInHand = new List<int>();
            progressTimer.fillAmount = 0;
            cardBack.SetActive(false);
        }

        public override void Leave()
        {
            NoPlayer = -1;
            IsConfirm = false;
            ClearGameInfo();
            base.Leave();
        }
    }
}

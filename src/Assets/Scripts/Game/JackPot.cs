/*
 * Runs the jackpot panel over a SmartFox connection. Awake subscribes to extension responses and
 * requests JACK_POT_INFO, and ResponseReceived sends the info, join and award replies to JP_Info,
 * JP_Join and JP_Award. Those handlers share the jpCash total, whose setter animates the amount on
 * screen, and the state of btnThamGia, which is disabled once the local user has joined and
 * enabled again after an award. Show and Hide scale the first child of ThamGiaPanel in and out,
 * and Tab_Change switches between LuatChoi and LichSu by scaling them.
 */
#region

using System;
using System.Collections;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Scripts.Network;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Syrevia
{
    public class JackPot : MonoBehaviour
    {
        /// <summary>
        /// JP_Info shows this when the reply's status flag is true and hides it when the flag is
        /// false.
        /// </summary>
        public GameObject goHuVang;
        public Text txtTotalCash;
        public Image imgTotalCash;
        /// <summary>
        /// Its first child is the dialog that Show and Hide scale and that Close_OnClick hit-tests.
        /// </summary>
        public GameObject ThamGiaPanel;
        public GameObject LuatChoiPanel;
        public GameObject LichSuPanel;
        public Button btnThamGia;
        public Button tabLuatChoi;
        public Button tabLichSu;
        public Text txtLuatChoi;
        public ScrollRect luatChoiScroll;
        /// <summary>
        /// Rows go under its first child; JP_Info appends them and JP_Award inserts each new one at
        /// the top.
        /// </summary>
        public ScrollRect historyScroll;
        public GameObject AwardPanel;
        public Text txtAward;
        public Image imgAward;


        private SmartFox sfs;
        /// <summary>
        /// Last total given to jpCash, used as the starting value of the next count animation.
        /// </summary>
        private double _jpCash;

        private double jpCash
        {
            get { return _jpCash; }
            // Stops any count still running so two coroutines never write txtTotalCash at once.
            // The new one counts from the old _jpCash to the new value over 1 s; the old value is
            // read before it is overwritten.
            set
            {
                if (_jpCashCoroutine != null)
                {
                    StopCoroutine(_jpCashCoroutine);
                }
                _jpCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtTotalCash, _jpCash, value, 1f));
                _jpCash = value;
            }
        }

        /// <summary>
        /// Handle of the running count animation, kept so the next assignment to jpCash can stop
        /// it.
        /// </summary>
        private Coroutine _jpCashCoroutine;

        /// <summary>
        /// Without an initialized connection nothing is registered or requested, and sfs stays
        /// null; OnDestroy checks for that.
        /// </summary>
        void Awake()
        {
            if (!ConnectionManager.IsInitialized) return;

            sfs = ConnectionManager.Connection;
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            ISFSObject p = new SFSObject();
            sfs.Send(new ExtensionRequest("JACK_POT_INFO", p));
        }

        /// <summary>
        /// Unregisters only if Awake registered, so a destroyed panel stops receiving responses.
        /// </summary>
        void OnDestroy()
        {
            if (sfs != null)
            {
                sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            }
        }

        /// <summary>
        /// Receives every extension response on the connection, not only jackpot ones. Commands
        /// other than the three cases fall through with no effect, though the log line still reads
        /// their status flag.
        /// </summary>
        private void ResponseReceived(BaseEvent evt)
        {
            string cmd = (string)evt.Params["cmd"];
            ISFSObject p = (SFSObject)evt.Params["params"];
            Debug.Log("ResponseReceived: " + cmd + " - status:" + (p.GetBool("status")));
            switch (cmd)
            {
                case "JACK_POT_INFO":
                    JP_Info(p);
                    break;
                case "JACK_POT_JOIN":
                    JP_Join(p);
                    break;
                case "JACK_POT_AWARD":
                    JP_Award(p);
                    break;
            }
            
        }

        public void Open_OnClick()
        {
            StartCoroutine(Show());
        }

        /// <summary>
        /// Hides only when the pointer is outside the dialog. GetWorldCorners puts the bottom-left
        /// corner at index 0 and the top-right at index 2, so a click on the surrounding area
        /// closes the panel and a click inside the dialog is ignored.
        /// </summary>
        public void Close_OnClick()
        {
            RectTransform panelRect = ThamGiaPanel.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 mousePos = Input.mousePosition;
            Vector3[] v = new Vector3[4];
            panelRect.GetWorldCorners(v);
            if (mousePos.x < v[0].x || mousePos.x > v[2].x || mousePos.y < v[0].y || mousePos.y > v[2].y)
            {
                StartCoroutine(Hide());
            }
            
        }

        /// <summary>
        /// Index 0 activates the LuatChoi tab sprite and index 1 the LichSu one; any other index
        /// leaves both inactive and moves no panel.
        /// </summary>
        public void Tab_Change(int index)
        {
            tabLuatChoi.image.sprite = index == 0
                ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active")
                : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
            tabLichSu.image.sprite = index == 1
                ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active")
                : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");

            // Each call passes the panel's own local position, so only the scale differs:
            // Vector3.one shows a panel and (0,1,1) flattens it to zero width. The shown panel is
            // then scrolled back to its top.
            if (index == 0)
            {
                StartCoroutine(Commons.MoveObjectToLocalPos(LuatChoiPanel.transform.gameObject, LuatChoiPanel.transform.localPosition, Vector3.one, 0.3f));
                StartCoroutine(Commons.MoveObjectToLocalPos(LichSuPanel.transform.gameObject, LichSuPanel.transform.localPosition, new Vector3(0, 1, 1), 0.3f));
                luatChoiScroll.ScrollToTop();
            }
            else if (index == 1)
            {
                StartCoroutine(Commons.MoveObjectToLocalPos(LuatChoiPanel.transform.gameObject, LuatChoiPanel.transform.localPosition, new Vector3(0, 1, 1), 0.3f));
                StartCoroutine(Commons.MoveObjectToLocalPos(LichSuPanel.transform.gameObject, LichSuPanel.transform.localPosition, Vector3.one, 0.3f));
                historyScroll.ScrollToTop();
            }
        }

        /// <summary>
        /// Same switch as Tab_Change, but it waits for the shown panel's animation to finish before
        /// scrolling it to the top.
        /// </summary>
        private IEnumerator tab_Change(int index)
        {
            tabLuatChoi.image.sprite = index == 0
                ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active")
                : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
            tabLichSu.image.sprite = index == 1
                ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active")
                : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");

            if (index == 0)
            {
                StartCoroutine(Commons.MoveObjectToLocalPos(LichSuPanel.transform.gameObject, LichSuPanel.transform.localPosition, new Vector3(0,1,1), 0.3f));
                yield return StartCoroutine(Commons.MoveObjectToLocalPos(LuatChoiPanel.transform.gameObject, LuatChoiPanel.transform.localPosition, Vector3.one, 0.3f));
                luatChoiScroll.ScrollToTop();
            }
            else if (index == 1)
            {
                StartCoroutine(Commons.MoveObjectToLocalPos(LuatChoiPanel.transform.gameObject, LuatChoiPanel.transform.localPosition, new Vector3(0, 1, 1), 0.3f));
                yield return StartCoroutine(Commons.MoveObjectToLocalPos(LichSuPanel.transform.gameObject, LichSuPanel.transform.localPosition, Vector3.one, 0.3f));
                historyScroll.ScrollToTop();
            }
        }

        /// <summary>
        /// Sends the request only; the interface changes when JP_Join handles the reply.
        /// </summary>
        public void ThamGia_OnClick()
        {
            ISFSObject p = new SFSObject();
            sfs.Send(new ExtensionRequest("JACK_POT_JOIN", p));
        }

        #region JackPot

        /// <summary>
        /// Fills the panel from the info reply: visibility, rules text, total, currency icon, join
        /// button state and history rows, and then resets to the first tab.
        /// </summary>
        public void JP_Info(ISFSObject pars)
        {
            if (!pars.GetBool("status"))
            {
                goHuVang.SetActive(false);
                return;
            }
            goHuVang.SetActive(true);
            string currencyCode = pars.GetUtfString("currencyCode");
            txtLuatChoi.text = pars.GetUtfString("title");
            jpCash = pars.GetDouble("totalCash");
            // Any code other than KMK, an empty one included, gets the Silling icon.
            if (currencyCode.Equals("KMK"))
            {
                imgTotalCash.sprite = Resources.Load<Sprite>("Sprites/Coins/Krao");
            }
            else
            {
                imgTotalCash.sprite = Resources.Load<Sprite>("Sprites/Coins/Silling");
            }

            bool isJoined = pars.GetBool("isJoined");
            if (isJoined)
            {
                btnThamGia.interactable = false;
            }
            else
            {
                btnThamGia.interactable = true;
            }

            ISFSArray historyList = pars.GetSFSArray("historyList");
            for (int i = 0; i < historyList.Size(); i++)
            {
                ISFSObject item = historyList.GetSFSObject(i);
                var objPrefabs = (GameObject)Instantiate(Resources.Load("Prefaps/JackPot/JackPotItem"));
                JackPotItem jackPotItem = objPrefabs.GetComponent<JackPotItem>();
                jackPotItem.SetInfo(item);
                // SetParent keeps the world scale by default, so the local scale is reset to one
                // after reparenting.
                jackPotItem.transform.SetParent(historyScroll.transform.GetChild(0));
                jackPotItem.transform.localScale = Vector3.one;
            }

            // Pads the list to five rows with blanks. For example, two history entries add three
            // empty rows, and five or more add none.
            for (int i = historyList.Size(); i < 5; i++)
            {
                var objPrefabs = (GameObject)Instantiate(Resources.Load("Prefaps/JackPot/JackPotItem"));
                JackPotItem jackPotItem = objPrefabs.GetComponent<JackPotItem>();
                jackPotItem.SetInfoEmpty();
                jackPotItem.transform.SetParent(historyScroll.transform.GetChild(0));
                jackPotItem.transform.localScale = Vector3.one;
            }

            Tab_Change(0);
        }

        /// <summary>
        /// Enables the panel with its dialog at zero scale and grows it to full size over 0.3 s.
        /// One frame later it resets to the first tab.
        /// </summary>
        IEnumerator Show()
        {
            ThamGiaPanel.SetActive(true);
            ThamGiaPanel.transform.GetChild(0).localScale = Vector3.zero;
            StartCoroutine(Commons.MoveObjectToLocalPos(ThamGiaPanel.transform.GetChild(0).gameObject, ThamGiaPanel.transform.GetChild(0).localPosition, Vector3.one, 0.3f));
            yield return null;

            Tab_Change(0);
        }

        /// <summary>
        /// Shrinks the dialog over 0.3 s and waits 0.4 s, so the panel is deactivated only after
        /// the shrink has finished.
        /// </summary>
        IEnumerator Hide()
        {
            ThamGiaPanel.transform.GetChild(0).localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToLocalPos(ThamGiaPanel.transform.GetChild(0).gameObject, ThamGiaPanel.transform.GetChild(0).localPosition, Vector3.zero, 0.3f));
            yield return new WaitForSeconds(0.4f);

            ThamGiaPanel.SetActive(false);
        }

        /// <summary>
        /// A failed join is ignored. A successful one updates the total for everyone. Only when the
        /// reply names the local user (case-insensitive) does it close the dialog, show the message
        /// and lock the join button.
        /// </summary>
        void JP_Join(ISFSObject pars)
        {
            if (!pars.GetBool("status"))
            {
                return;
            }
            string userName = pars.GetUtfString("userName");
            Debug.Log("userName:" + userName);
            if (sfs.MySelf.Name.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                StartCoroutine(Hide());
                ModalPanel.Instance().Show(pars.GetUtfString("message"));
                btnThamGia.interactable = false;
            }
            // Runs for every successful join, not only the local user's, so every open panel
            // follows the growing total.
            jpCash = pars.GetDouble("totalCash");
        }

        /// <summary>
        /// Clears the pot, lets everyone join again and records the winner at the top of the
        /// history. The reply is passed to SetInfo, so it carries the same keys as a history entry.
        /// </summary>
        void JP_Award(ISFSObject pars)
        {
            if (!pars.GetBool("status"))
            {
                return;
            }

            jpCash = 0;
            btnThamGia.interactable = true;

            var objPrefabs = (GameObject)Instantiate(Resources.Load("Prefaps/JackPot/JackPotItem"));
            JackPotItem jackPotItem = objPrefabs.GetComponent<JackPotItem>();
            jackPotItem.SetInfo(pars);
            jackPotItem.transform.SetParent(historyScroll.transform.GetChild(0));
            jackPotItem.transform.localScale = Vector3.one;
            // Moves the new row above all older rows and the blank padding rows.
            jackPotItem.transform.SetAsFirstSibling();

            string message = pars.GetUtfString("message");
            string userName = pars.GetUtfString("userName");
            // This name check is ordinal and case-sensitive, unlike the one in JP_Join. The winner
            // gets the animated award panel and everyone else gets a plain message.
            if (userName.Equals(sfs.MySelf.Name))
            {
                StartCoroutine(ShowAwardEffect(message));
            }
            else
            {
                StartCoroutine(Commons.ShowMessage(message));
            }
        }

        /// <summary>
        /// Grows AwardPanel and spins imgAward for 3 seconds, then shrinks it. The spin is one
        /// degree per frame, so its speed depends on frame rate: at 60 fps it turns about 180
        /// degrees.
        /// </summary>
        IEnumerator ShowAwardEffect(string msg)
        {
            txtAward.text = msg;
            StartCoroutine(Commons.MoveObjectToLocalPos(AwardPanel, AwardPanel.transform.localPosition, Vector3.one, 0.3f));
            float timeCount = 0;
            while (timeCount < 3)
            {
                imgAward.GetComponent<Transform>().Rotate(0, 0, -1);
                timeCount += Time.deltaTime;
                yield return null;
            }

            StartCoroutine(Commons.MoveObjectToLocalPos(AwardPanel, AwardPanel.transform.localPosition, Vector3.zero, 0.3f));
        }

        #endregion
    }
}

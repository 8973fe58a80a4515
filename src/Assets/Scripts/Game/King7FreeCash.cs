/*
 * Drives the free-cash screens: it asks the game server, over the shared SmartFox connection, for
 * reward config and a gift list, fills reward labels and gift-code buttons from the replies, and
 * lets the player redeem codes, share or invite through the Facebook SDK, and claim daily-login
 * bonuses. Every server reply comes in through one EXTENSION_RESPONSE listener registered in
 * Awake, which dispatches by command name, while requests go out through
 * ConnectionManager.SendRequest. Panels open and close through a shared pair of scale animations.
 * The pending-gift count drives a pulsing coroutine on the free-cash button that winds down once
 * the count reaches zero.
 */
using Syrevia.Game;

using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class King7FreeCash : MonoBehaviour {

        /// <summary>
        /// Pulsed by _freeCashEffect while gifts are pending.
        /// </summary>
        public GameObject btnFreeCash;
        public GameObject freeSilingPanel;
        /// <summary>
        /// Its world corners bound the area where a pointer does not close the panel in
        /// FreeSiling_Hide.
        /// </summary>
        public RectTransform freeSilingContentList;
        public GameObject fbInvitePanel;
        public RectTransform fbFriendsListPanel;
        public GameObject giftCodePanel;
        /// <summary>
        /// Parent of the gift-code buttons; each child is named after its gift code, which
        /// GetGiftCode_Success uses to find and remove it, and its rectangle is the keep-open area
        /// for GiftCode_Hide.
        /// </summary>
        public RectTransform giftCodeContentList;
        public GameObject panelGiftCodeInput, panelGiftCodeList;
        public InputField txtGiftCode;
        public Button btnTabGiftCodeInput, btnTabGiftCodes;
        public GameObject LoginDailyPanel;
        public Button btnLoginDaily1day, btnLoginDaily3day, btnLoginDaily7day, btnLoginDaily15day, btnLoginDaily30day;
        public ScrollRect scrollLoginDaily;

        public Text txtCashFBInvite, txtCashFBShare, txtCashFBLike, txtCashStoreRate;
        public Text txtLoginDaily1day, txtLoginDaily3day, txtLoginDaily7day, txtLoginDaily15day, txtLoginDaily30day;
        private SmartFox sfs;
        /// <summary>
        /// Index-aligned with facebookFriendsList: element i is the row built for friend i, a
        /// pairing that FBFrienndsChangeState and LoadFbAvatar depend on.
        /// </summary>
        List<GameObject> facebookFriendsListObj;
        List<FacebookFriendItem> facebookFriendsList;
        /// <summary>
        /// Parallel lists filled by BindConfig: the value at index i belongs to the key at index i.
        /// </summary>
        List<string> configKeyList, configValueList;
        int _totalGiftCanReceive;
        /// <summary>
        /// Assigning the count also starts the button pulse, but only the first time; once
        /// cFreeCash holds a handle, later assignments just update the backing field, which the
        /// running loop rereads each cycle.
        /// </summary>
        int totalGiftCanReceive
        {
            get { return _totalGiftCanReceive; }
            set {
                _totalGiftCanReceive = value;
                if (cFreeCash == null)
                {
                    cFreeCash = StartCoroutine(_freeCashEffect());
                }
            }
        }
        /// <summary>
        /// Handle of the pulse coroutine; a non-null value marks that it has been started.
        /// </summary>
        Coroutine cFreeCash;

        /// <summary>
        /// Registers the response listener before sending GET_CONFIG and RECEIVE_GIFT_LIST so both
        /// replies are caught, then either initializes the Facebook SDK with FBInitCallback and
        /// OnHideUnity or, if it is already initialized, logs an app activation.
        /// </summary>
        void Awake()
        {
            // Without an initialized connection all setup is skipped, so sfs stays null and no
            // server requests go out.
            if (!Scripts.Network.ConnectionManager.IsInitialized) return;
            sfs = Scripts.Network.ConnectionManager.Connection;

            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            GetConfig();
            GetGiftList();
            if (!Facebook.Unity.FB.IsInitialized)
            {
                // Initialize the Facebook SDK
                Facebook.Unity.FB.Init(FBInitCallback, OnHideUnity);
            }
            else
            {
                // Already initialized, signal an app activation App Event
                Facebook.Unity.FB.ActivateApp();
            }
        }

        /// <summary>
        /// Detaches the listener from the shared connection so later replies no longer reach this
        /// object; the null check covers the case where Awake returned early.
        /// </summary>
        void OnDestroy()
        {
            if (sfs != null) sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }

        /// <summary>
        /// Receives every extension reply on the connection, including commands this class never
        /// sends, which fall to the default branch. The waiting indicator is stopped for any reply.
        /// A false status ends handling: only a failed RECEIVE_GIFT_CODE shows the server message,
        /// and other failures are dropped without notice.
        /// </summary>
        void ResponseReceived(BaseEvent evt)
        {
            Waiting.Stop();
            // Expects cmd as a string and params as an SFSObject; any other type throws on the
            // cast.
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            if (!pars.GetBool("status"))
            {
                if (cmd == "RECEIVE_GIFT_CODE") ModalPanel.Instance().Show(pars.GetUtfString("message"));
                return;
            }
            switch (cmd)
            {
                case "GET_CONFIG":
                    {
                        BindConfig(pars);
                        break;
                    }
                case "RECEIVE_GIFT_LIST":
                    {
                        BindGiftList(pars);
                        break;
                    }
                case "RECEIVE_GIFT_CODE":
                    {
                        GetGiftCode_Success(pars);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        public void BtnFBInvite_Click()
        {
            // Feature flags from GameUserData gate each Facebook action; when a flag is off, a
            // fixed notice appears instead.
            if (!GameUserData.IsFBInviteEnable())
            {
                ModalPanel.Instance().Show("Chức năng này sẽ phát hành trong phiên bản sau!");
                return;
            }
            FBInvite_Show();
        }

        public void BtnFBShare_Click()
        {
            if (!GameUserData.IsFBShareEnable())
            {
                ModalPanel.Instance().Show("Chức năng này sẽ phát hành trong phiên bản sau!");
                return;
            }

            // Share text is the player's DisplayName user variable followed by the configured
            // invite message; FBShareLinkCallBack rewards only a completed post.
            Facebook.Unity.FB.ShareLink(new Uri(GameUserData.GetFBShareLink()), "King 7", sfs.MySelf.GetVariable("DisplayName").GetStringValue() + GameUserData.GetFBInviteMessage(), new Uri(GameUserData.GetFBIcon()), FBShareLinkCallBack);
        }

        public void BtnFBLike_Click()
        {
            if (!GameUserData.IsFBLikeEnable())
            {
                ModalPanel.Instance().Show("Chức năng này sẽ phát hành trong phiên bản sau!");
                return;
            }
        }

        public void BtnRateApp_Click()
        {
            Application.OpenURL(GameConfig.ANDROID_URL);
        }

        public void BtnChiaSeLink_Click()
        {
            ModalPanel.Instance().Show("Đã copy link chia sẻ vào clipboard");
            GUIUtility.systemCopyBuffer = GameUserData.GetFBShareLink();
        }

        public void BtnGiftCode_Click()
        {
            if (!GameUserData.IsMenuFreeGiftEnable())
            {
                ModalPanel.Instance().Show("Chức năng này sẽ phát hành trong phiên bản sau!");
                return;
            }
            GiftCode_Show();
        }

        #region API Client

        // Config
        void GetConfig()
        {
            // Requests only the FREE_CASH config group; BindConfig checks the echoed message so
            // replies for other groups are ignored.
            ISFSObject pars = new SFSObject();
            pars.PutUtfString("configGroupKey", "FREE_CASH");
            ConnectionManager.SendRequest("GET_CONFIG", pars);
        }

        /// <summary>
        /// GET_CONFIG replies sent for any group on this connection arrive here, so the message
        /// must equal FREE_CASH before the key and value arrays are read. Both arrays are copied
        /// into index-aligned lists, then each reward label is filled through GetConfigValue.
        /// </summary>
        void BindConfig(SFSObject pars)
        {
            string msg = pars.GetUtfString("message");
            if (!msg.Equals("FREE_CASH"))
            {
                return;
            }
            configKeyList = new List<string>(pars.GetUtfStringArray("arrConfigKey"));
            configValueList = new List<string>(pars.GetUtfStringArray("arrConfigValue"));

            txtCashFBInvite.text = string.Format("{0}", GetConfigValue("FB_INVITE"));
            txtCashFBShare.text = string.Format("{0}", GetConfigValue("FB_SHARE"));
            txtCashFBLike.text = string.Format("{0}", GetConfigValue("FB_LIKE"));
            txtCashStoreRate.text = string.Format("{0}", GetConfigValue("RATE_APP"));
            // Daily-login labels append the Siling unit, while the Facebook and rating labels show
            // the bare number.
            txtLoginDaily1day.text = string.Format("{0} Siling", GetConfigValue("DAILY"));
            txtLoginDaily3day.text = string.Format("{0} Siling", GetConfigValue("DAILY_3DAYS"));
            txtLoginDaily7day.text = string.Format("{0} Siling", GetConfigValue("DAILY_7DAYS"));
            txtLoginDaily15day.text = string.Format("{0} Siling", GetConfigValue("DAILY_15DAYS"));
            txtLoginDaily30day.text = string.Format("{0} Siling", GetConfigValue("DAILY_30DAYS"));

        }

        private string GetConfigValue(string key)
        {
            int index = configKeyList.IndexOf(key);
            if (index < 0) return string.Empty;
            double v = Convert.ToDouble(configValueList[index]);
            return Commons.GetFriendlyNumber(v);
        }

        /// <summary>
        /// Asks the server to grant a promotion, with promoCount giving how many actions earned it,
        /// such as the number of invited friends. A successful GET_PROMOTION reply reaches the
        /// default branch of ResponseReceived.
        /// </summary>
        public void GetPromotion(string promoCode, int promoCount)
        {
            ISFSObject pars = new SFSObject();
            pars.PutUtfString("promotionCode", promoCode);
            pars.PutInt("promotionCount", promoCount);
            ConnectionManager.SendRequest("GET_PROMOTION", pars);
        }

        /// <summary>
        /// Sends the code exactly as given; btnGiftCodeInput_Click trims typed input first. A
        /// success reply is routed to GetGiftCode_Success, and a failure shows the server message.
        /// </summary>
        public void GetGiftCode(string giftCode)
        {
            ISFSObject pars = new SFSObject();
            pars.PutUtfString("giftCode", giftCode);
            ConnectionManager.SendRequest("RECEIVE_GIFT_CODE", pars);
        }

        /// <summary>
        /// Shows the server message, removes the gift button whose name equals the returned code,
        /// lowers the pending count and clears the input field. A hand-typed code with no matching
        /// button leaves the count unchanged.
        /// </summary>
        public void GetGiftCode_Success(ISFSObject pars)
        {
            ModalPanel.Instance().Show(pars.GetUtfString("message"));
            string giftCode = pars.GetUtfString("giftCode");

            Transform trs = giftCodeContentList.transform.FindChild(giftCode);
            if (trs != null)
            {
                Destroy(trs.gameObject);
                // Going through the property keeps the pulse loop in step; at zero the loop ends
                // after its current step.
                totalGiftCanReceive--;
            }
            txtGiftCode.text = string.Empty;
        }

        /// <summary>
        /// Sends the request and at once destroys the current gift buttons, walking from the last
        /// child to the first, so the list stays empty until BindGiftList rebuilds it from the
        /// reply.
        /// </summary>
        public void GetGiftList()
        {
            ISFSObject pars = new SFSObject();
            ConnectionManager.SendRequest("RECEIVE_GIFT_LIST", pars);

            for (int i = giftCodeContentList.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(giftCodeContentList.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Builds one button per giftList entry from the BtnGiftCode prefab, naming each after its
        /// gift code so GetGiftCode_Success can find it later, then sets the pending count to the
        /// entry count, which also starts the pulse if it has not run yet. An empty list sets the
        /// count to zero.
        /// </summary>
        public void BindGiftList(SFSObject pars)
        {
            ISFSArray giftList = pars.GetSFSArray("giftList");

            for (int i = 0; i < giftList.Count; i++)
            {
                ISFSObject sfsItem = giftList.GetSFSObject(i);

                GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/GiftCode/BtnGiftCode"));
                g.name = sfsItem.GetUtfString("giftCode");

                GiftEntity gift = g.GetComponent<GiftEntity>();
                gift.txtTitle.text = sfsItem.GetUtfString("title");
                gift.txtExpiredDate.text = "Hết hạn: " + sfsItem.GetUtfString("expiredDate");

                string currencyCode = sfsItem.GetUtfString("currencyCode");

                // KMK and KMS each select a coin sprite; any other currency code keeps the
                // prefab's default sprite.
                if ("KMK".Equals(currencyCode))
                {
                    gift.imgCoin.sprite = Resources.Load<Sprite>("Sprites/Coins/Krao");
                }
                else if ("KMS".Equals(currencyCode))
                {
                    gift.imgCoin.sprite = Resources.Load<Sprite>("Sprites/Coins/Silling");
                }
                gift.txtCash.text = Commons.GetFriendlyNumber(sfsItem.GetDouble("cash"));

                Button _button = g.GetComponent<Button>();
                // sfsItem is declared inside the loop, so each closure captures its own entry and
                // each button redeems its own code.
                _button.onClick.AddListener(delegate ()
                {
                    GetGiftCode(sfsItem.GetUtfString("giftCode"));
                });
                g.transform.SetParent(giftCodeContentList.transform);
                // SetParent keeps the world transform by default, which can change the local scale
                // under a scaled parent, so the scale is reset to one afterwards.
                g.transform.localScale = new Vector3(1, 1);
            }
            totalGiftCanReceive = giftList.Count;
        }

        #endregion
        #region Show-Hide Panel
        public void FreeSiling_Show()
        {
            _show(freeSilingPanel);
        }

        public void FreeSiling_Close()
        {
            StartCoroutine(_hide(freeSilingPanel));
        }

        /// <summary>
        /// Closes the panel only when the pointer lies outside the content rectangle.
        /// GetWorldCorners puts bottom-left at index 0 and top-right at index 2, giving a plain
        /// bounds test; with corners spanning x 100 to 500, a pointer at x 50 is outside and the
        /// panel closes. The test treats world corners as screen pixels, which holds for a
        /// screen-space overlay canvas.
        /// </summary>
        public void FreeSiling_Hide()
        {
            Vector2 pointerPosition = Input.mousePosition;
            Vector3[] corners = new Vector3[4];
            freeSilingContentList.GetComponent<RectTransform>().GetWorldCorners(corners);
            if (pointerPosition.x < corners[0].x || pointerPosition.x > corners[2].x || pointerPosition.y < corners[0].y || pointerPosition.y > corners[2].y)
            {
                StartCoroutine(_hide(freeSilingPanel));
            }
        }

        /// <summary>
        /// A logged-in user goes straight to the friend list; otherwise a login asking for profile,
        /// email and friends permissions starts, and AuthCallBack continues to LoadFBFriends on
        /// success.
        /// </summary>
        public void FBInvite_Show()
        {
            if (Facebook.Unity.FB.IsLoggedIn)
            {
                LoadFBFriends();
            }
            else
            {
                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                Facebook.Unity.FB.LogInWithReadPermissions(perms, AuthCallBack);
            }
        }

        public void FBInvite_Hide()
        {
            StartCoroutine(_hide(fbInvitePanel));
        }

        public void GiftCode_Show()
        {
            _show(giftCodePanel);
            // The panel always opens on the code-entry tab.
            BtnTabGiftCodeClick(0);
        }

        /// <summary>
        /// Index 0 shows the code-entry panel and 1 the gift list; each tab's first Image found on
        /// it or its children gets the active sprite only for its own index. Any other index hides
        /// both panels and shows both tabs inactive.
        /// </summary>
        public void BtnTabGiftCodeClick(int index)
        {
            panelGiftCodeInput.SetActive(index == 0);
            panelGiftCodeList.SetActive(index == 1);

            btnTabGiftCodeInput.GetComponentInChildren<Image>().sprite = index == 0 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
            btnTabGiftCodes.GetComponentInChildren<Image>().sprite = index == 1 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");
        }

        /// <summary>
        /// Same outside-the-content test as FreeSiling_Hide, using the gift-code list rectangle.
        /// </summary>
        public void GiftCode_Hide()
        {
            Vector2 pointerPosition = Input.mousePosition;
            Vector3[] corners = new Vector3[4];
            giftCodeContentList.GetComponent<RectTransform>().GetWorldCorners(corners);
            if (pointerPosition.x < corners[0].x || pointerPosition.x > corners[2].x || pointerPosition.y < corners[0].y || pointerPosition.y > corners[2].y)
            {
                StartCoroutine(_hide(giftCodePanel));
            }
        }

        /// <summary>
        /// Empty input falls through to the outside-pointer test, so the panel closes only if the
        /// pointer is off the content; otherwise the trimmed code is sent and the panel closes
        /// without waiting for the reply.
        /// </summary>
        public void btnGiftCodeInput_Click()
        {
            if (string.IsNullOrEmpty(txtGiftCode.text))
            {
                GiftCode_Hide();
                return;
            }
            GetGiftCode(txtGiftCode.text.Trim());
            StartCoroutine(_hide(giftCodePanel));
        }

        #endregion
        #region Login Daily
        /// <summary>
        /// Does nothing until GameUserData reports the app review finished. Every day button is
        /// first made inactive except the 1-day one; a bonus count of exactly 3, 7, 15 or 30 then
        /// moves the active sprite and interactivity from the 1-day button to the matching one, and
        /// any other count keeps the 1-day button active. For example, a count of 7 leaves only the
        /// 7-day button clickable.
        /// </summary>
        public void LoginDaily_Show()
        {
            if (!GameUserData.IsAppReviewFinished()) return;

            LoginDailyPanel.SetActive(true);
            btnLoginDaily1day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-active");
            btnLoginDaily3day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
            btnLoginDaily7day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
            btnLoginDaily15day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
            btnLoginDaily30day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");

            btnLoginDaily1day.interactable = true;
            btnLoginDaily3day.interactable = false;
            btnLoginDaily7day.interactable = false;
            btnLoginDaily15day.interactable = false;
            btnLoginDaily30day.interactable = false;

            if (GameUserData.GetBonusLoginCount() == 3)
            {
                btnLoginDaily1day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
                btnLoginDaily3day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-active");

                btnLoginDaily1day.interactable = false;
                btnLoginDaily3day.interactable = true;
            }
            else if (GameUserData.GetBonusLoginCount() == 7)
            {
                btnLoginDaily1day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
                btnLoginDaily7day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-active");

                btnLoginDaily1day.interactable = false;
                btnLoginDaily7day.interactable = true;
            }
            else if (GameUserData.GetBonusLoginCount() == 15)
            {
                btnLoginDaily1day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
                btnLoginDaily15day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-active");

                btnLoginDaily1day.interactable = false;
                btnLoginDaily15day.interactable = true;
            }
            else if (GameUserData.GetBonusLoginCount() == 30)
            {
                btnLoginDaily1day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-deactive");
                btnLoginDaily30day.image.sprite = Resources.Load<Sprite>("Sprites/Background/ppup-bnus-active");

                btnLoginDaily1day.interactable = false;
                btnLoginDaily30day.interactable = true;
            }
            // A count of 30 also calls ScrollToRight on the button strip.
            if (GameUserData.GetBonusLoginCount() == 30)
            {
                scrollLoginDaily.ScrollToRight();
            }

            // The login-daily counter is zeroed before the panel animates in.
            GameUserData.SetLoginDailyCount(0);
            _show(LoginDailyPanel);

        }

        public void LoginDaily_Hide()
        {
            StartCoroutine(_hide(LoginDailyPanel));
        }
        #endregion
        /// <summary>
        /// Activates the panel and moves it last among its siblings so it draws above them, then
        /// sets child 0's scale to zero and starts Commons.MoveObjectToPos on it from its current
        /// position with target Vector3.one over 0.3 seconds. Every panel passed here must keep its
        /// content as child 0.
        /// </summary>
        void _show(GameObject panel)
        {
            panel.SetActive(true);
            panel.transform.SetAsLastSibling();
            GameObject _panelContent = panel.transform.GetChild(0).gameObject;
            _panelContent.transform.localScale = Vector3.zero;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent, _panelContent.transform.position, Vector3.one, .3f, true));
        }

        /// <summary>
        /// Reverse of _show, with target Vector3.zero; it waits 0.4 seconds, longer than the
        /// 0.3-second animation, before deactivating the panel so the animation can finish first.
        /// Callers must run it through StartCoroutine, since calling it directly does nothing.
        /// </summary>
        IEnumerator _hide(GameObject panel)
        {
            GameObject _panelContent = panel.transform.GetChild(0).gameObject;
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent, _panelContent.transform.position, Vector3.zero, .3f, true));
            yield return new WaitForSeconds(0.4f);
            panel.SetActive(false);
        }

        #region Facebook

        // Facebook
        private void FBInitCallback()
        {
            // Logs app activation only once initialization has actually succeeded.
            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.ActivateApp();
            }
        }

        /// <summary>
        /// An error shows its message; a completed share with a post id requests the FB_SHARE
        /// promotion with count 1; a cancel, or success without a post id, grants nothing. The
        /// waiting indicator stops in every case.
        /// </summary>
        void FBShareLinkCallBack(Facebook.Unity.IShareResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                ModalPanel.Instance().Show("Có lỗi xảy ra khi chia sẻ Facebook: " + result.Error);
            }
            else if (!result.Cancelled)
            {
                if (!string.IsNullOrEmpty(result.PostId))
                {
                    GetPromotion(PromotionCode.FB_SHARE, 1);
                }
            }
            Waiting.Stop();
        }

        /// <summary>
        /// Collects ids of friends still selected, all of whom start selected, and opens the
        /// Facebook request dialog with the player's DisplayName plus the invite message. On
        /// success the to field of the raw JSON is stripped of quotes and split on commas, and the
        /// piece count becomes the FB_INVITE promotion count: a to value listing three ids gives 3.
        /// </summary>
        public void FBSendRequest()
        {
            List<string> receiver = new List<string>();
            for (int i = 0; i < facebookFriendsList.Count; i++)
            {
                if (facebookFriendsList[i].selected)
                {
                    receiver.Add(facebookFriendsList[i].id);
                }
            }
            Facebook.Unity.FB.AppRequest(sfs.MySelf.GetVariable("DisplayName").GetStringValue() + GameUserData.GetFBInviteMessage(),
                receiver,
                null,
                null,
                null, // maxRecipients
                "Syrevia",
                GameUserData.GetFBInviteTitle(),
                (Facebook.Unity.IAppRequestResult result) =>
                {
                    Debug.Log(result.RawResult);
                    // A cancelled dialog grants nothing and shows no notice.
                    if (result.Cancelled)
                    {
                    }
                    else if (string.IsNullOrEmpty(result.Error))
                    {
                        JSONObject json = new JSONObject(result.RawResult);
                        if (json.HasField("to")) {
                            string[] to =json["to"].ToString().Replace("\"", string.Empty).Split(',');
                            if (to.Length > 0) {
                                GetPromotion(PromotionCode.FB_INVITE, to.Length);
                            }
                        }
                    }
                    else
                    {
                        ModalPanel.Instance().Show("Có lỗi!!!");
                    }
                });
        }

        void InitCallback()
        {
            if (Facebook.Unity.FB.IsInitialized)
            {
                // Signal an app activation App Event
                Facebook.Unity.FB.ActivateApp();
            }
        }

        /// <summary>
        /// Passed to FB.Init in Awake; a time scale of 0 also halts scaled-time waits such as the
        /// WaitForSeconds in _hide until the game is shown again.
        /// </summary>
        private void OnHideUnity(bool isGameShown)
        {
            if (!isGameShown)
            {
                // Pause the game - we will need to hide
                Time.timeScale = 0;
            }
            else
            {
                // Resume the game - we're getting focus again
                Time.timeScale = 1;
            }
        }

        /// <summary>
        /// An error shows a login failure; a result that was not cancelled opens the friend list
        /// only if the SDK now reports a login, otherwise showing a similar failure notice; a
        /// cancel shows nothing. The waiting indicator stops in all cases.
        /// </summary>
        void AuthCallBack(Facebook.Unity.IResult result)
        {
            if (result.Error != null)
            {
                Debug.Log("result.Error " + result.Error.ToString());
                ModalPanel.Instance().Show("Đăng nhập facebook thất bại. Vui lòng thử lại!", "Lỗi đăng nhập");
            }
            else if (!result.Cancelled)
            {
                if (Facebook.Unity.FB.IsLoggedIn)
                {
                    LoadFBFriends();
                }
                else
                {
                    ModalPanel.Instance().Show("Đăng nhập facebook thất bại. Vui lòng thử lại!!", "Lỗi đăng nhập");
                }
            }
            Waiting.Stop();
        }

        /// <summary>
        /// Opens the invite panel at once; its rows fill in when the Graph API reply reaches
        /// FacebookInviteFriendsCallback.
        /// </summary>
        void LoadFBFriends()
        {
            _show(fbInvitePanel);
            GetFacebookInviteFriends();
        }

        void GetFacebookInviteFriends()
        {
            // Queries the invitable_friends edge asking for id, name and an 80 by 80 picture; the
            // callback reads id, name and picture.data.url from each entry.
            Facebook.Unity.FB.API("me/invitable_friends?id,name,picture.width(80).height(80)", Facebook.Unity.HttpMethod.GET, FacebookInviteFriendsCallback);
        }

        /// <summary>
        /// Clears the old rows and the row list before parsing, so repeated opens do not duplicate
        /// rows. On success each entry under data becomes a selected FacebookFriendItem whose click
        /// event toggles that friend by id; a prefab row is then built per item in the same order,
        /// keeping indices aligned, and its avatar download starts. An error shows a login failure.
        /// </summary>
        void FacebookInviteFriendsCallback(Facebook.Unity.IResult result)
        {
            foreach (Transform child in fbFriendsListPanel.transform)
            {
                Destroy(child.gameObject);
            }

            facebookFriendsListObj = new List<GameObject>();

            if (result.Error == null)
            {
                var dict = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>;

                List<object> lstFriends = new List<object>();

                facebookFriendsList = new List<FacebookFriendItem>();

                // A missing data key leaves facebookFriendsList empty, so no rows are built.
                if (Facebook.Unity.Utilities.TryGetValue(dict, "data", out lstFriends))
                {
                    if (lstFriends.Count > 0)
                    {
                        for (int i = 0; i < lstFriends.Count; i++)
                        {
                            // Each entry is expected to carry picture.data.url as nested
                            // dictionaries.
                            Dictionary<string, object> dict_item = (Dictionary<string, object>)lstFriends[i];

                            Dictionary<string, object> pic = (Dictionary<string, object>)dict_item["picture"];
                            Dictionary<string, object> data = (Dictionary<string, object>)pic["data"];

                            FacebookFriendItem item = new FacebookFriendItem();
                            item.id = (string)dict_item["id"];
                            item.name = (string)dict_item["name"];
                            item.url = (string)data["url"];
                            item.selected = true;
                            item.inviteClick = new Button.ButtonClickedEvent();
                            // item is declared inside the loop, so each lambda toggles its own
                            // friend id.
                            item.inviteClick.AddListener(() => FBFrienndsChangeState(item.id));
                            facebookFriendsList.Add(item);
                        }
                    }
                }

                for (int i = 0; i < facebookFriendsList.Count; i++)
                {
                    GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/btnFacebookFriends"));

                    FBFriendEntity _entity = g.GetComponent<FBFriendEntity>();
                    _entity.id = facebookFriendsList[i].id;
                    _entity.frname.text = facebookFriendsList[i].name;
                    _entity.button = g.GetComponent<Button>();
                    // Replacing onClick instead of adding to it makes the row raise only the
                    // toggle event built above.
                    _entity.button.onClick = facebookFriendsList[i].inviteClick;

                    // btn_ok marks a selected friend, matching selected = true;
                    // FBFrienndsChangeState swaps it with btn_cancel.
                    _entity.check.image.sprite = Resources.Load<Sprite>("Sprites/Button/btn_ok");
                    g.transform.SetParent(fbFriendsListPanel.transform);
                    g.transform.localScale = new Vector3(1f, 1f, 0f);

                    facebookFriendsListObj.Add(g);
                    // The row index is passed so the downloaded avatar lands on the matching row.
                    StartCoroutine(LoadFbAvatar(i, facebookFriendsList[i].url));
                }

            }
            else
            {
                ModalPanel.Instance().Show("Đăng nhập facebook thất bại. Vui lòng thử lại!!!", "Lỗi đăng nhập");
            }
        }

        /// <summary>
        /// Flips the selected flag of each item with the given id and updates the check sprite on
        /// the row at the same index, relying on the two lists staying index-aligned.
        /// </summary>
        public void FBFrienndsChangeState(string id)
        {
            Debug.Log("FBFrienndsChangeState " + id);
            for (int i = 0; i < facebookFriendsList.Count; i++)
            {
                if (facebookFriendsList[i].id == id)
                {
                    facebookFriendsList[i].selected = !facebookFriendsList[i].selected;
                    FBFriendEntity _entity = facebookFriendsListObj[i].GetComponent<FBFriendEntity>();
                    _entity.check.image.sprite = Resources.Load<Sprite>(facebookFriendsList[i].selected ? "Sprites/Button/btn_ok" : "Sprites/Button/btn_cancel");
                }
            }
        }

        /// <summary>
        /// Downloads the avatar with WWW and applies it only if the index is still within the
        /// friend list and the row at that index still exists; the sprite's pivot is its
        /// bottom-left corner.
        /// </summary>
        IEnumerator LoadFbAvatar(int index, string url)
        {
            using (WWW www = new WWW(url))
            {
                yield return www;

                if (facebookFriendsList.Count > index && facebookFriendsListObj[index] != null)
                {
                    FBFriendEntity gEntity = facebookFriendsListObj[index].GetComponent<FBFriendEntity>();
                    Texture2D texture = www.texture;
                    gEntity.avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                }
            }
        }
        #endregion
        #region App Effect

        /// <summary>
        /// Pulses the free-cash button while the count is positive, alternating 0.5-second steps
        /// toward 1.2 and back toward Vector3.one and awaiting each step before the next. When the
        /// count reaches zero the loop ends after its current step, and a final step toward
        /// Vector3.one settles the button.
        /// </summary>
        IEnumerator _freeCashEffect()
        {
            bool isScaleUp = true;
            GameObject g = btnFreeCash.gameObject;
            // Rereads the backing field each cycle, so decrements in GetGiftCode_Success or a new
            // BindGiftList count take effect without restarting; a count of zero at start skips
            // the loop.
            while (_totalGiftCanReceive > 0)
            {
                if (isScaleUp)
                {
                    yield return Commons.MoveObjectToLocalPos(g,g.transform.localPosition,new Vector3(1.2f, 1.2f, 1.2f), .5f, true);
                    isScaleUp = false;
                }
                else
                {
                    yield return Commons.MoveObjectToLocalPos(g, g.transform.localPosition, Vector3.one, .5f, true);
                    isScaleUp = true;
                }
            }
            yield return Commons.MoveObjectToLocalPos(g, g.transform.localPosition, Vector3.one, .5f, true);
        }
        #endregion
    }
}

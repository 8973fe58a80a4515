/*
 * Shows a leaderboard popup driven by SmartFox extension requests. Awake subscribes OnResponse and
 * asks for GET_GAME_TYPES, and BindGameTypes then adds one tab button per returned game type after
 * the three fixed tab buttons. ChangeTab_Click (also reached through ChangeTab with an empty zone
 * name) records currentZoneName, highlights the chosen tab, rebuilds the sub-tab row with BindRank
 * or BindTuocVi, and calls GetLeaderBoard. GetLeaderBoard clears the visible rows and either
 * rebinds a response cached in dicTop or sends GET_LEADER_BOARD; OnResponse caches each reply and
 * fills rows with BindLeaderBoard or BindLeaderBoardInGame. Show and Hide animate the first child
 * of PanelHolder in and out.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.Game
{

    /// <summary>
    /// Serializable record of a numbered entry with a name, avatar, VIP name, win count and star
    /// value.
    /// </summary>
    [Serializable]
    public class XepHangItem
    {
        public int no;
        public string name;
        public string avatar;
        public string vipname;
        public int win;
        public double star;
    }

    /// <summary>
    /// Describes one tab or sub-tab button: name is its label, zone_name is either a game type ID
    /// from the server (BindGameTypes) or a leaderboard type key (BindRank, BindTuocVi), and
    /// loadLeaderBoard is the event that becomes the button's onClick.
    /// </summary>
    [Serializable]
    public class XepHangGameTypeItem
    {
        /// <summary>
        /// Tab number compared in ChangeTab_Click; game types from the server get 4 onward, while
        /// sub-tab items leave it at 0.
        /// </summary>
        public int index;
        public string name;
        public string zone_name;
        public Button.ButtonClickedEvent loadLeaderBoard;
    }

    /// <summary>
    /// One row built by BindLeaderBoard; stt is the 1-based position in the server's arrays, and
    /// amtK, amtS and star decide which widgets the row keeps visible.
    /// </summary>
    [Serializable]
    public class XepHangUser
    {
        public string username;
        public string vipName;
        public double amtK;
        public double amtS;
        public double star;
        public string avatar;
        public int stt;
    }

    public class King7XepHang : MonoBehaviour
    {
        /// <summary>
        /// These three buttons match tab indexes 1, 2 and 3 in ChangeTab_Click; each needs at least
        /// two Image components in its hierarchy, because the second one found is used as the
        /// highlight.
        /// </summary>
        public Button btnDaiGia;
        public Button btnThanTai;
        public Button btnDanhVong;
        public Button btnRank1;
        public Button btnRank2;
        public Button btnRank3;
        public Button btnRank4;

        /// <summary>
        /// Its first child is the content that ShowFinished and Hide scale, and ClosePanelTrigger
        /// measures a rectangle three levels below it.
        /// </summary>
        public GameObject PanelHolder;
        public GameObject PanelRankHolder;

        /// <summary>
        /// Parent of the leaderboard rows; GetLeaderBoard destroys all of its children before each
        /// load.
        /// </summary>
        public RectTransform transformUserList;
        public RectTransform transformBtnGameType;
        /// <summary>
        /// Parent of the sub-tab buttons, emptied and refilled by BindRank and BindTuocVi.
        /// </summary>
        public RectTransform transformRank;
        public GameObject btnRankEntity;
        public GameObject btnGameTypeEntity;
        public int selectedIndex;

        public GameObject userEntity;

        /// <summary>
        /// Game-type buttons in creation order; ChangeTab_Click highlights entry i when the tab
        /// index equals i + 4.
        /// </summary>
        public List<Button> lstButtonGameTypes;

        public List<XepHangGameTypeItem> lstGameTypes;
        public List<XepHangGameTypeItem> lstRank;
        public List<XepHangUser> lstUsers;
        /// <summary>
        /// Sub-tab button objects in creation order; highlighting addresses them by position, so
        /// BindRank must have filled four or BindTuocVi two before GetLeaderBoard or
        /// LoadLeaderboardStar/Vip run.
        /// </summary>
        public List<GameObject> lstRankType;

        public GameObject leaderboardItem;
        public List<LeaderboardGameItem> lstLeaderboardItem;
        /// <summary>
        /// Game type of the active tab; empty means the general boards. It forms part of the dicTop
        /// key and is sent as game_type.
        /// </summary>
        public string currentZoneName = string.Empty;
        /// <summary>
        /// Leaderboard responses keyed as "type|game", e.g. "day|" for the general day board, so
        /// revisiting a tab reuses the stored data instead of requesting again.
        /// </summary>
        private Dictionary<string, ISFSObject> dicTop = new Dictionary<string, ISFSObject>();

        SmartFox sfs;
        MenuDialog menuDialog;

        /// <summary>
        /// Without an initialized connection the scene switches to Login and returns before
        /// subscribing or sending; otherwise the listener is added before GET_GAME_TYPES is sent so
        /// the reply is not missed.
        /// </summary>
        void Awake()
        {
            if (Scripts.Network.ConnectionManager.IsInitialized)
            {
                sfs = Scripts.Network.ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
            Scripts.Network.ConnectionManager.SendRequest("GET_GAME_TYPES", SFSObject.NewInstance());
        }

        void Start()
        {
        }

        void FixedUpdate()
        {
            // ProcessEvents dispatches queued SmartFox events, so OnResponse runs here on Unity's
            // main thread where it may touch scene objects.
            if (sfs != null)
            {
                sfs.ProcessEvents();
            }
        }

        void OnDestroy()
        {
            // Unsubscribing stops callbacks into a destroyed component; sfs stays null when Awake
            // redirected to Login.
            if (sfs != null) sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
        }

        void OnResponse(BaseEvent evt)
        {
            // Called for every extension response, including commands this class does not handle,
            // so the waiting indicator started by GetLeaderBoard is dismissed.
            Waiting.Stop();
            string cmd = evt.Params["cmd"] as string;
            Sfs2X.Entities.Data.ISFSObject pms = evt.Params["params"] as Sfs2X.Entities.Data.SFSObject;

            if (cmd == "GET_GAME_TYPES")
            {
                BindGameTypes(pms);
            }
            else if (cmd == "GET_LEADER_BOARD")
            {
                string lbType = pms.GetUtfString("leaderboardType");
                string lbGame = pms.GetUtfString("leaderboardGame");
                // Built like the lookup key in GetLeaderBoard; when the server returns the
                // requested type and game, a later GetLeaderBoard with the same sub-tab and
                // currentZoneName finds this entry.
                string key = lbType + "|" + lbGame;
                dicTop.Add(key, pms);
                // A non-empty game selects the per-game layout with win and total counts; an empty
                // one selects the general layout.
                if (lbGame != string.Empty)
                {
                    BindLeaderBoardInGame(pms);
                }
                else
                {
                    BindLeaderBoard(pms);
                }
            }
            else if (cmd == "USER_JOIN_ROOM")
            {
                // On a successful join every listener, OnResponse included, is removed so this
                // popup handles nothing further, the connection is stored back in
                // ConnectionManager, and the table scene for the current zone is loaded.
                if (pms.GetBool("status"))
                {
                    sfs.RemoveAllEventListeners();
                    Scripts.Network.ConnectionManager.Connection = sfs;
                    Syrevia.Utility.Util.LoadTableGame(sfs.CurrentZone);
                }
            }
        }

        void OnConnectionLost(BaseEvent evt)
        {
            // Drops every listener before returning to the Login scene.
            sfs.RemoveAllEventListeners();
            AutoFade.LoadLevel("Login");
        }

        public void BindGameTypes(Sfs2X.Entities.Data.ISFSObject pms)
        {
            // SetParent appends as the last sibling, so re-parenting the three fixed buttons first
            // places them ahead of the game-type buttons added below. The name and ID arrays are
            // read in parallel by the same index.
            btnDaiGia.transform.SetParent(transformBtnGameType);
            btnDaiGia.transform.localScale = new Vector3(1f, 1f, 0f);

            btnThanTai.transform.SetParent(transformBtnGameType);
            btnThanTai.transform.localScale = new Vector3(1f, 1f, 0f);

            btnDanhVong.transform.SetParent(transformBtnGameType);
            btnDanhVong.transform.localScale = new Vector3(1f, 1f, 0f);

            string[] gameTypeName = pms.GetUtfStringArray("gameTypeName");
            string[] gameTypeID = pms.GetUtfStringArray("gameTypeID");
            for (int i = 0; i < gameTypeName.Length; i++)
            {
                XepHangGameTypeItem gItem = new XepHangGameTypeItem();
                // Example: the first returned type (i = 0) gets index 4, which ChangeTab_Click
                // matches to lstButtonGameTypes[0] when that list started empty.
                gItem.index = i + 4;//First 3 item button is default type,
                gItem.name = gameTypeName[i].ToUpper();
                gItem.zone_name = gameTypeID[i];
                gItem.loadLeaderBoard = new Button.ButtonClickedEvent();
                // gItem is declared inside the loop body, so each listener captures its own item
                // rather than the last one.
                gItem.loadLeaderBoard.AddListener(() => { ChangeTab_Click(gItem.index, gItem.zone_name); });
                lstGameTypes.Add(gItem);
            }

            // Walks the whole lstGameTypes, so any items already in the list also get a button.
            foreach (XepHangGameTypeItem gItem in lstGameTypes)
            {
                GameObject buttonObj = GameObject.Instantiate(btnGameTypeEntity);
                Button button = buttonObj.GetComponent<Button>();
                button.GetComponentInChildren<Text>().text = gItem.name;
                // The colour of the first Image is copied with alpha set to 0 and applied to the
                // second Image, so each new button starts unhighlighted.
                UnityEngine.Color tmp = button.GetComponentInChildren<Image>().color;
                tmp.a = 0;
                button.GetComponentsInChildren<Image>()[1].color = tmp;

                // Assigning the item's event replaces the prefab's onClick entirely instead of
                // adding a listener to it.
                button.onClick = gItem.loadLeaderBoard;

                buttonObj.transform.SetParent(transformBtnGameType);
                buttonObj.transform.localScale = new Vector3(1f, 1f, 0f);

                lstButtonGameTypes.Add(button);
            }

        }

        /// <summary>
        /// Rebuilds the sub-tabs as day, week, month and syrevia; this order fixes lstRankType
        /// positions 0 to 3, which the highlight cases in GetLeaderBoard rely on.
        /// </summary>
        public void BindRank()
        {
            //Clear old data
            lstGameTypes.Clear();
            lstRankType.Clear();
            lstRank.Clear();
            foreach (Transform child in transformRank.transform)
            {
                // Destroy takes effect at the end of the frame, so old buttons linger briefly, but
                // the new ones are appended after them and lstRankType holds only the new ones.
                GameObject.Destroy(child.gameObject);
            }

            XepHangGameTypeItem gItem1 = new XepHangGameTypeItem();
            gItem1.name = "TOP NGÀY";
            gItem1.zone_name = "day";
            gItem1.loadLeaderBoard = new Button.ButtonClickedEvent();
            // Each listener passes its item's key to LoadLeaderboard, keeping currentZoneName as
            // set by the last tab change.
            gItem1.loadLeaderBoard.AddListener(() => { LoadLeaderboard(gItem1.zone_name); });
            lstRank.Add(gItem1);

            XepHangGameTypeItem gItem2 = new XepHangGameTypeItem();
            gItem2.name = "TOP TUẦN";
            gItem2.zone_name = "week";
            gItem2.loadLeaderBoard = new Button.ButtonClickedEvent();
            gItem2.loadLeaderBoard.AddListener(() => { LoadLeaderboard(gItem2.zone_name); });
            lstRank.Add(gItem2);

            XepHangGameTypeItem gItem3 = new XepHangGameTypeItem();
            gItem3.name = "TOP THÁNG";
            gItem3.zone_name = "month";
            gItem3.loadLeaderBoard = new Button.ButtonClickedEvent();
            gItem3.loadLeaderBoard.AddListener(() => { LoadLeaderboard(gItem3.zone_name); });
            lstRank.Add(gItem3);

            XepHangGameTypeItem gItem4 = new XepHangGameTypeItem();
            gItem4.name = "TOP KING 7";
            gItem4.zone_name = "syrevia";
            gItem4.loadLeaderBoard = new Button.ButtonClickedEvent();
            gItem4.loadLeaderBoard.AddListener(() => { LoadLeaderboard(gItem4.zone_name); });
            lstRank.Add(gItem4);

            foreach (XepHangGameTypeItem g in lstRank)
            {
                // Same button construction as BindGameTypes, without touching the highlight image.
                GameObject buttonObj = GameObject.Instantiate(btnRankEntity);
                Button button = buttonObj.GetComponent<Button>();
                button.GetComponentInChildren<Text>().text = g.name;

                button.onClick = g.loadLeaderBoard;

                buttonObj.transform.SetParent(transformRank);
                buttonObj.transform.localScale = new Vector3(1f, 1f, 0f);

                lstRankType.Add(buttonObj);
            }
        }

        /// <summary>
        /// Rebuilds the sub-tabs with two entries: DANH VỌNG at position 0 loading topvip and SAO
        /// at position 1 loading topstar.
        /// </summary>
        public void BindTuocVi()
        {
            //Clear old data
            lstRank.Clear();
            lstRankType.Clear();
            foreach (Transform child in transformRank.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            XepHangGameTypeItem gItemVip = new XepHangGameTypeItem();
            gItemVip.name = "DANH VỌNG";
            gItemVip.zone_name = "vip";
            gItemVip.loadLeaderBoard = new Button.ButtonClickedEvent();
            // LoadLeaderboardVip and LoadLeaderboardStar set the same highlight that
            // GetLeaderBoard applies again for topvip and topstar.
            gItemVip.loadLeaderBoard.AddListener(() => { LoadLeaderboardVip(); });
            lstRank.Add(gItemVip);

            XepHangGameTypeItem gItemStar = new XepHangGameTypeItem();
            gItemStar.name = "SAO";
            gItemStar.zone_name = "star";
            gItemStar.loadLeaderBoard = new Button.ButtonClickedEvent();
            gItemStar.loadLeaderBoard.AddListener(() => { LoadLeaderboardStar(); });
            lstRank.Add(gItemStar);

            foreach (XepHangGameTypeItem g in lstRank)
            {
                GameObject buttonObj = GameObject.Instantiate(btnRankEntity);
                Button button = buttonObj.GetComponent<Button>();
                button.GetComponentInChildren<Text>().text = g.name;

                button.onClick = g.loadLeaderBoard;

                buttonObj.transform.SetParent(transformRank);
                buttonObj.transform.localScale = new Vector3(1f, 1f, 0f);

                lstRankType.Add(buttonObj);
            }
        }

        private void LoadLeaderboard(string rank)
        {
            // The sub-tab key is the leaderboard type; the game comes from currentZoneName inside
            // GetLeaderBoard.
            GetLeaderBoard(rank);
        }

        private void LoadLeaderboardStar()
        {
            // Alpha 1 marks the chosen sub-tab and alpha 0 hides the highlight on the other one.
            Color unselectedColor = new Color(1, 1, 1, 0f);
            Color selectedColor = new Color(1, 1, 1, 1f);
            lstRankType[1].GetComponentInChildren<Image>().color = selectedColor;
            lstRankType[0].GetComponentInChildren<Image>().color = unselectedColor;
            GetLeaderBoard("topstar");
        }

        private void LoadLeaderboardVip()
        {
            Color unselectedColor = new Color(1, 1, 1, 0f);
            Color selectedColor = new Color(1, 1, 1, 1f);
            lstRankType[1].GetComponentInChildren<Image>().color = unselectedColor;
            lstRankType[0].GetComponentInChildren<Image>().color = selectedColor;
            GetLeaderBoard("topvip");
        }

        /// <summary>
        /// Reads parallel arrays indexed by position in leaderboardUserName, so the other three
        /// must be at least as long. Each row shows its 1-based number and "wins/total", e.g. 12
        /// wins of 30 games gives "12/30".
        /// </summary>
        public void BindLeaderBoardInGame(Sfs2X.Entities.Data.ISFSObject pms)
        {
            string[] lbUserName = pms.GetUtfStringArray("leaderboardUserName");
            int[] lbTotalGame = pms.GetIntArray("leaderboardTotalGame");
            int[] lbWinGame = pms.GetIntArray("leaderboardWinGame");
            string[] lbAvatar = pms.GetUtfStringArray("leaderboardAvatar");

            for (int i = 0; i < lbUserName.Length; i++)
            {
                LeaderboardGameItem gameItem = new LeaderboardGameItem();
                gameItem.stt = i + 1;
                gameItem.userName = lbUserName[i];
                gameItem.totalGame = lbTotalGame[i];
                gameItem.winGame = lbWinGame[i];
                gameItem.userAvatar = lbAvatar[i];

                lstLeaderboardItem.Add(gameItem);

                GameObject currentItemObj = GameObject.Instantiate(leaderboardItem);
                UserLeaderBoardGameEntity item = currentItemObj.GetComponent<UserLeaderBoardGameEntity>();

                item.txtSTT.text = gameItem.stt.ToString();
                item.txtUserName.text = gameItem.userName;
                item.txtTotalGame.text = gameItem.winGame.ToString() + "/" + gameItem.totalGame.ToString();
                item.txtWinGame.text = "Thắng ";

                // The avatar loads in a coroutine, so the row appears before its picture.
                StartCoroutine(Syrevia.Utility.Util.LoadAvatar(item.avatar, gameItem.userAvatar));

                // Rows are parented in loop order, so the list shows them in the server's order.
                currentItemObj.transform.SetParent(transformUserList);
                currentItemObj.transform.localScale = new Vector3(1f, 1f, 0f);
            }
        }

        /// <summary>
        /// Builds one row per entry from parallel arrays indexed by position in
        /// leaderboardUserName; leaderboardType then decides which parts of every row are hidden.
        /// </summary>
        public void BindLeaderBoard(Sfs2X.Entities.Data.ISFSObject pms)
        {
            string[] lbUserName = pms.GetUtfStringArray("leaderboardUserName");
            string[] lbVipName = pms.GetUtfStringArray("leaderboardVipName");
            string[] lbAvatar = pms.GetUtfStringArray("leaderboardAvatar");
            double[] lbAmt_k = pms.GetDoubleArray("leaderboardAmt_K");
            double[] lbAmt_s = pms.GetDoubleArray("leaderboardAmt_S");
            double[] lbStar = pms.GetDoubleArray("leaderboardStar");
            string lbTypeRank = pms.GetUtfString("leaderboardType");

            for (int i = 0; i < lbUserName.Length; i++)
            {
                XepHangUser user = new XepHangUser();

                user.stt = i + 1;
                user.username = lbUserName[i];
                user.vipName = lbVipName[i];
                user.amtK = lbAmt_k[i];
                user.amtS = lbAmt_s[i];
                user.avatar = lbAvatar[i];
                user.star = lbStar[i];

                lstUsers.Add(user);

                GameObject currentItemObj = GameObject.Instantiate(userEntity);
                UserLeaderBoardEntity item = currentItemObj.GetComponent<UserLeaderBoardEntity>();

                // The first three rows get medal sprites loaded from Resources; row 4 onward hides
                // the medal image.
                if (user.stt == 1)
                {
                    item.imgHuyChuong.sprite = Resources.Load<Sprite>("Sprites/Game/ppup-xephang-1");
                }
                else if (user.stt == 2)
                {
                    item.imgHuyChuong.sprite = Resources.Load<Sprite>("Sprites/Game/ppup-xephang-2");
                }
                else if (user.stt == 3)
                {
                    item.imgHuyChuong.sprite = Resources.Load<Sprite>("Sprites/Game/ppup-xephang-3");
                }
                else
                {
                    item.imgHuyChuong.gameObject.SetActive(false);
                }
                item.txtUserName.text = user.username;
                item.txtVipName.text = user.vipName;

                // Fills five star images: whole stars full, the one holding the fraction partly,
                // the rest empty. Example: star 3.5 gives j 0 to 2 full (j + 1 ≤ 3.5), j 3 at 0.5
                // since floor is 3 and ceiling is 4, j 4 empty; star 3.0 leaves j 3 empty because
                // the ceiling test 3 = 4 fails.
                for (int j = 0; j < 5; j++)
                {
                    if (j + 1 <= user.star)
                    {
                        item.starHolder.transform.GetChild(j).GetChild(0).GetComponent<Image>().fillAmount = 1.0f;
                    }
                    else if (j == Math.Floor(user.star) && j + 1 == Math.Ceiling(user.star))
                    {
                        item.starHolder.transform.GetChild(j).GetChild(0).GetComponent<Image>().fillAmount = (float)(user.star - Math.Floor(user.star));
                    }
                    else
                    {
                        item.starHolder.transform.GetChild(j).GetChild(0).GetComponent<Image>().fillAmount = 0.0f;
                    }
                }

                item.txtAmt_K.text = Commons.GetFriendlyNumber(user.amtK);
                item.txtAmt_S.text = Commons.GetFriendlyNumber(user.amtS);

                // Amounts of zero or below hide their cash holder even though the formatted text
                // was already set.
                if (user.amtK <= 0)
                {
                    item.cashHolder_K.SetActive(false);
                }
                if (user.amtS <= 0)
                {
                    item.cashHolder_S.SetActive(false);
                }

                StartCoroutine(Syrevia.Utility.Util.LoadAvatar(item.avatar, user.avatar));

                // daigia hides stars; topvip hides stars and cash; topstar hides cash; day, week,
                // month and syrevia hide the VIP name and stars; any other type keeps every
                // widget.
                if (lbTypeRank == "daigia")
                {
                    item.starHolder.gameObject.SetActive(false);
                }
                else if (lbTypeRank == "topvip")
                {
                    item.starHolder.gameObject.SetActive(false);
                    item.cashHolder.gameObject.SetActive(false);
                }
                else if (lbTypeRank == "topstar")
                {
                    item.cashHolder.gameObject.SetActive(false);
                }
                else if (lbTypeRank == "day" || lbTypeRank == "week" || lbTypeRank == "month" || lbTypeRank == "syrevia")
                {
                    item.txtVipName.gameObject.SetActive(false);
                    item.starHolder.SetActive(false);
                }

                currentItemObj.transform.SetParent(transformUserList);
                currentItemObj.transform.localScale = new Vector3(1f, 1f, 0f);
            }
        }

        public void ChangeTab(int index)
        {
            // Passes an empty zone name, so tabs reached this way request the general boards.
            ChangeTab_Click(index, string.Empty);
        }

        public void ChangeTab_Click(int index, string zoneName)
        {
            // Set first because GetLeaderBoard reads it for the cache key and the request.
            currentZoneName = zoneName;
            Color unselectedColor = new Color(1, 1, 1, 0f);
            Color selectedColor = new Color(1, 1, 1, 1f);

            btnDaiGia.GetComponentsInChildren<Image>()[1].color = index == 1 ? selectedColor : unselectedColor;
            btnThanTai.GetComponentsInChildren<Image>()[1].color = index == 2 ? selectedColor : unselectedColor;
            btnDanhVong.GetComponentsInChildren<Image>()[1].color = index == 3 ? selectedColor : unselectedColor;

            for (int i = 0; i < lstButtonGameTypes.Count; i++)
            {
                lstButtonGameTypes[i].GetComponentsInChildren<Image>()[1].color = index == (i + 4) ? selectedColor : unselectedColor;
            }

            // 1 loads daigia with no sub-tab row; 2 and anything above 3 rebuild
            // day/week/month/syrevia and open day; 3 builds the two-entry row and opens topvip.
            // Index 0 or below changes only highlights and currentZoneName.
            if (index == 1)
            {
                GetLeaderBoard("daigia");
                PanelRankHolder.SetActive(false);
            }
            else if (index == 2)
            {
                PanelRankHolder.SetActive(true);
                BindRank();
                GetLeaderBoard("day");
            }
            else if (index == 3)
            {
                PanelRankHolder.SetActive(true);
                BindTuocVi();
                GetLeaderBoard("topvip");
            }
            else if (index > 3)
            {
                PanelRankHolder.SetActive(true);
                BindRank();
                GetLeaderBoard("day");
            }
        }

        public void GetLeaderBoard(string type)
        {
            lstUsers.Clear();
            // Walks children from the last index down; Destroy is deferred, so the rows disappear
            // at the end of the frame.
            for (int i = transformUserList.transform.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(transformUserList.transform.GetChild(i).gameObject);
            }

            // Highlight cases address lstRankType by position: day, week, month and syrevia need
            // four buttons, topvip and topstar two; daigia and other types change no highlight.
            switch (type)
            {
                case "day":
                {
                    Color unselectedColor = new Color(1, 1, 1, 0f);
                    Color selectedColor = new Color(1, 1, 1, 1f);
                    lstRankType[0].GetComponentInChildren<Image>().color = selectedColor;
                    lstRankType[1].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[2].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[3].GetComponentInChildren<Image>().color = unselectedColor;
                    break;
                }
                case "week":
                {
                    Color unselectedColor = new Color(1, 1, 1, 0f);
                    Color selectedColor = new Color(1, 1, 1, 1f);
                    lstRankType[0].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[1].GetComponentInChildren<Image>().color = selectedColor;
                    lstRankType[2].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[3].GetComponentInChildren<Image>().color = unselectedColor;
                    break;
                }
                case "month":
                {
                    Color unselectedColor = new Color(1, 1, 1, 0f);
                    Color selectedColor = new Color(1, 1, 1, 1f);
                    lstRankType[0].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[1].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[2].GetComponentInChildren<Image>().color = selectedColor;
                    lstRankType[3].GetComponentInChildren<Image>().color = unselectedColor;
                    break;
                }
                case "syrevia":
                {
                    Color unselectedColor = new Color(1, 1, 1, 0f);
                    Color selectedColor = new Color(1, 1, 1, 1f);
                    lstRankType[0].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[1].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[2].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[3].GetComponentInChildren<Image>().color = selectedColor;
                    break;
                }
                case "topvip":
                {
                    Color unselectedColor = new Color(1, 1, 1, 0f);
                    Color selectedColor = new Color(1, 1, 1, 1f);
                    lstRankType[0].GetComponentInChildren<Image>().color = selectedColor;
                    lstRankType[1].GetComponentInChildren<Image>().color = unselectedColor;
                    break;
                }
                case "topstar":
                {
                    Color unselectedColor = new Color(1, 1, 1, 0f);
                    Color selectedColor = new Color(1, 1, 1, 1f);
                    lstRankType[0].GetComponentInChildren<Image>().color = unselectedColor;
                    lstRankType[1].GetComponentInChildren<Image>().color = selectedColor;
                    break;
                }
            }

            // Example: type "day" with an empty zone gives "day|". A stored entry is bound
            // immediately, with no request and no waiting indicator.
            string key = type + "|" + currentZoneName;
            if (dicTop.ContainsKey(key))
            {
                ISFSObject cached = dicTop[key];
                if (string.IsNullOrEmpty(currentZoneName))
                {
                    BindLeaderBoard(cached);
                }
                else
                {
                    BindLeaderBoardInGame(cached);
                }
            }
            else
            {
                // Otherwise the request carries type and game_type, and Waiting.Start is balanced
                // by Waiting.Stop in OnResponse.
                ISFSObject parameters = Sfs2X.Entities.Data.SFSObject.NewInstance();
                parameters.PutUtfString("type", type);
                parameters.PutUtfString("game_type", currentZoneName);
                Scripts.Network.ConnectionManager.SendRequest("GET_LEADER_BOARD", parameters);
                Waiting.Start();
            }
        }

        public void Show()
        {
            // Runs ShowFinished as a coroutine so the caller does not wait for the animation.
            StartCoroutine(ShowFinished());
        }

        public IEnumerator ShowFinished()
        {
            GameObject _panelContent;
            // Content starts at zero scale and the popup becomes the last sibling, so it draws
            // above its siblings in the same parent, before Commons.MoveObjectToPos heads toward
            // Vector3.one over 0.3 seconds.
            _panelContent = PanelHolder.transform.GetChild(0).gameObject;

            _panelContent.transform.localScale = Vector3.zero;
            transform.SetAsLastSibling();
            StartCoroutine(Commons.MoveObjectToPos(_panelContent, _panelContent.transform.position, Vector3.one, 0.3f, true));

            // After a 0.4 second wait, longer than the 0.3 given to the animation, the popup opens
            // on the daigia board with its tab highlighted and the sub-tab row hidden.
            yield return new WaitForSeconds(0.4f);

            btnDaiGia.GetComponentsInChildren<Image>()[1].color = new Color(1, 1, 1, 1f);
            GetLeaderBoard("daigia");

            PanelRankHolder.SetActive(false);
        }

        public void ClosePanelTrigger()
        {
            // GetWorldCorners fills index 0 with bottom-left and 2 with top-right; these are
            // compared with Input.mousePosition. Example: corners (100, 50) and (500, 400) with
            // the pointer at (600, 200) give x > 500, so Hide starts.
            RectTransform rt = PanelHolder.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>();

            Vector2 mousePos = Input.mousePosition;
            Vector3[] ObjectCorners = new Vector3[4];
            rt.GetWorldCorners(ObjectCorners);
            if (mousePos.x < ObjectCorners[0].x || mousePos.x > ObjectCorners[2].x || mousePos.y < ObjectCorners[0].y || mousePos.y > ObjectCorners[2].y)
                StartCoroutine(Hide());
        }

        public void Close_OnClick()
        {
            // Starts Hide regardless of pointer position.
            StartCoroutine(Hide());
        }

        public IEnumerator Hide()
        {
            GameObject _panelContent;
            _panelContent = PanelHolder.transform.GetChild(0).gameObject;

            // Mirror of ShowFinished: scale resets to one and animates toward zero over 0.3
            // seconds; the coroutine ends after 0.4 seconds, leaving the objects active.
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.gameObject, _panelContent.transform.position, Vector3.zero, 0.3f, true));

            yield return new WaitForSeconds(0.4f);
        }
    }
}

/*
 * Runs an admin screen that reads and changes the settings of one fixed-code room over a SmartFox
 * connection: bet amounts, bet and result times, run state, in-game messages and jar delivery.
 * Every request goes out as a ROOM_TAIXIU_CONFIG extension call carrying an "action" field, and
 * OnResponse uses that same action name to route each reply back onto the UI. The default* fields
 * hold the last values the server confirmed, and Cancel copies them back into the inputs. Opening
 * the jar panel takes two steps: a JarInfo request is sent, and the reply opens the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Sfs2X.Entities.Data;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Entities.Variables;
using UnityEngine.UI;
using Scripts.Network;


namespace Syrevia.Game
{
    public class King7TaiXiuController : MonoBehaviour
    {
        private SmartFox sfs;
        private ModalPanel modalPanel;
        private DisplayManager displayManager;


        public InputField inputCashList;
        public InputField inputBetTime;
        public InputField inputResultTime;
        public InputField inputMessageIngame;
        public InputField inputJarUserID;
        public Text txtJarAmt;
        public Text txtJarMessage;
        public Button btnGameState;
        /// <summary>
        /// The default* values hold the last server-confirmed config: LoadRoomConfig fills them,
        /// and ChangeState and UpdateConfig replies change them. BtnCancel_Click restores the
        /// inputs from them. A game state of 0 means stopped and non-zero means running, which
        /// picks the button label.
        /// </summary>
        public int defaultBetTime = 0;
        public int defaultResultTime = 0;
        public int defaultGameState = 0;
        public string defaultCashBetList = String.Empty;
        public double defaultJarAmt = 0;
        /// <summary>
        /// Set by BtnTraoHu_OnClick so that the next JarInfo reply opens the delivery panel. Every
        /// JarInfo reply clears it.
        /// </summary>
        public bool isClickJarDelivery = false;

        public GameObject panelMessageIngame;
        public GameObject panelTraoHu;


        public List<double> lstMoneyCash;


        void Awake()
        {
            // Listeners are attached only when a connection already exists. Otherwise the Login
            // scene loads and the method returns before modalPanel and displayManager are
            // assigned.
            if (ConnectionManager.IsInitialized)
            {
                sfs = ConnectionManager.Connection;
                sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
                sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
                sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
                //Check trạng thái game
                LoadRoomConfig();
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            modalPanel = ModalPanel.Instance();
            modalPanel.Opacity = 0.9f;
            modalPanel.Style = ModelStyle.DEFAULT;
            displayManager = DisplayManager.Instance();
        }
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (sfs != null)
            {
                // SmartFox events such as extension responses and connection loss are dispatched
                // only when ProcessEvents runs. This call is what makes OnResponse and the other
                // handlers fire.
                sfs.ProcessEvents();
            }
        }

        void FixedUpdate()
        {
            if (sfs != null)
            {
                sfs.ProcessEvents();
            }
        }

        void OnResponse(BaseEvent evt)
        {
            // Clears the busy indicator on any extension reply. It is paired with the
            // Waiting.Start calls in BtnSaveConfig_Click and BackLoginScreen_Click.
            Waiting.Stop();
            String cmd = evt.Params["cmd"] as String;
            ISFSObject responseData = (evt.Params["params"] as SFSObject);
            if (cmd == "ROOM_TAIXIU_CONFIG")
            {
                // When status is false, the server's message is shown whatever the action. Actions
                // with no branch below, such as MessageIngame, show nothing on success.
                if (responseData.GetBool("status"))
                {
                    String action = responseData.GetUtfString("action");
                    if(action == "LoadRoomConfig")
                    {
                        this.defaultCashBetList = responseData.GetUtfString("cash");
                        this.defaultBetTime = responseData.GetInt("betTime");
                        this.defaultResultTime = responseData.GetInt("resultTime");
                        this.defaultGameState = responseData.GetInt("state");
                        inputCashList.text =  this.defaultCashBetList;
                        inputBetTime.text = this.defaultBetTime.ToString();
                        inputResultTime.text = this.defaultResultTime.ToString();
                        btnGameState.GetComponentInChildren<Text>().text = this.defaultGameState == 0 ? "Bắt đầu" : "Tạm dừng";
                    }else if(action == "ChangeState")
                    {
                        // The new state is not read from the reply. The local value is flipped to
                        // match the value BtnGameState_Click sent; for example, 0 becomes 1 and
                        // the label switches to the running text.
                        this.defaultGameState = this.defaultGameState == 0 ? 1 : 0;
                        btnGameState.GetComponentInChildren<Text>().text = this.defaultGameState == 0 ? "Bắt đầu" : "Tạm dừng";
                    }else if(action == "UpdateConfig" || action == "UpdateState")
                    {
                        if (action == "UpdateConfig")
                        {
                            // This reply does not echo the saved values, so they are copied from
                            // the inputs. It assumes the fields still hold the text that
                            // BtnSaveConfig_Click validated and sent.
                            this.defaultCashBetList = inputCashList.text.Trim();
                            this.defaultBetTime = int.Parse(inputBetTime.text.Trim());
                            this.defaultResultTime = int.Parse(inputResultTime.text.Trim());
                        }
                        modalPanel.Show("Cập nhật thành công");
                    }else if(action == "JarDelivery")
                    {
                        modalPanel.Show("Trao thưởng thành công");
                    }else if(action == "JarInfo")
                    {
                        this.defaultJarAmt = responseData.GetDouble("jarAmt");
                        this.txtJarAmt.text = Commons.GetFriendlyNumber(this.defaultJarAmt);
                        // Only a JarInfo request started from BtnTraoHu_OnClick opens the delivery
                        // panel. The jar amount label is refreshed either way.
                        if(this.isClickJarDelivery)
                        {
                            this.txtJarMessage.text = "Bạn sẽ trao " + Commons.GetFriendlyNumber(this.defaultJarAmt) +  " cho user ?";
                            ShowTraoHu();
                        }
                        this.isClickJarDelivery = false;
                    }
                 
                }
                else
                {
                    modalPanel.Show(responseData.GetUtfString("message"));
                }
            }

        }

        void OnRoomVariablesUpdate(BaseEvent evt)
        {
            Room room = (Room)evt.Params["room"];
            String roomName = room.ContainsVariable("roomname") ? room.GetVariable("roomname").GetStringValue() : string.Empty;

            // Reacts only to the room whose "roomname" variable matches the fixed code used in
            // every request. A missing jarAmt variable shows as 0. This path updates only the
            // label and leaves defaultJarAmt unchanged.
            if (roomName == "05U0BA1X")
            {
                double jarAmt = room.ContainsVariable("jarAmt") ? room.GetVariable("jarAmt").GetDoubleValue() : 0;
                txtJarAmt.text = Commons.GetFriendlyNumber(jarAmt);

            }
        }

        void OnConnectionLost(BaseEvent evt)
        {
            // If sfs.MySelf was set to null then we initiated the disconnection, and we probably are going back to login scene
            if (sfs.MySelf == null)
            {
                AutoFade.LoadLevel("Login");
            }
        }
        #region PanelMessage Ingame
        public void BtnThongBao_OnClick()
        {
            panelMessageIngame.SetActive(true);
            GameObject panelContent = panelMessageIngame.transform.GetChild(0).gameObject;
            panelContent.transform.localScale = Vector3.zero;
            // The content is scaled to zero first so that it starts hidden before the
            // MoveObjectToPos coroutine, given Vector3.one, runs.
            StartCoroutine(panelContent.MoveObjectToPos(panelContent.transform.position, Vector3.one, 0.3f, true));

        }
        public void ThongBao_Close()
        {
            StartCoroutine(Hide());
        }
        public IEnumerator Hide()
        {
            GameObject _panelContent = panelMessageIngame.transform.GetChild(0).gameObject;
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(_panelContent.MoveObjectToPos(_panelContent.transform.position, Vector3.zero, 0.3f, true));
            // Waits 0.4 seconds, slightly longer than the 0.3 passed to the animation, so the
            // panel is deactivated only after the shrink has had time to play.
            yield return new WaitForSeconds(0.4f);
            panelMessageIngame.SetActive(false);
        }
        public void SendMessageIngame()
        {
            ISFSObject objSend = new SFSObject();
            objSend.PutUtfString("action", "MessageIngame");
            objSend.PutUtfString("roomCode", "05U0BA1X");
            objSend.PutUtfString("message", this.inputMessageIngame.text);
            ConnectionManager.SendRequest("ROOM_TAIXIU_CONFIG", objSend);
            // The panel closes as soon as the request is sent, without waiting for the server. A
            // later failure still shows through OnResponse.
            ThongBao_Close();
        }
        #endregion

        #region Panel TraoHu
        public void BtnTraoHu_OnClick()
        {
            ISFSObject objSend = new SFSObject();
            objSend.PutUtfString("action", "JarInfo");
            objSend.PutUtfString("roomCode", "05U0BA1X");
            ConnectionManager.SendRequest("ROOM_TAIXIU_CONFIG", objSend);
            // The flag is set after the request is sent, but the reply can be handled only in a
            // later ProcessEvents call, so the flag is already true when the JarInfo branch runs.
            this.isClickJarDelivery = true;
        }
        public void ShowTraoHu()
        {
            panelTraoHu.SetActive(true);
            GameObject _panelTraoHu = panelTraoHu.transform.GetChild(0).gameObject;
            _panelTraoHu.transform.localScale = Vector3.zero;
            StartCoroutine(_panelTraoHu.MoveObjectToPos(_panelTraoHu.transform.position, Vector3.one, 0.3f, true));
        }
   
        public void BtnTraoHu_Close()
        {
            StartCoroutine(HideTraoHu());
        }
        public IEnumerator HideTraoHu()
        {
            GameObject _panelContent = panelTraoHu.transform.GetChild(0).gameObject;
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(_panelContent.MoveObjectToPos(_panelContent.transform.position, Vector3.zero, 0.3f, true));
            yield return new WaitForSeconds(0.4f);
            panelTraoHu.SetActive(false);
        }
        public void SendTraoHu_Click()
        {
            // Only emptiness is checked here. The ID goes to the server as text, and any other
            // rejection comes back as a failed reply with its own message.
            if(String.IsNullOrEmpty(inputJarUserID.text))
            {
                modalPanel.Show("ID không được trống");
                return;
            }
            ISFSObject objSend = new SFSObject();
            objSend.PutUtfString("action", "JarDelivery");
            objSend.PutUtfString("roomCode", "05U0BA1X");
            objSend.PutUtfString("toUserId", this.inputJarUserID.text);
            ConnectionManager.SendRequest("ROOM_TAIXIU_CONFIG", objSend);
            BtnTraoHu_Close();
        }
   #endregion
    #region Game Config

        public void LoadRoomConfig()
        {
            ISFSObject sfsObject = new SFSObject();
            sfsObject.PutUtfString("action", "LoadRoomConfig");
            sfsObject.PutUtfString("roomCode", "05U0BA1X");
            ConnectionManager.SendRequest("ROOM_TAIXIU_CONFIG", sfsObject);
        }
        public void BtnGameState_Click()
        {
            ISFSObject sfsObject = new SFSObject();
            sfsObject.PutUtfString("action", "ChangeState");
            sfsObject.PutUtfString("roomCode", "05U0BA1X");
            // Sends the opposite of the current state: 0 asks for 1, and any non-zero value asks
            // for 0. The local value changes only when the ChangeState reply arrives.
            sfsObject.PutInt("state", this.defaultGameState == 0 ? 1 : 0);
            ConnectionManager.SendRequest("ROOM_TAIXIU_CONFIG", sfsObject);
        }
        public void BtnSaveConfig_Click(int roomID)
        {
            String strList = inputCashList.text;
            if (string.IsNullOrEmpty(inputCashList.text))
            {
                modalPanel.Show("Tiền cược không được trống");
                return;
            }
            int parsedNumber;
            // Every comma-separated piece must parse as an int. For example, "1000,5000" passes
            // and " 5000" passes because int.TryParse allows surrounding spaces, but "1000,,5000"
            // or a trailing comma fails on the empty piece.
            string[] ToTalBetList = strList.Split(',');
            for (int i = 0; i < ToTalBetList.Length; i++)
            {
                if (!int.TryParse(ToTalBetList[i], out parsedNumber))
                {
                    modalPanel.Show("Tiền cược không đúng định dạng");
                    return;
                }
            }
            if (string.IsNullOrEmpty(inputBetTime.text))
            {
                modalPanel.Show("Thời gian cược không được trống");
                return;
            }
            else if (!int.TryParse(inputBetTime.text, out parsedNumber))
            {
                modalPanel.Show("Thời gian cược không đúng định dạng");
                return;
            }
            if (string.IsNullOrEmpty(inputResultTime.text))
            {
                modalPanel.Show("Thời gian hiện kết quả không được trống");
                return;
            }
            else if (!int.TryParse(inputResultTime.text, out parsedNumber))
            {
                modalPanel.Show("Thời gian hiện kết quả không đúng định dạng");
                return;
            }
            // Waiting.Start runs only after every check passes, so validation errors never leave
            // the busy indicator running. OnResponse stops it when the reply arrives.
            Waiting.Start();
            ISFSObject sfsObject = new SFSObject();
            sfsObject.PutUtfString("action", "UpdateConfig");
            sfsObject.PutUtfString("roomCode", "05U0BA1X");
            // The checks above ran on untrimmed text, so int.Parse here works on the same values
            // with only their outer spaces removed.
            sfsObject.PutUtfString("cash", inputCashList.text.Trim());
            sfsObject.PutInt("betTime", int.Parse(inputBetTime.text.Trim()));
            sfsObject.PutInt("resultTime", int.Parse(inputResultTime.text.Trim()));
            ConnectionManager.SendRequest("ROOM_TAIXIU_CONFIG", sfsObject);
        }
        public void BackLoginScreen_Click()
        {
            // Auto-login is turned off before leaving so that the Login scene does not reconnect
            // on its own.
            GameUserData.setIsAutoLogin(false);
            Waiting.Start();
            // The listeners are removed before Disconnect, so OnConnectionLost does not run for
            // this disconnect, and the Login scene is loaded directly instead.
            sfs.RemoveAllEventListeners();
            sfs.Disconnect();
            ConnectionManager.Connection = sfs;
            AutoFade.LoadLevel("Login");
        }
        public void BtnCancel_Click()
        {
            // Discards unsaved edits by restoring the last server-confirmed values, including the
            // state button label.
            inputCashList.text = this.defaultCashBetList;
            inputBetTime.text = this.defaultBetTime.ToString();
            inputResultTime.text = this.defaultResultTime.ToString();
            btnGameState.GetComponentInChildren<Text>().text = this.defaultGameState == 0 ? "Bắt đầu" : "Tạm dừng";
        }
    }
    #endregion
}

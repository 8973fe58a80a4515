/*
 * Runs a two-tab popup of news notices and inbox email over a SmartFox connection. Tab clicks,
 * detail views and confirmed actions send requests through ConnectionManager. A single
 * EXTENSION_RESPONSE listener, registered in Awake, routes replies by their cmd to the bind
 * methods. Those methods rebuild the lists and instantiate one prefab row per entry, whose click
 * events open the detail panel or ask the modal to confirm deletion. emailIDSelected carries the
 * chosen email from those clicks to deleteOK_Click, and Show must run before any confirm dialog
 * because it fetches the modal panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;

namespace Syrevia.Game
{
    /// <summary>
    /// One inbox entry built by BindEmails from parallel server arrays; its two events become the
    /// row's detail and delete button handlers.
    /// </summary>
    [System.Serializable]
    public class EmailItem
    {
        public string title;
        public string nguoigui;
        public string ngaygui;
        public string des;
        public int id;
        public string relate_id;
        /// <summary>
        /// Filled from arrFromUserID, so it holds the sender's ID and is passed to ShowEmailDetail
        /// as replyToUID.
        /// </summary>
        public int toUserID;
        /// <summary>
        /// Zero picks the banchoi-full status sprite in BindEmails; any other value picks
        /// banchoi-avlable.
        /// </summary>
        public int status;

        public Button.ButtonClickedEvent showDetail;
        public Button.ButtonClickedEvent deleteEmail;
    }
    [System.Serializable]
    public class NewsItem
    {
        public int id;
        public string title;
        public string des;
        public bool isShowed;
        public string date;


        public Button.ButtonClickedEvent showNewDetail;

    }


    /// <summary>
    /// The serialized UI references below must all be assigned, since the methods dereference them
    /// without null checks.
    /// </summary>
    public class King7HopThu : MonoBehaviour
    {

        #region khai báo biến, các thuộc tính

        public GameObject PanelHolder;
        public GameObject PanelContentHolder;
        public Button btnTabThongBao;
        public Button btnTabInbox;
        public Button btnBack;
        public Button btnDeleteAllEmail;
        public Button btnReadAllEmail;

        public GameObject PanelThongBaoHolder;
        public GameObject PanelThongBaoDetailHolder;
        public GameObject PanelInboxHolder;
        public GameObject PanelInboxDetailHolder;

        public RectTransform RecThongBaoContent;
        public RectTransform RecInboxContent;
        /// <summary>
        /// Stays null when the connection manager was not initialized at Awake; then no responses
        /// reach this popup and OnDestroy skips the removal.
        /// </summary>
        SmartFox sfs;
        /// <summary>
        /// Both lists are cleared in Show and at each bind, so they must be non-null; they mirror
        /// the rows currently built.
        /// </summary>
        public List<EmailItem> lstInbox;
        public List<NewsItem> lstThongBao;
        public GameObject btnThongBaoEntity;
        public GameObject btnInboxEntity;

        /// <summary>
        /// Set by ConfirmDeleteEmail or ShowEmailDetail and read by deleteOK_Click, which sends it
        /// as the id to delete.
        /// </summary>
        public int emailIDSelected = 0;
        /// <summary>
        /// Assigned only in Show, so the confirm methods need Show to have run first.
        /// </summary>
        ModalPanel modalPanel;

        public Text txtTitle;
        #region UI element Noi dung email

        public Text emailNguoiGui;
        public Text emailNoiDung;
        public Text emailTieuDe;
        public Text emailCreatedTime;
        public Button emailDelete;
        #endregion

        #region UI element noi dung thong bao

        public Text thongBaoTieuDe;
        public Text thongBaoNoiDung;
        public Text thongBaoCreatedTime;

        #endregion

        /// <summary>
        /// la bien xac dinh chuoi nay duoc show lenh tu 1 canvas trong scene hien tai, vi chien dau lai show tren world space
        /// de fix doan mouse click
        /// </summary>
        public bool isCanvasOverlay = false;
        /// <summary>
        /// 1 means the news tab and 2 the inbox; backToList and the title text read it to restore
        /// the matching view.
        /// </summary>
        public int selectedTabIndex = 1; //mac dinh tab thong bao
        /// <summary>
        /// callback để cập nhật số lượng email chưa đọc
        /// </summary>
        public System.Action updateEmailCount;

        #endregion

        #region Khai báo các hàm, sự kiện


        static Dictionary<string, int> mc;

        /// <summary>
        /// đăng ký bắt sự kiện SFS
        /// </summary>
        void Awake()
        {
            // Without an initialized connection the method returns before subscribing, leaving sfs
            // null.
            if (Scripts.Network.ConnectionManager.IsInitialized)
                this.sfs = Scripts.Network.ConnectionManager.Connection;
            else
                return;
            // Paired with the removal in OnDestroy, so a destroyed popup stops handling replies.
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }

        void OnDestroy()
        {
            if (sfs != null) sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }
        /// <summary>
        /// nhận kết quả từ các request
        /// </summary>
        /// <param name="evt"></param>
        void ResponseReceived(BaseEvent evt)
        {

            // Every extension response reaches this handler, and status is read for each one; cmd
            // values not listed below fall through the switch with no effect.
            string cmd = (string)evt.Params["cmd"];
            ISFSObject pms = (SFSObject)evt.Params["params"];
            // A false status only calls Waiting.Stop and returns, so a failed request leaves the
            // current lists as they were and shows no message.
            bool status = pms.GetBool("status");
            if (!status)
            {
                Waiting.Stop();
                return;
            }
            switch (cmd)
            {
                case "GET_THONG_BAO":
                    {
                        Waiting.Stop();
                        BindThongBao(pms);
                        break;
                    }
                case "GET_EMAIL_LIST":
                    {
                        Waiting.Stop();
                        BindEmails(pms);
                        break;
                    }
                // Deleting one email reloads the inbox tab, which starts Waiting again and sends a
                // fresh list request, and then notifies the unread-count listener.
                case "POST_EMAIL_DELETE":
                    {
                        Waiting.Stop();
                        BtnTab_OnClick(2);
                        CallBackUpdateEmailCount();
                        break;
                    }
                // A single read only refreshes the unread count; inbox rows keep their old status
                // icons until the list is reloaded, for example by backToList.
                case "POST_EMAIL_READ":
                    {
                        Waiting.Stop();
                        CallBackUpdateEmailCount();
                        break;
                    }
                case "POST_EMAIL_DELETE_ALL":
                    {
                        Waiting.Stop();
                        BtnTab_OnClick(2);
                        CallBackUpdateEmailCount();
                        break;
                    }
                case "POST_EMAIL_READ_ALL":
                    {
                        Waiting.Stop();
                        BtnTab_OnClick(2);
                        CallBackUpdateEmailCount();
                        break;
                    }
            }

        }

        /// <summary>
        /// lựa chọn tab hiển thị
        /// </summary>
        /// <param name="index"></param>
        public void BtnTab_OnClick(int index)
        {
            // Each call is matched by a Waiting.Stop in ResponseReceived when the reply arrives.
            Waiting.Start();
            this.selectedTabIndex = index;
            // Only exactly 1 or 2 shows a list panel; any other index hides both yet still takes
            // the inbox branch below.
            PanelThongBaoHolder.SetActive(index == 1);
            PanelInboxHolder.SetActive(index == 2);
            // Sprites are loaded from Resources on every click, using the active variant for the
            // selected tab.
            btnTabThongBao.GetComponentInChildren<Image>().sprite = index == 1 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
            btnTabInbox.GetComponentInChildren<Image>().sprite = index == 2 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");
            if (index == 1)
            {
                //lay danh sach thong bao
                ISFSObject pm = SFSObject.NewInstance();
                pm.PutInt("newsType", 0);
                btnDeleteAllEmail.gameObject.SetActive(false);
                btnReadAllEmail.gameObject.SetActive(false);
                Scripts.Network.ConnectionManager.SendRequest("GET_THONG_BAO", pm);

            }
            else
            {
                ISFSObject pm = SFSObject.NewInstance();
                // The inbox list and every email action share the GET_EMAIL_LIST request;
                // emailAction selects list, read, delete, deleteAll or readAll across this class.
                pm.PutUtfString("emailAction", "list");
                pm.PutInt("emailListType", 1);
                btnDeleteAllEmail.gameObject.SetActive(true);
                btnReadAllEmail.gameObject.SetActive(true);
                Scripts.Network.ConnectionManager.SendRequest("GET_EMAIL_LIST", pm);

            }

            // Switching tabs always returns to list view, closing any open detail panel and its
            // back button.
            btnBack.gameObject.SetActive(false);
            PanelInboxDetailHolder.SetActive(false);
            PanelThongBaoDetailHolder.SetActive(false);
            txtTitle.text = selectedTabIndex == 1 ? "THÔNG TIN" : "HỘP THƯ";

        }



        #region Phần hộp thư
        /// <summary>
        /// hàm phục vụ cho việc binding dữ liệu show lên tab hộp thư.
        /// </summary>
        /// <param name="pms"></param>
        public void BindEmails(ISFSObject pms)
        {
            // Old rows are destroyed and rebuilt on every reply; Destroy takes effect at the end
            // of the frame, so old children still exist while new ones are added.
            this.lstInbox.Clear();
            foreach (Transform child in RecInboxContent.transform)
            {
                Destroy(child.gameObject);
            }
            // The eight arrays are parallel by index and the loop runs over arrTitle, so every
            // other array needs at least as many entries or indexing throws.
            string[] lst_title = pms.GetUtfStringArray("arrTitle");
            string[] lst_content = pms.GetUtfStringArray("arrContent");
            string[] lst_fromUN = pms.GetUtfStringArray("arrFromUserName");
            int[] lst_fromUID = pms.GetIntArray("arrFromUserID");
            string[] lst_createdtime = pms.GetUtfStringArray("arrCreatedTime");
            string[] lst_ertID = pms.GetUtfStringArray("arrEmailRelateID");
            int[] lst_emailID = pms.GetIntArray("arrEmailID");
            int[] lst_status = pms.GetIntArray("arrEmailStatus");



            for (int i = 0; i < lst_title.Length; i++)
            {
                // gItem is declared inside the loop, so each lambda captures its own item; for
                // example, the third row's delete event calls ConfirmDeleteEmail with the third
                // email ID.
                EmailItem gItem = new EmailItem();
                gItem.id = lst_emailID[i];
                gItem.relate_id = lst_ertID[i];
                gItem.ngaygui = lst_createdtime[i];
                gItem.nguoigui = lst_fromUN[i];
                gItem.title = lst_title[i];
                gItem.des = lst_content[i];
                gItem.status = lst_status[i];
                gItem.toUserID = lst_fromUID[i];
                gItem.showDetail = new Button.ButtonClickedEvent();
                gItem.showDetail.AddListener(() => ShowEmailDetail(gItem.nguoigui,
                            gItem.title,
                            gItem.des,
                            gItem.relate_id, gItem.id, gItem.toUserID, gItem.ngaygui));
                gItem.deleteEmail = new Button.ButtonClickedEvent();
                gItem.deleteEmail.AddListener(() => ConfirmDeleteEmail(gItem.id));

                lstInbox.Add(gItem);
            }
            foreach (var item in lstInbox)
            {

                GameObject obj = Instantiate(this.btnInboxEntity);
                EmailEntity script = obj.GetComponent<EmailEntity>();
                script.txtTitle.text = item.title;
                script.description = item.des;
                script.txtNguoiGui.text = item.nguoigui;
                script.txtNgayGui.text = item.ngaygui;
                // The prefab's first Button in hierarchy order opens the detail and the second
                // deletes; swapping their order in the prefab swaps the actions.
                script.button = obj.GetComponentsInChildren<Button>()[0];
                // Assigning onClick replaces the button's event object instead of adding a
                // listener, so handlers set on the prefab are dropped.
                script.button.onClick = item.showDetail;
                script.btnDel = obj.GetComponentsInChildren<Button>()[1];
                script.btnDel.onClick = item.deleteEmail;
                script.imgStatus.sprite = item.status == 0 ? Resources.Load<Sprite>("Sprites/Lobby/banchoi-full") : Resources.Load<Sprite>("Sprites/Lobby/banchoi-avlable");
                // SetParent keeps the world transform by default, so local scale and depth are
                // reset afterwards to lay the row flat in the scroll content.
                obj.transform.SetParent(RecInboxContent);
                obj.transform.localScale = new Vector3(1, 1, 0);

                var position = obj.transform.localPosition;
                position.z = 0;
                obj.transform.localPosition = position;
            }

        }
        public void ShowEmailDetail(string nguoigui, string title, string description, string relateID, int emailID, int replyToUID, string ngayGui)
        {
            PanelInboxHolder.SetActive(false);
            PanelInboxDetailHolder.SetActive(true);
            btnBack.gameObject.SetActive(true);
            emailNguoiGui.text = "Người gửi : " + nguoigui;
            emailNoiDung.text = description;
            emailTieuDe.text = title;
            this.emailIDSelected = emailID;
            emailCreatedTime.text = ngayGui;
            btnDeleteAllEmail.gameObject.SetActive(false);
            btnReadAllEmail.gameObject.SetActive(false);
            //read this email
            {
                // The read request is sent every time the detail opens, including for an email
                // that is already read.
                ISFSObject pm = SFSObject.NewInstance();

                pm.PutInt("id", this.emailIDSelected);
                pm.PutUtfString("emailAction", "read");
                Scripts.Network.ConnectionManager.SendRequest("GET_EMAIL_LIST", pm);
            }
        }
        /// <summary>
        /// The ID is stored before the dialog opens because the OK callback takes no arguments and
        /// reads emailIDSelected.
        /// </summary>
        public void ConfirmDeleteEmail(int emailID)
        {
            emailIDSelected = emailID;
            modalPanel.Show("Bạn có chắc chắn muốn xóa email này?",
            "XÓA EMAIL",
                        false,
            "Xóa",
            "Hủy",
            deleteOK_Click,
            deleteCancel_Click);
        }
        /// <summary>
        /// Relies on emailIDSelected having been set by ShowEmailDetail for the email currently
        /// shown.
        /// </summary>
        public void ConfirmDeleteEmailDetail()
        {
            modalPanel.Show("Bạn có chắc chắn muốn xóa email này?",
            "XÓA EMAIL",
                        false,
            "Xóa",
            "Hủy",
            deleteOK_Click,
            deleteCancel_Click);
        }
        /// <summary>
        /// After confirmation, deleteAllEmailOK_Click sends deleteAll with no id.
        /// </summary>
        public void ConfirmDeleteAllEmail()
        {
            modalPanel.Show("Bạn có chắc chắn muốn xóa toàn bộ email?",
            "XÓA EMAIL",
            false,
            "Xóa",
            "Hủy",
            deleteAllEmailOK_Click,
            deleteCancel_Click);
        }
        public void deleteOK_Click()
        {
            ISFSObject pm = SFSObject.NewInstance();

            pm.PutInt("id", this.emailIDSelected);
            pm.PutUtfString("emailAction", "delete");
            Scripts.Network.ConnectionManager.SendRequest("GET_EMAIL_LIST", pm);
        }
        public void deleteAllEmailOK_Click()
        {
            ISFSObject pm = SFSObject.NewInstance();
            pm.PutUtfString("emailAction", "deleteAll");
            Scripts.Network.ConnectionManager.SendRequest("GET_EMAIL_LIST", pm);
        }

        public void MarkAllEmailReadClick()
        {
            Debug.Log("MarkAllEmailReadClick");
            ISFSObject pm = SFSObject.NewInstance();
            pm.PutUtfString("emailAction", "readAll");
            Scripts.Network.ConnectionManager.SendRequest("GET_EMAIL_LIST", pm);
        }


        /// <summary>
        /// Empty handler passed as the cancel callback, so cancelling sends nothing and leaves
        /// emailIDSelected unchanged.
        /// </summary>
        public void deleteCancel_Click()
        {

        }

        #endregion


        #region Phần thông tin
        /// <summary>
        /// Rebuilds the news list the same way as BindEmails, reading only the title and
        /// description arrays; arrNewsDes must be at least as long as arrNewsTitle.
        /// </summary>
        public void BindThongBao(ISFSObject pms)
        {
            this.lstThongBao.Clear();
            foreach (Transform child in RecThongBaoContent.transform)
            {
                Destroy(child.gameObject);
            }
            string[] lstNewTitle = pms.GetUtfStringArray("arrNewsTitle");
            string[] lstNewDes = pms.GetUtfStringArray("arrNewsDes");
            for (int i = 0; i < lstNewTitle.Length; i++)
            {
                NewsItem gItem = new NewsItem();
                gItem.title = lstNewTitle[i];
                gItem.des = lstNewDes[i];
                gItem.showNewDetail = new Button.ButtonClickedEvent();
                gItem.showNewDetail.AddListener(() => ShowNewDetail(gItem.title, gItem.des));
                lstThongBao.Add(gItem);
            }
            foreach (var item in lstThongBao)
            {

                GameObject obj = Instantiate(this.btnThongBaoEntity);
                NewsEntity script = obj.GetComponent<NewsEntity>();
                script.txtTitle.text = item.title;
                script.description = item.des;
                // Unlike email rows, the news row's Button sits on the root object, and only this
                // one handler is wired.
                script.button = obj.GetComponent<Button>();
                script.button.onClick = item.showNewDetail;
                obj.transform.SetParent(RecThongBaoContent);
                // Only scale is reset here; local position is left as SetParent computed it.
                obj.transform.localScale = new Vector3(1, 1, 0);

            }

        }
        public void ShowNewDetail(string title, string description)
        {
            btnBack.gameObject.SetActive(true);

            thongBaoTieuDe.text = title;
            thongBaoNoiDung.text = description;
            PanelThongBaoHolder.SetActive(false);
            PanelThongBaoDetailHolder.SetActive(true);
        }
        #endregion

        /// <summary>
        /// hàm back lại trang lits trước
        /// </summary>
        public void backToList()
        {
            // Hides both detail panels and the action buttons, then shows the list for the current
            // tab. On the inbox tab, BtnTab_OnClick(2) reloads the list, shows the delete and
            // read-all buttons again and refreshes the status icons.
            btnDeleteAllEmail.gameObject.SetActive(false);
            btnReadAllEmail.gameObject.SetActive(false);
            btnBack.gameObject.SetActive(false);
            PanelInboxDetailHolder.SetActive(false);
            PanelThongBaoDetailHolder.SetActive(false);
            PanelThongBaoHolder.SetActive(selectedTabIndex == 1);
            PanelInboxHolder.SetActive(selectedTabIndex == 2);
            if (selectedTabIndex == 2)
                BtnTab_OnClick(2);
        }
        /// <summary>
        /// đóng popup
        /// </summary>
        public void Close_OnClick()
        {
            // The holder's first child, followed three levels down by first children, must be the
            // content frame; the popup closes only for clicks outside its rectangle.
            var detailHolder = PanelHolder.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>();

            // An overlay canvas uses screen pixels as world coordinates, so the mouse position is
            // used directly; otherwise it is converted through the main camera.
            var mousePos = (Vector2)(isCanvasOverlay ? Input.mousePosition : Camera.main.ScreenToWorldPoint(Input.mousePosition));

            Vector3[] corners = new Vector3[4];
            // corners[0] is bottom-left and corners[2] top-right; with corners (100,50) and
            // (500,400), a click at (600,200) has x above 500 and hides the popup, while (300,200)
            // does nothing.
            detailHolder.GetWorldCorners(corners);
            if (mousePos.x < corners[0].x || mousePos.x > corners[2].x || mousePos.y < corners[0].y || mousePos.y > corners[2].y)
            {
                // ẩn panel
                StartCoroutine(Hide());
            }
        }


        public void Show(int countEmailUnread)
        {
            modalPanel = ModalPanel.Instance();

            PanelHolder.SetActive(true);
            this.lstInbox.Clear();
            this.lstThongBao.Clear();
            txtTitle.text = selectedTabIndex == 1 ? "THÔNG TIN" : "HỘP THƯ";
            GameObject _panelContent = PanelHolder.transform.GetChild(0).gameObject;
            // Starting from zero scale, the content is passed to Commons.MoveObjectToPos with
            // Vector3.one as the target over 0.3 seconds.
            _panelContent.transform.localScale = Vector3.zero;


            // Moves this popup last among its siblings so it draws above them.
            this.transform.SetAsLastSibling();

            StartCoroutine(Commons.MoveObjectToPos(_panelContent, _panelContent.transform.position, Vector3.one, 0.3f));
            //show mac dinh tab thong bao
            if (countEmailUnread > 0)
            {
                // Any unread email opens the inbox first; for example, 3 unread gives tab 2, while
                // 0 gives the news tab.
                BtnTab_OnClick(2);
            }
            else
            {
                BtnTab_OnClick(1);
            }
        }
        public IEnumerator Hide()
        {
            GameObject _panelContent = PanelHolder.transform.GetChild(0).gameObject;
            // Scale is forced to one first so the shrink toward zero starts from full size.
            _panelContent.transform.localScale = Vector3.one;

            StartCoroutine(Commons.MoveObjectToPos(_panelContent.gameObject, _panelContent.transform.position, Vector3.zero, 0.3f));
            // Waits 0.4 seconds, longer than the 0.3 passed for the shrink, before deactivating
            // the holder.
            yield return new WaitForSeconds(0.4f);
            PanelHolder.SetActive(false);
        }
        /// <summary>
        /// cập nhật lại số email đọc chưa đoc
        /// </summary>
        public void CallBackUpdateEmailCount()
        {
            // The null check lets the popup run with no unread-count subscriber.
            if (updateEmailCount != null)
                updateEmailCount();
        }

        #endregion

    }
}

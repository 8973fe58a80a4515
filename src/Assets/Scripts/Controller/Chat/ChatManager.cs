/*
 * Drives an in-game chat panel over a shared SmartFox connection: it builds quick-chat and
 * emoticon buttons from prefabs, sends a chosen phrase, an emoticon code or typed text as a public
 * message, and animates the panel open and shut. Start takes the connection from ConnectionManager
 * and builds only the emoticon buttons; quick-chat buttons appear once SetQuickChatList runs.
 * Every send carries an isIcon flag and then starts the Hide coroutine, so the panel closes after
 * each message. Show and Hide both act on the first child of _panelContent, and the two tab
 * handlers toggle the parents of the lists, so one list shows after either tab is clicked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class ChatManager : MonoBehaviour {

	public GameObject _panelContent;

    public GameObject _panelQuickChatList;
    public GameObject _panelEmoticonList;

    public Button _btnSubmit;
    public Button _btnEmo;
    public Button _btnQuickChat;

    public Text _txtChatList;
    public GameObject _listChatPanel;
    public InputField _txtChatContent;

    /// <summary>
    /// Default quick-chat phrases; SetQuickChatList replaces this list with a copy of its argument,
    /// and quick-chat buttons are built from it only there.
    /// </summary>
    private List<string> _quickChatList = new List<string>()
    {
        "Sẵn sàng nhanh nào",
        "Đen vãi!",
        "Móm rồi :((",
        "Cho xin cây nào",
        "Mất chốt là chắc!",
        "Ù rồi =))",
        "Hàng về :v",
        "Thoát thế nào được",
        "Xin thêm cây nữa =))",
        "Ăn thế nào được",
        "Hên vê lù!!!",
        "Làm cây chống móm"
    };

    /// <summary>
    /// Set from ConnectionManager in Start; stays null when ConnectionManager is not initialized,
    /// in which case FixedUpdate skips event processing.
    /// </summary>
    private SmartFox sfs;
    
	void Awake () {
        // Keeps the player updating while unfocused, so FixedUpdate keeps pumping network events
        // in the background.
        Application.runInBackground = true;
    }

    void Start () {
        // Without an initialized connection, Start returns before adding the listener, scrolling
        // the chat list or building emoticon buttons.
        if (ConnectionManager.IsInitialized)
        {
            sfs = ConnectionManager.Connection;
        }
        else
        {
            return;
        }

        sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);

        ScrollRect sr = _listChatPanel.GetComponent<ScrollRect>();
        sr.ScrollToBottom();

        LoadIconButtonList();
    }

    void FixedUpdate()
    {
        // The SmartFox client queues incoming events, and listeners such as OnPublicMessage run
        // only when ProcessEvents is called here.
        if (sfs != null) sfs.ProcessEvents();
    }

    public void SetQuickChatList(List<string> list)
    {
        // Copies the list, so later changes to the caller's list do not reach the buttons' source.
        _quickChatList = new List<string>(list);
        foreach (Transform oldItem in _panelQuickChatList.transform)
        {
            Destroy(oldItem.gameObject); // tải lại bàn: bỏ danh sách cũ
        }
        LoadQuickChatList();
    }

    private void LoadQuickChatList()
    {
        List<QuickChatItem> qcItems = new List<QuickChatItem>();
        for (int i = 0; i < _quickChatList.Count; i++)
        {
            // qcItem is declared inside the loop, so each listener captures its own item; one
            // shared variable would make every button send the last phrase.
            QuickChatItem qcItem = new QuickChatItem();
            qcItem.buttonName = _quickChatList[i];
            qcItem.quickChatClick = new Button.ButtonClickedEvent();
            qcItem.quickChatClick.AddListener(() =>
            {
                DoQuickChat(qcItem.buttonName);
            });

            qcItems.Add(qcItem);
        }

        BindQuickChatList(qcItems);
    }

    private void BindQuickChatList(List<QuickChatItem> qcList)
    {
        for (int i = 0; i < qcList.Count; i++)
        {
            // One prefab instance per phrase, in list order, so the panel shows phrases in the
            // same order as _quickChatList.
            GameObject btnObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/QuickChatButton"));
            btnObj.GetComponentInChildren<Text>().text = qcList[i].buttonName;
            // The button takes the prebuilt click event whole, replacing whatever onClick the
            // prefab carried.
            btnObj.GetComponent<Button>().onClick = qcList[i].quickChatClick;

            btnObj.transform.SetParent(_panelQuickChatList.transform);
            // Reparenting keeps world scale by default, so the scale is reset to 1 to undo any
            // scaling the parent introduced.
            btnObj.transform.localScale = new Vector3(1, 1);
        }
    }

    void LoadIconButtonList()
    {
        List<ChatIconItem> ciItems = new List<ChatIconItem>();

        // Builds 30 codes, Emo_01 to Emo_30; single-digit indices get a leading zero, e.g. i = 7
        // gives Emo_07 and i = 12 gives Emo_12.
        for (int i = 1; i < 31; i++)
        {
            ChatIconItem ciItem = new ChatIconItem();
            ciItem.iconCode = "Emo_" + ((i < 10) ? "0" + i.ToString() : i.ToString());
            ciItem.IconButtonClick = new Button.ButtonClickedEvent();
            ciItem.IconButtonClick.AddListener(() =>
            {
                DoIconClick(ciItem.iconCode);
            });

            ciItems.Add(ciItem);
        }

        BindIconButtonList(ciItems);
    }

    private void BindIconButtonList(List<ChatIconItem> ciList)
    {
        for (int i = 0; i < ciList.Count; i++)
        {
            GameObject btnObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/IconChatButton"));

            btnObj.GetComponent<Button>().onClick = ciList[i].IconButtonClick;
            // Sprites come from six atlases of five icons each, chosen by the zero-based index;
            // e.g. i = 7 loads atlasSprites_6_10 and picks the sprite named 8_000.png, the button
            // for Emo_08. FirstOrDefault leaves the sprite null if no name matches.
            if (i < 5)
            {
                btnObj.GetComponent<Button>().image.sprite = Resources.LoadAll<Sprite>("Sprites/Emoticon/atlasSprites_1_5").FirstOrDefault(p => p.name.Equals((i + 1) + "_000.png"));
            }
            else if (i < 10)
            {
                btnObj.GetComponent<Button>().image.sprite = Resources.LoadAll<Sprite>("Sprites/Emoticon/atlasSprites_6_10").FirstOrDefault(p => p.name.Equals((i + 1) + "_000.png"));
            }
            else if (i < 15)
            {
                btnObj.GetComponent<Button>().image.sprite = Resources.LoadAll<Sprite>("Sprites/Emoticon/atlasSprites_11_15").FirstOrDefault(p => p.name.Equals((i + 1) + "_000.png"));
            }
            else if (i < 20)
            {
                btnObj.GetComponent<Button>().image.sprite = Resources.LoadAll<Sprite>("Sprites/Emoticon/atlasSprites_16_20").FirstOrDefault(p => p.name.Equals((i + 1) + "_000.png"));
            }
            else if (i < 25)
            {
                btnObj.GetComponent<Button>().image.sprite = Resources.LoadAll<Sprite>("Sprites/Emoticon/atlasSprites_21_25").FirstOrDefault(p => p.name.Equals((i + 1) + "_000.png"));
            }
            else if (i < 30)
            {
                btnObj.GetComponent<Button>().image.sprite = Resources.LoadAll<Sprite>("Sprites/Emoticon/atlasSprites_26_30").FirstOrDefault(p => p.name.Equals((i + 1) + "_000.png"));
            }

            btnObj.transform.SetParent(_panelEmoticonList.transform);
            btnObj.transform.localScale = new Vector3(1, 1);
        }
    }

    private void DoQuickChat(string msg)
    {
        // isIcon false marks the message body as plain text rather than an emoticon code.
        ISFSObject pars = new SFSObject();
        pars.PutBool("isIcon", false);

        sfs.Send(new PublicMessageRequest(msg, pars));
        // Hide is an iterator, so it must be started as a coroutine; calling it directly would run
        // none of its body.
        StartCoroutine(Hide());
    }

    private void DoIconClick(string iconCode)
    {
        ISFSObject pars = new SFSObject();
        // isIcon true marks the message body as an emoticon code such as Emo_08.
        pars.PutBool("isIcon", true);

        sfs.Send(new PublicMessageRequest(iconCode, pars));
        StartCoroutine(Hide());
    }

    private void OnPublicMessage(BaseEvent evt)
    {
    }

    private void SetSubmitChatEnable(bool enable)
    {
        // Blocks both lists through their CanvasGroups and disables the submit button's component,
        // or restores all three.
        _panelQuickChatList.GetComponent<CanvasGroup>().interactable = enable;
        _panelEmoticonList.GetComponent<CanvasGroup>().interactable = enable;
        _btnSubmit.enabled = enable;
    }

    private IEnumerator ChatDelay()
    {
        SetSubmitChatEnable(false);

        yield return new WaitForSeconds(3);

        SetSubmitChatEnable(true);
    }

    public void ChatClose_OnClick()
    {
        // The first child of _panelContent is the visible chat box; a click on the backdrop closes
        // the panel unless it lands inside that box.
        RectTransform rt = _panelContent.transform.GetChild(0).GetComponent<RectTransform>();
        Vector2 localCursor = Input.mousePosition;

        Vector3[] v = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so v[0] and v[2]
        // give the box's minimum and maximum x and y.
        rt.GetWorldCorners(v);

        if (localCursor.x < v[0].x || localCursor.x > v[2].x
            || localCursor.y < v[0].y || localCursor.y > v[2].y)
        {
            StartCoroutine(Hide());
        }
    }

    public void ChatSubmit_OnClick()
    {
        string message = _txtChatContent.text;
        // Empty input sends nothing and leaves the panel open.
        if (message.Length == 0) return;
        
        // The field is cleared before sending, so the next opening starts empty.
        _txtChatContent.text = string.Empty;

        ISFSObject pars = new SFSObject();
        pars.PutBool("isIcon", false);

        sfs.Send(new PublicMessageRequest(message, pars));
       
        StartCoroutine(Hide());
    }

    public void Emoticon_OnClick()
    {
        // Shows the emoticon tab as active on both buttons, then shows only the emoticon list's
        // parent scroll view.
        _btnEmo.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/gameplay-emo-active");
        _btnQuickChat.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/gameplay-chat");

        _panelEmoticonList.transform.parent.gameObject.SetActive(true);
        _panelQuickChatList.transform.parent.gameObject.SetActive(false);
    }

    public void QuickChat_OnClick()
    {
        // Mirror of the emoticon tab: the quick-chat button becomes active and only its list's
        // scroll view stays shown.
        _btnEmo.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/gameplay-emo");
        _btnQuickChat.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/gameplay-chat-active");

        _panelEmoticonList.transform.parent.gameObject.SetActive(false);
        _panelQuickChatList.transform.parent.gameObject.SetActive(true);
    }

    public void Show()
    {
        _panelContent.SetActive(true);
        // The box starts at zero height, and the coroutine is given Vector3.one as its target over
        // 0.3 s.
        _panelContent.transform.GetChild(0).localScale = new Vector3(1f, 0f, 1f);
        StartCoroutine(Commons.MoveObjectToLocalPos(_panelContent.transform.GetChild(0).gameObject, _panelContent.transform.GetChild(0).localPosition, Vector3.one, 0.3f));

        ScrollRect sr = null;
        // Resets whichever list is currently shown back to its top.
        if (_panelEmoticonList.transform.parent.gameObject.activeSelf)
        {
            sr = _panelEmoticonList.transform.parent.GetComponent<ScrollRect>();
        }
        else
        {
            sr = _panelQuickChatList.transform.parent.GetComponent<ScrollRect>();
        }

        sr.ScrollToTop();
    }

    public IEnumerator Hide()
    {
        // Starts from full scale and targets zero height over 0.3 s.
        _panelContent.transform.GetChild(0).localScale = Vector3.one;
        StartCoroutine(Commons.MoveObjectToLocalPos(_panelContent.transform.GetChild(0).gameObject, _panelContent.transform.GetChild(0).localPosition, new Vector3(1f, 0f, 1f), 0.3f));

        // Waits 0.4 s, longer than the 0.3 s animation, so the box finishes shrinking before
        // _panelContent is deactivated.
        yield return new WaitForSeconds(0.4f);

        _panelContent.SetActive(false);
    }
}
}

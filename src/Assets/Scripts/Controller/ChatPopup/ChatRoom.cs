/*
 * Holds one chat room's button, icon, title and server flags, plus its click handler and cached
 * messages; ChatPopupManager fills these fields and reads them when switching rooms.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.ChatPopup
{
    public class ChatRoom : MonoBehaviour
    {
        public GameObject roomButton;

        public Image icon;
        public string iconPath;
        public string iconActivePath;

        public Text title;

        public string roomId;

        public bool isEnabled;
        public bool isActive;
        public string roomMsg;

        public Button.ButtonClickedEvent roomClick;

        public List<SmsItemData> listMessage;
    }
}

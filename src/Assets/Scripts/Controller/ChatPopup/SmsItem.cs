/*
 * Pairs a Unity component holding one image and three text references with a plain class whose
 * string fields share those names.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.ChatPopup
{
    public class SmsItem : MonoBehaviour
    {
        public Image avatar;
        public Text displayName;
        public Text sendTime;
        public Text message;
    }

    public class SmsItemData
    {
        /// <summary>
        /// Only field with no same-named reference on SmsItem.
        /// </summary>
        public string senderId;
        public string avatar;
        public string displayName;
        public string sendTime;
        public string message;
    }
}

/*
 * Serializable pairing of a quick-chat button name with its click event.
 */
using UnityEngine.UI;

namespace Syrevia
{
    [System.Serializable]
    public class QuickChatItem
    {
        public string buttonName;
        public Button.ButtonClickedEvent quickChatClick;
    }
}

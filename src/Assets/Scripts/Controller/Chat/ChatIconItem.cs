/*
 * Serializable pairing of an icon code with its button click event.
 */
using UnityEngine.UI;

namespace Syrevia
{
    [System.Serializable]
    public class ChatIconItem
    {
        public string iconCode;
        public Button.ButtonClickedEvent IconButtonClick;
    }
}

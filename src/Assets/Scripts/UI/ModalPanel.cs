/*
 * Provides one modal yes/no dialog per scene, which Instance finds and caches. Show fills in the
 * title and message and rewires both buttons, so each closes the panel before running its optional
 * callback. The no button is shown only when its label is non-empty. Opacity changes only the
 * backdrop's alpha and Style changes only its colour, so neither undoes the other.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Syrevia
{
    public enum ModelStyle
    {
        DEFAULT,
        MAU_XAM
    }

    public class ModalPanel : MonoBehaviour
    {
        public GameObject modalPanelObject;
        public Image background;
        public Text title;
        public Text message;
        public Button yesButton;
        public Text yesButtonText;
        public Button noButton;
        public Text noButtonText;

        private static ModalPanel _modalPanel;

        /// <summary>
        /// The search runs again on each call until a panel is found. If none is found it logs an
        /// error and returns null, so callers get null.
        /// </summary>
        public static ModalPanel Instance()
        {
            if (_modalPanel == null)
            {
                _modalPanel = FindObjectOfType<ModalPanel>();
                if (_modalPanel == null)
                {
                    Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
                }
            }
            return _modalPanel;
        }

        public bool isCanvasOverlay { get; set; }

        public float Opacity
        {
            set
            {
                Color c = background.color;
                c.a = value;
                background.color = c;
            }
        }

        public ModelStyle Style
        {
            set
            {
                float a = background.color.a;
                // Builds grey for MAU_XAM and black otherwise, then copies back the alpha set by
                // Opacity.
                Color c = value == ModelStyle.MAU_XAM ? new Color(0.5f, 0.5f, 0.5f) : Color.black;
                c.a = a;
                background.color = c;
            }
        }

        public void Show(string msg, string titleText = "", bool isClickOutsideClose = false, string yesText = "OK", string noText = null, UnityAction yesEvent = null, UnityAction noEvent = null)
        {
            modalPanelObject.SetActive(true);
            transform.SetAsLastSibling();
            title.text = titleText;
            message.text = msg;

            // Clears the listeners added in code by an earlier Show, so its callbacks cannot fire
            // on this dialog's buttons.
            yesButton.onClick.RemoveAllListeners();
            yesButton.onClick.AddListener(() =>
            {
                // Closing comes before the callback, so a callback that opens a new Show leaves
                // the new dialog visible.
                ClosePanel();
                if (yesEvent != null) { yesEvent(); }
            });
            yesButtonText.text = yesText;
            yesButton.gameObject.SetActive(true);

            noButton.onClick.RemoveAllListeners();
            noButton.onClick.AddListener(() =>
            {
                ClosePanel();
                if (noEvent != null) { noEvent(); }
            });
            noButtonText.text = noText ?? string.Empty;
            noButton.gameObject.SetActive(!string.IsNullOrEmpty(noText));
        }

        public void Show(string msg, string titleText, bool isClickOutsideClose, string yesText, UnityAction yesEvent)
        {
            // A shortcut with no second button: noText is passed as null, so the no button is
            // hidden.
            Show(msg, titleText, isClickOutsideClose, yesText, null, yesEvent);
        }

        public void ClosePanel()
        {
            modalPanelObject.SetActive(false);
        }
    }
}

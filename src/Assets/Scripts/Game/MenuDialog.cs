using UnityEngine;

namespace Syrevia
{
    // The screen's menu popup: its box is child 0.
    public class MenuDialog : MonoBehaviour
    {
        /// <summary>
        /// Returns null when no MenuDialog is loaded.
        /// </summary>
        public static MenuDialog Instance()
        {
            return FindObjectOfType<MenuDialog>();
        }

        public void Show()
        {
            // Moving to the last sibling draws the dialog above its UI siblings.
            transform.SetAsLastSibling();
            transform.GetChild(0).gameObject.SetActive(true);
        }
    }
}

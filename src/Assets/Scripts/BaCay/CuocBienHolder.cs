using UnityEngine;

namespace Syrevia.BaCay
{
    // Danh sách lời mời cược biên đang chờ trả lời; mỗi con là một CuocBienItem
    public class CuocBienHolder : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Called by the last CuocBienItem when it is removed.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

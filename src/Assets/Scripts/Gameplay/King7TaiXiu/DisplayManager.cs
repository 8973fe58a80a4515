using UnityEngine;

namespace Syrevia
{
    // Quản lý hiển thị của màn hình: một đối tượng trong cảnh, tìm qua Instance()
    public class DisplayManager : MonoBehaviour
    {
        private static DisplayManager _displayManager;

        public static DisplayManager Instance()
        {
            if (_displayManager == null)
            {
                _displayManager = FindObjectOfType<DisplayManager>();
            }
            return _displayManager;
        }
    }
}

/*
 * Shows one prize slot: its title and an icon that switches between the active and inactive
 * textures.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.QuaySo
{
    // Một ô của vòng quay: tên và biểu tượng, sáng khi ô đang được chọn
    public class AwardItem : MonoBehaviour
    {
        public Image imgIcon;
        public Text txtTitle;

        private Texture2D _icon;
        private Texture2D _iconInactive;
        private bool _isActive;

        public string ID { get; private set; }

        /// <summary>
        /// Setting this redraws the icon at once.
        /// </summary>
        public bool IsActive
        {
            set { _isActive = value; ShowIcon(); }
        }

        public void SetInfo(AwardItem item)
        {
            // Copies another slot's title, both textures and ID into this slot.
            SetInfo(item.txtTitle.text, item._icon, item._iconInactive, item.ID);
        }

        public void SetInfo(string title, Texture2D icon, Texture2D iconInactive, string id)
        {
            txtTitle.text = title;
            _icon = icon;
            _iconInactive = iconInactive;
            ID = id;
            ShowIcon();
        }

        private void ShowIcon()
        {
            Texture2D tex = _isActive ? _icon : _iconInactive;
            // A new sprite is built from the whole texture, pivoted at its bottom-left corner, on
            // every call. A missing texture clears the image.
            imgIcon.sprite = tex == null ? null : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        }
    }
}

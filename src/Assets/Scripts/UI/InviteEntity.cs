/*
 * Set passes imgAvatar and the avatar string to Util.LoadAvatar and runs it as a coroutine on this
 * component, so it can continue over later frames. The display name text is set at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Syrevia.Utility;
namespace Syrevia {
    public class InviteEntity : MonoBehaviour
    {
        public Image imgAvatar;
        public Text txtDisplayName;

        public void Set(string avatar, string displayname)
        {
            StartCoroutine((Util.LoadAvatar(imgAvatar, avatar)));
            txtDisplayName.text = displayname;
        }
    }
}

/*
 * Fills one row of the jackpot history from an SFS object, or clears it into a blank padding row.
 * SetInfo writes the name, time and formatted cash and starts LoadAvatar on this item. LoadAvatar
 * picks the avatar source from the form of the string.
 */
using System;
using System.Collections;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Scripts.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class JackPotItem : MonoBehaviour
    {
        public Image imgAvatar;
        public Text txtDisplayName;
        public Text txtTime;
        public Text txtCash;

        /// <summary>
        /// Reads the keys userAvatar, displayName, date_time and cash; history entries and award
        /// replies both supply them.
        /// </summary>
        public void SetInfo(ISFSObject pars)
        {
            string userAvatar = pars.GetUtfString("userAvatar");
            txtDisplayName.text = pars.GetUtfString("displayName");
            txtTime.text = pars.GetUtfString("date_time");
            var cash = pars.GetDouble("cash");
            txtCash.text = Commons.GetFriendlyNumber(cash);
            IEnumerator coroutine = LoadAvatar(userAvatar);
            StartCoroutine(coroutine);
        }

        /// <summary>
        /// Hides the avatar's parent rather than the image, so any frame around it disappears too.
        /// </summary>
        public void SetInfoEmpty()
        {
            imgAvatar.transform.parent.gameObject.SetActive(false);
            txtDisplayName.text = string.Empty;
            txtTime.text = string.Empty;
            txtCash.text = string.Empty;
        }

        /// <summary>
        /// A null or empty value clears the sprite. A value starting with http in any case, https
        /// included, is downloaded. Other values load from Resources. For example, "3" becomes
        /// Sprites/Avatar/avatar3, while a value already containing "avatar" is used as the file
        /// name as it stands.
        /// </summary>
        IEnumerator LoadAvatar(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                imgAvatar.sprite = null;
                yield break;
            }

            if (url.ToLower().StartsWith("http"))
            {
                using (WWW www = new WWW(url))
                {
                    yield return www;
                    Texture2D texture = www.texture;
                    // The sprite covers the whole downloaded texture, with its pivot at the
                    // bottom-left corner.
                    imgAvatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                }
            }
            else if (url.ToLower().Contains("avatar"))
            {
                imgAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar/" + url);
            }
            else
            {
                imgAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar/avatar" + url);
            }
        }
    }
}

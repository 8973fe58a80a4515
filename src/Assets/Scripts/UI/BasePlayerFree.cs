/*
 * Shows one player seat without cash, currency, star or invite handling; the property setters
 * write straight into the name label, avatar image and VIP image. SetPlayerInfo fills the seat
 * from raw values or from a SmartFox user's variables. Leave clears the identity and the avatar,
 * and then SetActive fades the single avatar group out through a coroutine. ShowAffect shows a
 * styled message banner for four seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;


namespace Syrevia
{
    public class BasePlayerFree : MonoBehaviour
    {
        public string UserID = string.Empty;
        public Text txtDisplayName;
        public Image imgAvatar;
        public Image imgVip;
        public Image imgSelfMessage;

        private string _userName = string.Empty;
        private string _userAvatar = "1";
        /// <summary>
        /// There is no setter for this; it is written directly and read by UserVip, so it has to be
        /// assigned before UserVip.
        /// </summary>
        private int _userSex = 1;
        private int _userVip;
        private bool _isReady;
        private bool _isActive;
        private Coroutine avatarCoroutine;
        private Coroutine _affectCoroutine;
        /// <summary>
        /// Last downloaded avatar texture, destroyed before the next download replaces it.
        /// </summary>
        private Texture2D _avatarTexture;


        public string DisplayName
        {
            get { return txtDisplayName.text; }
            set { txtDisplayName.text = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Resolves an empty value, an http(s) URL, a name containing "avatar", or a bare id that
        /// gets the "avatar" prefix, in that order; "3" loads Sprites/Avatar/avatar3.
        /// </summary>
        IEnumerator LoadAvatar(Image imgAvatar, string url)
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
                    Debug.Log(_userAvatar);
                    // A download whose URL no longer matches UserAvatar is dropped, so only the
                    // newest request sets the sprite.
                    if (url.Equals(_userAvatar))
                    {
                        if (_avatarTexture != null) { Destroy(_avatarTexture); }
                        _avatarTexture = www.texture;
                        imgAvatar.sprite = Sprite.Create(_avatarTexture, new Rect(0, 0, _avatarTexture.width, _avatarTexture.height), new Vector2(0, 0));
                    }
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
        public string UserAvatar
        {
            get { return _userAvatar; }
            set { 
                _userAvatar = value;
                // Targets the child named "Image", and each assignment starts its own load.
                StartCoroutine(LoadAvatar(imgAvatar.transform.Find("Image").GetComponent<Image>(), _userAvatar));
            }
        }

        public int UserVip
        {
            get { return _userVip; }
            set
            {
                _userVip = value;
                // VIP 0 blanks the icon, and level N takes element N-1 of the male or female
                // sheet. Sex 0 counts as male, and any other sex keeps the previous icon.
                if (_userVip == 0)
                {
                    imgVip.sprite = Resources.Load<Sprite>("Sprites/Background/1pixel");
                }
                else if (_userSex == 1 || _userSex == 0)
                {
                    imgVip.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/IconVip/icon_Vip_male", _userVip))[_userVip - 1];
                }
                else if (_userSex == 2)
                {
                    imgVip.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/IconVip/icon_Vip_female", _userVip))[_userVip - 1];
                }
            }
        }
        public bool IsReady
        {
            get { return _isReady; }
            set { 
                _isReady = value;
                Color c = imgAvatar.transform.Find("Image").GetComponent<Image>().color;
                // The avatar is fully opaque when ready and at half alpha otherwise.
                c.a = (value == true ? 1f : 0.5f);
                imgAvatar.transform.Find("Image").GetComponent<Image>().color = c;
            }
        }

        /// <summary>
        /// The sex is written before UserVip so that the icon sheet matches it.
        /// </summary>
        public void SetPlayerInfo(string userID, string userName, string displayName, string userAvatar, int userSex, int userVip, bool isReady)
        {
            UserID = userID;
            UserName = userName;
            DisplayName = displayName;
            UserAvatar = userAvatar;
            _userSex = userSex;
            UserVip = userVip;
            IsReady = isReady;
        }

        /// <summary>
        /// This overload reads no avatar variable, so the avatar keeps whatever was assigned last.
        /// </summary>
        public void SetPlayerInfo(Sfs2X.Entities.User user, bool isReady)
        {
            UserID = user.GetVariable("UserID").GetStringValue();
            UserName = user.Name;
            DisplayName = user.GetVariable("DisplayName").GetStringValue();

            _userSex = user.GetVariable("Sex").GetIntValue();
            UserVip = user.GetVariable("UserVipID").GetIntValue();
            IsReady = isReady;
        }

        public bool IsActive()
        {
            return _isActive;
        }
        /// <summary>
        /// A repeat activation is ignored; deactivation always restarts the fade, after stopping
        /// any fade already running.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if (isActive && IsActive())
            {
                return;
            }
            _isActive = isActive;
            if (avatarCoroutine != null) { StopCoroutine(avatarCoroutine); }
            avatarCoroutine = StartCoroutine(setActive(isActive));
        }

        /// <summary>
        /// VIP level and sex keep their values here; the avatar is cleared and the seat fades out.
        /// </summary>
        public virtual void Leave()
        {
            UserID = string.Empty;
            UserName = string.Empty;
            DisplayName = string.Empty;
            UserAvatar = string.Empty;
            IsReady = false;
            SetActive(false);
        }

        /// <summary>
        /// Uses child 0 as the avatar group. The fade-in rises from 0 to 1 when ready or 0.5
        /// otherwise over one second of frames, and the fade-out falls from 1 to 0 before hiding
        /// the group.
        /// </summary>
        private IEnumerator setActive(bool isActive)
        {
            var Avatar = transform.GetChild(0).gameObject;
            var timeToLoad = 1f; // time for load
            if (isActive)
            {
                Avatar.SetActive(isActive);
                var c = imgAvatar.transform.GetChild(0).GetComponent<Image>().color;
                c.a = 0;
                imgAvatar.transform.GetChild(0).GetComponent<Image>().color = c;
                float timeSinceStarted = 0f;
                while (true)
                {
                    timeSinceStarted += Time.deltaTime;
                    float fracJourney = timeSinceStarted / timeToLoad;

                    var alpha = 0.5f;
                    if (IsReady) { alpha = 1f; }
                    if (fracJourney > alpha) { fracJourney = alpha; }
                    c.a = fracJourney;
                    imgAvatar.transform.GetChild(0).GetComponent<Image>().color = c;
                    if (fracJourney == alpha) { yield break; }
                    yield return null;
                }
            }
            var cImage = imgAvatar.transform.GetChild(0).GetComponent<Image>();
            var cAlpha = cImage.color;
            cAlpha.a = 1;
            cImage.color = cAlpha;
            float timeSinceStarted2 = timeToLoad;
            while (true)
            {
                timeSinceStarted2 -= Time.deltaTime;
                float fracJourney = timeSinceStarted2 / timeToLoad;
                if (fracJourney < 0) { fracJourney = 0; }
                cAlpha.a = fracJourney;
                cImage.color = cAlpha;
                if (fracJourney == 0)
                {
                    // The group is hidden only after the alpha has reached 0.
                    Avatar.SetActive(isActive);
                    yield break;
                }
                yield return null;
            }
        }
        /// <summary>
        /// A new banner stops the previous coroutine, which means the earlier one never reaches its
        /// own hide step.
        /// </summary>
        public void ShowAffect(string message, PlayerAffectType paType = PlayerAffectType.NOTHING)
        {
            if (_affectCoroutine != null) { StopCoroutine(_affectCoroutine); }
            _affectCoroutine = StartCoroutine(_ShowAffect(paType, message));
        }
        /// <summary>
        /// Styles the banner by type, starts its scale animation from zero, waits four seconds and
        /// hides it.
        /// </summary>
        IEnumerator _ShowAffect(PlayerAffectType paType, string message)
        {
            if (imgSelfMessage == null) yield break;
            imgSelfMessage.gameObject.SetActive(true);
            Text text = imgSelfMessage.GetComponentInChildren<Text>();
            if (text == null) yield break;
            text.text = message;
            Vector3 size = Vector3.one;
            switch (paType)
            {
                case PlayerAffectType.NOTHING:
                    imgSelfMessage.GetComponent<Image>().enabled = false;
                    text.font = Resources.Load<Font>("Fonts/SilverFont");
                    text.fontSize = 50;
                    text.color = new Color32(141, 211, 240, 255);
                    break;
                case PlayerAffectType.WIN:
                    imgSelfMessage.GetComponent<Image>().enabled = true;
                    imgSelfMessage.GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("Sprites/Effect/phao_hoa"));
                    text.font = Resources.Load<Font>("Fonts/GoldenFont");
                    text.fontSize = 50;
                    text.color = Color.white;
                    break;
                case PlayerAffectType.LOSE:
                    imgSelfMessage.GetComponent<Image>().enabled = true;
                    imgSelfMessage.GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("Sprites/Effect/may_mua"));
                    text.font = Resources.Load<Font>("Fonts/SilverFont");
                    text.fontSize = 50;
                    text.color = new Color32(176, 225, 234, 255);
                    break;
                case PlayerAffectType.EARN_CASH:
                    imgSelfMessage.GetComponent<Image>().enabled = true;
                    imgSelfMessage.GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("Sprites/Effect/nang"));
                    text.font = Resources.Load<Font>("Fonts/GoldenFont");
                    text.fontSize = 34;
                    text.color = Color.white;
                    // Earning cash uses a 1.5 target scale and a smaller font.
                    size = new Vector3(1.5f, 1.5f, 1.5f);
                    break;
            }
            imgSelfMessage.transform.localScale = Vector3.zero;
            StartCoroutine(Commons.MoveObjectToPos(imgSelfMessage.gameObject, imgSelfMessage.transform.position, size, 0.3f, true, false, 0f));
            yield return new WaitForSeconds(4f);
            imgSelfMessage.gameObject.SetActive(false);
        }

    }
}

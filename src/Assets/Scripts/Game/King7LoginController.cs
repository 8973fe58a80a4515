/*
 * Handles the login screen: it checks that a user name was typed, stores the credentials and login
 * type, then joins the default zone through the inherited connect-and-login flow. When the server
 * accepts the login, OnLogin saves the returned user ID, token, flags, texts and daily login
 * count, starts the friends-list and online-state updates, and only then lets the base class hand
 * over the connection and load the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Syrevia.Utility;

namespace Syrevia.Game
{
    // Root of the scene "Login".
    public class King7LoginController : King7ZoneController
    {
        public InputField txtUserName;
        public InputField txtPassword;

        public void Login_OnClick()
        {
            // Only the user name is checked; an empty password still goes through to the server.
            if (string.IsNullOrEmpty(txtUserName.text))
            {
                modalPanel.Show("Bạn chưa nhập tên đăng nhập");
                return;
            }
            // These are written before JoinOtherZone because OnConnection reads them back from
            // GameUserData when it builds the login request.
            GameUserData.setUserName(txtUserName.text);
            GameUserData.setPassword(txtPassword.text);
            GameUserData.setLoginType("login");
            JoinOtherZone(Config.SFS_DEFAULT_ZONE, "Syrevia Games");
        }

        protected override void OnLogin(BaseEvent evt)
        {
            ISFSObject data = evt.Params["data"] as SFSObject;
            GameUserData.setUserID(sfs.MySelf.GetVariable(Vars.USER_ID).GetStringValue());
            // The token is optional, so a reply without it keeps whatever token was stored before.
            if (data != null && data.ContainsKey(Vars.USER_TOKEN))
            {
                GameUserData.setUserToken(data.GetUtfString(Vars.USER_TOKEN));
            }
            if (data != null)
            {
                // Each flag is stored in PlayerPrefs as 1 for true and 0 for false.
                foreach (string flag in GameUserData.LOGIN_FLAGS) PlayerPrefs.SetInt(flag, data.GetBool(flag) ? 1 : 0);
                foreach (string text in GameUserData.LOGIN_TEXTS) PlayerPrefs.SetString(text, data.GetUtfString(text));
                GameUserData.SetLoginDailyCount(data.GetInt("BonusLoginCount"));
            }
            UserFriends.GetFriends();
            StartCoroutine(UserFriends.ChangeState(UserFriends.USER_STATE_ONLINE, GameUserData.getGameServerId()));
            // This call comes last because the base handler removes all listeners from the
            // connection and loads the next scene.
            base.OnLogin(evt);
        }
    }
}

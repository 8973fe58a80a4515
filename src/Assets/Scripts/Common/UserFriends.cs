/*
 * Keeps an in-memory table of the player's friends and friend requests, keyed by friend user id,
 * and syncs it with a social web service over HTTP. LoadFriends fills the table from the service's
 * friend list, and local calls such as AddFriends, AddFriendRequest, ChangeUserRelation and
 * UpdateFriendState edit it directly. The lazily created Instance component runs the list download
 * as a coroutine and raises updateFriendRequest after a relation change. Invite checks compare a
 * friend's balance, read from the service, with the stake of the room last joined on the SmartFox
 * connection, and a separate coroutine posts the join invite.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class UserFriends : MonoBehaviour {
	/// <summary>
	/// Backing store for USER_FRIENDS; the table holds every relation kind, told apart by each
	/// entry's type field.
	/// </summary>
	private static Dictionary<string , UserEntity> user_friends;

	/// <summary>
	/// Picks one of two service base URLs, depending on whether the configured default game host
	/// equals one particular host name; every request path below is appended to it.
	/// </summary>
	public static string SOCIAL_URL = Syrevia.Utility.Config.SFS_DEFAULT_HOST == "g01.gameportal.example" ? "https://social.gameportal.example/" : "https://social-dev.gameportal.example/";
	public static int USERFRIEND_ACTION_DELETE = -1;
	public static int USERFRIEND_ACTION_REJECT = 0;
	public static int USERFRIEND_ACTION_ACCEPT = 1;
	
	/// <summary>
	/// Values of UserEntity.type; NOT_FRIEND is never stored here and only comes back from IsFriend
	/// for ids missing from the table.
	/// </summary>
	public static int RELATION_TYPE_NOT_FRIEND = -1;
	public static int RELATION_TYPE_FRIEND = 0;
	public static int RELATION_TYPE_REQUEST_AWAIT = 1;
	public static int RELATION_TYPE_ACCEPT_AWAIT = 2;
	
	public static int USER_STATE_ONLINE = 1;
	public static int USER_STATE_OFFLINE = 0;
	public static int USER_STATE_PLAYING = 2;
	private static UserFriends m_Instance = null;
	/// <summary>
	/// Created on first access, so callers never see null; CleanFriendList empties it but keeps the
	/// same instance.
	/// </summary>
	public static Dictionary<string,UserEntity> USER_FRIENDS
	{
		get
		{
			if (user_friends == null)
			{
				user_friends = new Dictionary<string , UserEntity>();
			}
			return UserFriends.user_friends;
		}
	}
	/// <summary>
	/// Creates a GameObject on first use and keeps it across scene loads, so the coroutines it
	/// starts and the updateFriendRequest handlers survive scene changes.
	/// </summary>
	public static UserFriends Instance
	{
		get{
			if (m_Instance == null)
			{
				GameObject g = new GameObject();
				g.name = "UserFriends";
				DontDestroyOnLoad(g);
				m_Instance = g.AddComponent<UserFriends>();
			}
			return m_Instance;
		}
	}

	
	/// <summary>
	/// Returns a new list, so callers can change it without touching the table; an empty table
	/// gives an empty list.
	/// </summary>
	public static List<UserEntity> GetFriendsByRelationType(int type)
	{
		List<UserEntity> list = new List<UserEntity>();
		foreach( KeyValuePair<string, UserEntity> pair in USER_FRIENDS ) 
		{  
			if (pair.Value.type == type)
			{
				list.Add(pair.Value);
			}
		}
		return list;
	}
	
	public static List<UserEntity> GetFriendsByRelationTypeAndState(int type, int state)
	{
		List<UserEntity> list = new List<UserEntity>();
		foreach( KeyValuePair<string, UserEntity> pair in USER_FRIENDS ) 
		{  
			if (pair.Value.type == type && pair.Value.state == state)
			{
				list.Add(pair.Value);
			}
		}
		return list;
	}

	/// <summary>
	/// Coroutine: posts the relation change and, only when the request reports no error, applies
	/// the same action to the local table. The callback then gets that success flag.
	/// </summary>
	public static IEnumerator FriendsAction(string userId, string friendId, int action, Action<bool> callBack = null)
	{
		Debug.Log("FriendsAction");
		// Values go through Escape so quotes in ids can't break the JSON; action is written as a
		// bare number.
		string jsonString =
			"{ \"userId\":\"" + Escape(userId) +
				"\", \"partnerUserId\":\"" + Escape(friendId) +
				"\", \"action\":" + action +
				" }";
		
		var encoding = new System.Text.UTF8Encoding();
		
		Dictionary<string, string> postHeader = new Dictionary<string, string>();
		postHeader.Add("Content-Type", "application/json");
		postHeader.Add("Authorization", "Bearer " + GameUserData.getUserToken());
		
		WWW request = new WWW(SOCIAL_URL + "change-rel-state",
		                      encoding.GetBytes(jsonString), postHeader);
		yield return request;
		bool ok = string.IsNullOrEmpty(request.error);
		if (ok) ChangeUserRelation(friendId, action);
		if (callBack != null)
		{
			callBack(ok);
		}
	}

	/// <summary>
	/// Does nothing for ids missing from the table. Delete and reject remove the entry, accept
	/// turns it into a friend, and any other action value changes nothing but still notifies
	/// listeners.
	/// </summary>
	public static void ChangeUserRelation(string friendId, int action)
	{
		if (USER_FRIENDS.ContainsKey(friendId))
		{
			if (action == USERFRIEND_ACTION_DELETE || action == USERFRIEND_ACTION_REJECT)
			{
				USER_FRIENDS.Remove(friendId);
			}
			else if (action == USERFRIEND_ACTION_ACCEPT)
			{
				USER_FRIENDS[friendId].type = RELATION_TYPE_FRIEND;
			}
			Instance.CallBackUpdateFriendRequest();
		}
	}

	/// <summary>
	/// Returns the stored relation type rather than a bool, for example REQUEST_AWAIT (1) for a
	/// request we sent, or -1 when the id is unknown.
	/// </summary>
	public static int IsFriend(string friendId)
	{
		if (USER_FRIENDS.ContainsKey(friendId))
		{
			return USER_FRIENDS[friendId].type;
		}
		return RELATION_TYPE_NOT_FRIEND;
	}
	
	/// <summary>
	/// The request is created but never awaited, so its result isn't checked; the local entry is
	/// written at once as an outgoing request, shown online, and replaces any earlier entry for the
	/// same id.
	/// </summary>
	public static void AddFriends(string userId, string username, string friendId, string friendUserName, string friendDisplayName, float star, string avatar)
	{
		Debug.Log("AddFriends");
		
		string jsonString = 
			"{\"from\": {\"userId\":\"" + Escape(userId) +
				"\", \"username\": \"" + Escape(username) + "\"}, " +
				"\"to\": [{\"userId\":\"" + Escape(friendId) +
				"\", \"username\": \"" + Escape(friendUserName) + "\"}]}";
		
		var encoding = new System.Text.UTF8Encoding();
		
		Dictionary<string, string> postHeader = new Dictionary<string, string>();
		postHeader.Add("Content-Type", "application/json");
		postHeader.Add("Authorization", "Bearer " + GameUserData.getUserToken());

		WWW www = new WWW(SOCIAL_URL + "add-friend",
		                  encoding.GetBytes(jsonString), postHeader);

		UserEntity userEntity = new UserEntity();
		userEntity.userId = friendId;
		userEntity.username = friendUserName;
		userEntity.displayName = friendDisplayName;
		userEntity.star = star;
		userEntity.avatar = avatar;
		userEntity.state = UserFriends.USER_STATE_ONLINE;
		userEntity.type = RELATION_TYPE_REQUEST_AWAIT;

		USER_FRIENDS[friendId] = userEntity;
	}
	
	/// <summary>
	/// Stores an incoming request as ACCEPT_AWAIT, overwriting any existing entry for that id.
	/// </summary>
	public static void AddFriendRequest(string friendId, string username, string displayName, float star, string avatar, int state)
	{
		UserEntity userEntity = new UserEntity();
		userEntity.userId = friendId;
		userEntity.username = username;
		userEntity.displayName = displayName;
		userEntity.star = star;
		userEntity.avatar = avatar;
		userEntity.state = state;
		userEntity.type = RELATION_TYPE_ACCEPT_AWAIT;
		USER_FRIENDS[friendId] = userEntity;
	}
	
	public static void UpdateFriendState(string friendId, int state)
	{
		if (USER_FRIENDS.ContainsKey(friendId))
		{
			USER_FRIENDS[friendId].state = state;
		}
	}
	
	/// <summary>
	/// Posts the player's own state and server id; the reply is awaited but not examined.
	/// </summary>
	public static IEnumerator ChangeState(int state, string serverId)
	{
		string jsonString = "{" +
				"\"userId\":\"" + Escape(GameUserData.getUserID()) + "\", " +
					"\"state\": " + state + ", " + 
					"\"serverId\":\"" + Escape(serverId) +
				"\"}";
		var encoding = new System.Text.UTF8Encoding();
		
		Dictionary<string, string> postHeader = new Dictionary<string, string>();
		postHeader.Add("Content-Type", "application/json");
		postHeader.Add("Authorization", "Bearer " + GameUserData.getUserToken());
		
		WWW request = new WWW(SOCIAL_URL + "update-user-state",
		                      encoding.GetBytes(jsonString), postHeader);
		yield return request;
	}

	/// <summary>
	/// StartCoroutine runs LoadFriends only up to its first yield, so the clear here happens before
	/// the download finishes and BindFriends then refills an empty table.
	/// </summary>
	public static void GetFriends()
	{
		Instance.getFriends();
        CleanFriendList();
	}

    void GetOneSignalId()
    {
        OneSignal.GetIdsAvailable(IdsAvailable);
    }

    void IdsAvailable(string userID, string pushToken)
    {
        Debug.Log("UserID:" + userID);
        Debug.Log("pushToken:" + pushToken);
    }

	public Action updateFriendRequest;
	public void getFriends()
	{
		StartCoroutine(LoadFriends());
	}
	
	/// <summary>
	/// Fetched without the bearer header that the POST calls use; the response text goes to
	/// BindFriends whether or not the request failed.
	/// </summary>
	public IEnumerator LoadFriends()
	{
		WWW w = new WWW(SOCIAL_URL + "list-friend?userId=" + GameUserData.getUserID());
		yield return w;
		BindFriends(w.text);
	}
	
	/// <summary>
	/// Each of the three arrays sets one relation type: buddies become friends, await1 outgoing
	/// requests, await2 incoming requests.
	/// </summary>
	public void BindFriends(string json)
	{
		if (string.IsNullOrEmpty(json)) return;

		try
		{
			SimpleJSON.JSONNode jNode = new SimpleJSON.JSONNode();
			jNode = SimpleJSON.JSON.Parse(json);
			
			AddUserFriends(RELATION_TYPE_FRIEND, jNode["buddies"].AsArray);
			AddUserFriends(RELATION_TYPE_REQUEST_AWAIT, jNode["await1"].AsArray);
			AddUserFriends(RELATION_TYPE_ACCEPT_AWAIT, jNode["await2"].AsArray);
		}catch(Exception e) 
		{
			Debug.Log(e.Message);
		}
	}
	
	/// <summary>
	/// Entries are keyed by userId, so a later duplicate overwrites an earlier one. An exception
	/// partway through stops this array but keeps the items already added, and BindFriends still
	/// reads the other arrays.
	/// </summary>
	public void AddUserFriends(int type, SimpleJSON.JSONArray jArr)
	{
		try
		{
			for(int i = 0; i < jArr.Count; i ++) 
			{
				UserEntity userEntity = new UserEntity();
				
				string userId = jArr[i]["userId"].Value;
				userEntity.userId = jArr[i]["userId"].Value;
				userEntity.username = jArr[i]["username"].Value;
				userEntity.displayName = jArr[i]["displayName"].Value;
				userEntity.star = jArr[i]["star"].AsFloat;
				userEntity.level = jArr[i]["level"].AsInt;
				userEntity.sex = jArr[i]["sex"].AsInt;
				userEntity.vipName = jArr[i]["vipName"].Value;
				userEntity.vipId = jArr[i]["vipId"].AsInt;
				userEntity.avatar = jArr[i]["avatar"].Value;
				userEntity.avatarType = jArr[i]["avatarType"].Value;
				userEntity.tel = jArr[i]["tel"].Value;
				userEntity.exp = jArr[i]["exp"].AsDouble;
				userEntity.email = jArr[i]["email"].Value;
				userEntity.state = jArr[i]["state"].AsInt;
				userEntity.type = type;
				userEntity.balanceKMK = jArr[i]["balances"]["KMK"].AsDouble;
				userEntity.balanceKMS = jArr[i]["balances"]["KMS"].AsDouble;
				
				USER_FRIENDS[userId] = userEntity;
			}
		}catch(Exception e)
		{
			Debug.Log(e.Message);
		}
	}

	/// <summary>
	/// Coroutine: reads the friend's public info and reports through the callback either that
	/// friend's user id, when they can be invited, or an empty string.
	/// </summary>
	public static IEnumerator CheckInviteFriend(string friendId, Action<string> callBack)
	{
		WWW w = new WWW(SOCIAL_URL + "user-info/" + friendId);
		yield return w;

		ValidDataInviteFriends(w.text, callBack);
	}

	/// <summary>
	/// Reads the stake from the room last joined on the SmartFox connection. Most zones need ten
	/// times the stake, Chan adds the room's pot on top, and the XocDia zone uses a fixed 1000.
	/// Only online friends whose balance in the room's currency is strictly greater pass. Example:
	/// stake 500 in an ordinary zone gives 5000, and a balance of 6000 passes.
	/// </summary>
	public static void ValidDataInviteFriends(string jsonVal, Action<string> callBack)
	{
		Sfs2X.SmartFox smartFox = Scripts.Network.ConnectionManager.Connection;
		try
		{
			bool result = false;
			SimpleJSON.JSONNode jNode = new SimpleJSON.JSONNode();
			jNode = SimpleJSON.JSON.Parse(jsonVal);

			UserEntity userEntity = new UserEntity();
			userEntity.userId = jNode["userId"].Value;
			userEntity.username = jNode["username"].Value;
			userEntity.star = jNode["star"].AsFloat;
			userEntity.level = jNode["level"].AsInt;
			userEntity.sex = jNode["sex"].AsInt;
			userEntity.vipName = jNode["vipName"].Value;
			userEntity.vipId = jNode["vipId"].AsInt;
			userEntity.avatar = jNode["avatar"].Value;
			userEntity.avatarType = jNode["avatarType"].Value;
			userEntity.tel = jNode["tel"].Value;
			userEntity.exp = jNode["exp"].AsDouble;
			userEntity.email = jNode["email"].Value;
			userEntity.state = jNode["state"].AsInt;
			userEntity.balanceKMK = jNode["balances"]["KMK"].AsDouble;
			userEntity.balanceKMS = jNode["balances"]["KMS"].AsDouble;

			// Any failed condition leaves result false, so the callback gets an empty string
			// rather than nothing.
			if (userEntity.state == USER_STATE_ONLINE && smartFox != null 
			    && smartFox.LastJoinedRoom.ContainsVariable(Syrevia.Vars.CURRENCY_CODE) && smartFox.LastJoinedRoom.ContainsVariable("cash"))
			{
				double cashTable = smartFox.LastJoinedRoom.GetVariable("cash").GetDoubleValue();
				string currencyCode = smartFox.LastJoinedRoom.GetVariable(Syrevia.Vars.CURRENCY_CODE).GetStringValue();
				// Any currency code other than KMK uses the KMS balance.
				double cashFriend = currencyCode == "KMK" ? userEntity.balanceKMK : userEntity.balanceKMS;

				if (smartFox.CurrentZone == Syrevia.Utility.Config.SFS_ZONE_XOC_DIA)
				{
					cashTable = 1000;
				}
				else if(smartFox.CurrentZone == Syrevia.Utility.Config.SFS_ZONE_CHAN)
				{
					double gopGaNuoiPot = smartFox.LastJoinedRoom.ContainsVariable("GopGaNuoi") ? smartFox.LastJoinedRoom.GetVariable("GopGaNuoi").GetDoubleValue() : 0;
					cashTable = cashTable * 10 + gopGaNuoiPot;
				}
				else
				{
					cashTable = cashTable * 10;
				}

				result = cashTable < cashFriend;
			}

			if (callBack != null)
			{
				if (result)
				{
					callBack(userEntity.userId);	
				}
				else
				{
					callBack(string.Empty);
				}
			}
		}
		catch (Exception)
		{
			if (callBack != null)
			{
				callBack(string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Reads room variables without checking that they exist, so this needs a joined room that has
	/// currency, roomname, cash and password variables and a MySelf that has DisplayName.
	/// </summary>
	public static IEnumerator SendInviteRequest(string friendUserId)
	{
		Sfs2X.SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
		string gameName = Syrevia.Utility.Util.GetGameName(sfs.CurrentZone);
		string currencyCode = sfs.LastJoinedRoom.GetVariable(Syrevia.Vars.CURRENCY_CODE).GetStringValue();
		string currencyName = (currencyCode == "KMK") ? "Krao" : "Siling";
		// Host and port fall back to the configured defaults when the player's user variables
		// don't name a game server.
		string currentHost = sfs.MySelf.ContainsVariable("UserGameHost") ? sfs.MySelf.GetVariable("UserGameHost").GetStringValue() : Syrevia.Utility.Config.SFS_DEFAULT_HOST;
		int currentPort = sfs.MySelf.ContainsVariable("UserGamePort") ? sfs.MySelf.GetVariable("UserGamePort").GetIntValue() : Syrevia.Utility.Config.SFS_DEFAULT_TCP_PORT;
		// Placeholders are used out of order: {0} display name, {3} game name, {2} room id, {1}
		// room name, {4} stake, {5} currency name.
		string msg = String.Format("{0} mời bạn chơi {3} tại phòng {2}: [{1}], cược {4} {5}"
		                           , sfs.MySelf.GetVariable("DisplayName").GetStringValue()
		                           , sfs.LastJoinedRoom.GetVariable("roomname").Value
		                           , sfs.LastJoinedRoom.Id
		                           , gameName
		                           , sfs.LastJoinedRoom.GetVariable("cash").Value
		                           , currencyName);
		int roomId = sfs.LastJoinedRoom.Id;
		string password = sfs.LastJoinedRoom.GetVariable("password").Value.ToString();
		
		// The invite carries everything a receiver needs to join: server id, host, port, zone,
		// room id and room password.
		string jsonString = 
			"{\"kind\": \"GameJoinInvite\", \"fromUser\":\"" + Escape(GameUserData.getUserID()) +
				"\", \"toUsers\":[\"" + Escape(friendUserId) + "\"], " +
				"\"content\":{\"msg\":\"" + Escape(msg) + "\", \"game_server_id\":\"" + Escape(GameUserData.getGameServerId()) + 
				"\", \"host\":\"" + Escape(currentHost) + "\" , \"port\":" + currentPort +
				", \"zone_name\":\"" + Escape(sfs.CurrentZone) + 
				"\", \"game_name\":\"" + Escape(gameName) + 
				"\", \"room_id\":" + roomId + 
				", \"password\":\"" + Escape(password) + "\"}}";
		var encoding = new System.Text.UTF8Encoding();

		Dictionary<string, string> postHeader = new Dictionary<string, string>();
		postHeader.Add("Content-Type", "application/json");
		postHeader.Add("Authorization", "Bearer " + GameUserData.getUserToken());
		
		WWW request = new WWW(SOCIAL_URL + "post-user-message",
		                      encoding.GetBytes(jsonString), postHeader);
		yield return request;
	}
	
	public static void CleanFriendList()
	{
		USER_FRIENDS.Clear();
	}

	// The text as the inside of a JSON string: quotes, backslashes and control characters escaped.
	static string Escape(string text)
	{
		var sb = new System.Text.StringBuilder();
		// A null text gives an empty string.
		foreach (char c in text ?? string.Empty)
		{
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
			else sb.Append(c);
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Listeners are optional; the null check allows a notification with none attached.
	/// </summary>
	public void CallBackUpdateFriendRequest()
	{
		if (updateFriendRequest != null)
		{
			updateFriendRequest();
		}
	}
}

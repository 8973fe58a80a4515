/*
 * A Unity pop-up that lists the player's friend relations from UserFriends.USER_FRIENDS, one tab
 * per relation type, and builds a row from a prefab for each matching entry. Each row's accept and
 * remove buttons send a friend action to the server, and a successful action rebuilds the same
 * tab. Show scales the panel in and opens the pending-request tab if it has entries, otherwise the
 * friends tab. Close_OnClick hides the panel only when the click falls outside the content
 * rectangle. The file also holds two serializable list-item data classes and a helper that parses
 * a top-level JSON array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Syrevia.Utility;
using System;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Scripts.Network;
 

namespace Syrevia.Game
{

    public class King7Friends : MonoBehaviour
    {
        public GameObject PanelHolder, PanelContentHolder;
        public Button btnTabFriends, btnTabAwait1, btnTabAwait2;
        public GameObject PanelFriendsHolder, PanelNoItem;
        public Text txtMessNoItem;
        public RectTransform RecFriendsContent;
        private SmartFox sfs;
        public List<FriendItem> lstFriends;
        public GameObject btnFriendEntity;
        private ModalPanel modalPanel;
        public bool isCanvasOverlay;
        public int seletedTabIndex = 1;
 
        void Awake()
        {
			// Without an initialized connection, sfs stays null and no listener is added; the null
			// check in OnDestroy relies on this.
			if (ConnectionManager.IsInitialized)
			{
				sfs = ConnectionManager.Connection;
			}
			else
			{
				return;
			}
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }

        void OnDestroy()
        {
			if (sfs != null) sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }

 
	   
		/// <summary>
		/// Each extension response stops the Waiting spinner, even when its status is false and the
		/// method returns early.
		/// </summary>
		private void ResponseReceived(BaseEvent evt)
		{
			Waiting.Stop();

			SFSObject responseParams = (SFSObject)evt.Params["params"];
			bool status = responseParams.GetBool("status");
			if (!status) return;
            
        }


        public void BtnTab_OnClick(int index)
        {
            // The tab index picks which of the three buttons shows its active sprite. The same
            // index is passed to BindFriends as the relation type, so tab order must match the
            // relation type values.
            btnTabFriends.GetComponentInChildren<Image>().sprite = index == 0 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
            btnTabAwait1.GetComponentInChildren<Image>().sprite = index == 1 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-C-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-C");
            btnTabAwait2.GetComponentInChildren<Image>().sprite = index == 2 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");

            BindFriends(index);
        }
		
		public void BindFriends(int type)
		{
			//destroy item truoc khi add
			foreach (Transform child in RecFriendsContent.transform)
			{
				// Unity destroys these at the end of the frame, so the old rows are still under
				// the content object while the new ones are added.
				GameObject.Destroy(child.gameObject);
			}
			
			//add item
			bool isEmpty = true;
			foreach (KeyValuePair<string, UserEntity> pair in UserFriends.USER_FRIENDS)
			{
				if (pair.Value.type == type)
				{
					//show du lieu
					FriendItem gItem = new FriendItem();
					gItem.userId = pair.Value.userId;
					// The shown name falls back to username when displayName is null or empty.
					gItem.username = string.IsNullOrEmpty(pair.Value.displayName) ? pair.Value.username : pair.Value.displayName;gItem.avatar = pair.Value.avatar;
					gItem.star = pair.Value.star;
					gItem.type = pair.Value.type;
					gItem.state = pair.Value.state;

					gItem.btnAccept = new Button.ButtonClickedEvent();
					// gItem is a new object on each iteration, so each row's closure sends its own
					// type and userId.
					gItem.btnAccept.AddListener(() => { btnAccept_Click(gItem.type, gItem.userId); });

					gItem.btnRemove = new Button.ButtonClickedEvent();
					gItem.btnRemove.AddListener(() => { btnRemove_Click(gItem.type, gItem.userId); });

					AddBtnFriendToList(gItem, type);
					isEmpty = false;

				}				

			}


			// When no entry matches the type, the empty-message panel is shown in place of the
			// list.
			PanelNoItem.SetActive(isEmpty);
			PanelFriendsHolder.SetActive(!isEmpty);


		}

 


		//add item vao list
		private void AddBtnFriendToList(FriendItem item, int type)
		{
			GameObject obj = GameObject.Instantiate(btnFriendEntity);
			FriendEntity entity = obj.GetComponent<FriendEntity>();
			
			entity.username.text = item.username;
            entity.imgState.sprite = item.state == UserFriends.USER_STATE_OFFLINE ? Resources.Load<Sprite>("Sprites/Lobby/banchoi-full") : Resources.Load<Sprite>("Sprites/Lobby/banchoi-avlable"); 
            StartCoroutine(Util.LoadAvatar(entity.imgAvatar, item.avatar));

			// Star fill example: star = 3.5 gives full stars for i = 0 to 2 and a half fill at i =
			// 3, with star 5 empty. With star = 4, i = 4 fails both tests because floor and
			// ceiling are both 4, so it is empty. Values above 5 fill all five stars. StarHolder
			// needs five children, each with an Image child.
			for (int i = 0; i < 5; i++)
			{
				if (i + 1 <= item.star)
				{
					entity.StarHolder.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount = 1;
				}
				else if (i == Math.Floor(item.star) && (i + 1) == Math.Ceiling(item.star)) //neu phan nguyen < star < cao nhat
				{
					entity.StarHolder.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount = (float)(item.star - Math.Floor(item.star));
				}
				else
				{
					entity.StarHolder.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount = 0;
				}
			}
			
			entity.btnAccept.onClick = item.btnAccept;
			entity.btnRemove.onClick = item.btnRemove;

			// The accept button appears only on rows of the awaiting-acceptance type.
			entity.btnAccept.gameObject.SetActive(type == UserFriends.RELATION_TYPE_ACCEPT_AWAIT);

			//if type = friend hoac await => chi co nut huy kb
			if (type == UserFriends.RELATION_TYPE_FRIEND || type == UserFriends.RELATION_TYPE_REQUEST_AWAIT)
			{
				// Other relation types keep the remove label from the prefab.
				entity.btnRemove.GetComponentInChildren<Text>().text = "Bỏ kết bạn";
			}
			
			// SetParent keeps the world transform by default, so the scale is set again after
			// parenting.
			obj.transform.SetParent(RecFriendsContent);
			obj.transform.localScale = new Vector3(1f, 1f,0f);
		}


        public void btnAccept_Click(int type, string userId)
		{
			// For any other type this method does nothing. On success it rebuilds the current tab.
			if (type == UserFriends.RELATION_TYPE_ACCEPT_AWAIT)
            {
				StartCoroutine(UserFriends.FriendsAction(GameUserData.getUserID(), userId, UserFriends.USERFRIEND_ACTION_ACCEPT, (success) =>
				{
					if(success)
					{
						BtnTab_OnClick(type);
					}
				}));

                

			}

		}
        public void btnRemove_Click(int type, string userId)
        {
			// Friends are deleted, and every other relation type is rejected.
			int actionType = type == UserFriends.RELATION_TYPE_FRIEND ? UserFriends.USERFRIEND_ACTION_DELETE : UserFriends.USERFRIEND_ACTION_REJECT;

			StartCoroutine(UserFriends.FriendsAction(GameUserData.getUserID(), userId, actionType, (success) =>
			{
				if (success)
				{
					BtnTab_OnClick(type);

				}
			}));
		}

		 

		public void Close_OnClick()
		{
			RectTransform rectTransform = PanelHolder.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>();
			// An overlay canvas uses screen coordinates directly. Otherwise the mouse position is
			// converted to world space so it can be compared with the world corners.
			Vector2 localMousePosition = isCanvasOverlay ? Input.mousePosition : Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector3[] worldCorners = new Vector3[4];
			rectTransform.GetWorldCorners(worldCorners);

			// Corner 0 is bottom-left and corner 2 is top-right. A click inside the content does
			// nothing.
			if (localMousePosition.x < worldCorners[0].x || localMousePosition.x > worldCorners[2].x || localMousePosition.y < worldCorners[0].y || localMousePosition.y > worldCorners[2].y)
			{
				StartCoroutine(Hide());
			}



		}

		public void Show()
		{
			modalPanel = ModalPanel.Instance();

			PanelHolder.SetActive(true);
			lstFriends.Clear();

			// show animation
			GameObject _panelContent = PanelHolder.transform.GetChild(0).gameObject;
			_panelContent.transform.localScale = Vector3.zero;
			// Moving the panel to the last sibling draws it above its siblings.
			transform.SetAsLastSibling();
			StartCoroutine(Commons.MoveObjectToPos(_panelContent, _panelContent.transform.position, Vector3.one, 0.3f, true));
			// Pending incoming requests take priority over the friend list when the panel opens.
			if (UserFriends.GetFriendsByRelationType(UserFriends.RELATION_TYPE_ACCEPT_AWAIT).Count > 0) {
                BtnTab_OnClick(UserFriends.RELATION_TYPE_ACCEPT_AWAIT);
            }
            else
            {
                BtnTab_OnClick(UserFriends.RELATION_TYPE_FRIEND);
            }
		}

		public IEnumerator Hide()
		{
			GameObject _panelContent = PanelHolder.transform.GetChild(0).gameObject;
			_panelContent.transform.localScale = Vector3.one;
			StartCoroutine(Commons.MoveObjectToPos(_panelContent.gameObject, _panelContent.transform.position, Vector3.zero, 0.3f, true));
			// The 0.4 s wait outlasts the 0.3 s shrink animation, so the panel is deactivated only
			// after the animation ends.
			yield return new WaitForSeconds(0.4f);
			PanelHolder.SetActive(false);
		}

		private void GetInfo()
		{
			// The spinner started here is stopped by ResponseReceived.
			Waiting.Start();



		}

	}
}

[System.Serializable]
public class FacebookFriendItem
{
	public string id;
	public string name;
	public string url;
	public bool selected;
	public Button.ButtonClickedEvent inviteClick;
}
[System.Serializable]
public class GameListItem
{
	public string gameZone;
	public string name;
	public string serverId;
	public string host;
	public int port;
	public Button.ButtonClickedEvent showTableGame;
	public Sprite icon;
	public Sprite iconActive;
	public Sprite iconDisable;
}
public class JsonHelper
{
	public static T[] getJsonArray<T>(string json)
	{
		// JsonUtility cannot parse a top-level array, so the JSON is wrapped in an object whose
		// field name matches Wrapper.array. For example, "[1,2]" becomes { "array": [1,2]}.
		string fixed_json = "{ \"array\": " + json + "}";
		Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(fixed_json);
		return wrapper.array;
	}

	[Serializable]
	private class Wrapper<T>
	{
		public T[] array;
	}
}

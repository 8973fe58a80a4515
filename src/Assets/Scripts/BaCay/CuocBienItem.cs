/*
 * One pending side-bet row: OK sends its stored bet rate and player number to the last joined
 * room's extension, and either button destroys the row, hiding the parent holder when it was the
 * last.
 */
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using Scripts.Network;
namespace Syrevia.BaCay
{
	public class CuocBienItem : MonoBehaviour {

		public Text txtName, txtCash;
		public Button btnOk, btnCancel;
		
		/// <summary>
		/// Stored by Load only so Ok_OnClick can send them back; both stay zero if Load never ran.
		/// </summary>
		int noFromPlayer,betRate;
		
		
		public void Load (string name, int noFromPlayer, int betRate, double betCash) {
			this.txtName.text = name;
			this.txtCash.text = "$" + Commons.GetFriendlyNumber(betCash);
			this.noFromPlayer = noFromPlayer;
			this.betRate = betRate;
		}
		
		
		public void Ok_OnClick() {
			ISFSObject param = SFSObject.NewInstance();
			param.PutInt("betRate",betRate);
			param.PutInt("noFromPlayer",noFromPlayer);
			SmartFox connection = Scripts.Network.ConnectionManager.Connection;
			connection.Send(new ExtensionRequest("PLAYER_CUOC_BIEN_CONFIRM", param, connection.LastJoinedRoom));
			RemoveItem();
		}
		
		public void Cancel_OnClick() {
			RemoveItem();
		}
		
		void RemoveItem() {
			CuocBienHolder holder = transform.parent.GetComponent<CuocBienHolder>();
			// A count of 1 means this row was the holder's only child.
			int count = holder.transform.childCount;
			Destroy(gameObject);
			if (count == 1)
				holder.Hide();
		}
		
	}
}

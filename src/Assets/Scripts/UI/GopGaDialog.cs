/*
 * Popup that asks the player to pay the table's contribution amount before joining. Show writes
 * the amount and grows the first child of _panelContent from zero scale. Hide shrinks it and
 * deactivates the panel after 0.4 seconds. Accepting sends a PLAYER_READY request to the last
 * joined room, and cancelling re-enables the GameManager's back button. Both then hide the popup.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class GopGaDialog : MonoBehaviour
    {
        public GameObject _panelContent;
        public Text _txtContent;

        public void Accept_OnClick()
        {
            var g = GameObject.FindGameObjectWithTag("GameManager").GetComponent<Chan.GameManager>();
            ISFSObject data = SFSObject.NewInstance();
            // Sends the opposite of the current ready flag of ListPlayers[0], so each accept
            // toggles that flag.
            data.PutBool(Chan.Constants.PARS_IS_READY, !g.ListPlayers[0].IsReady);
            g.sfs.Send(new ExtensionRequest("PLAYER_READY", data, g.sfs.LastJoinedRoom));
            StartCoroutine(Hide());
        }

        public void Cancel_OnClick()
        {
            var g = GameObject.FindGameObjectWithTag("GameManager").GetComponent<Chan.GameManager>();
            g._btnBack.GetComponent<Button>().interactable = true;
            StartCoroutine(Hide());

        }

        public void Panel_OnClick()
        {
            RectTransform rt = _panelContent.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 mousePosition = Input.mousePosition;
            Vector3[] corners = new Vector3[4];
            // corners[0] is bottom-left and corners[2] is top-right. A click outside that box
            // closes the dialog, and a click inside it does nothing.
            rt.GetWorldCorners(corners);
            // Returns the rect transform's 4 corners in world space
            if ((mousePosition.x < corners[0].x || mousePosition.x > corners[2].x ||
                 mousePosition.y < corners[0].y || mousePosition.y > corners[2].y))
                StartCoroutine(Hide());
        }

        public void Show(double tienGa)
        {
            _txtContent.text = string.Format("Tham gia bàn này phải góp gà: ${0}", tienGa);
            _panelContent.SetActive(true);
            _panelContent.transform.GetChild(0).localScale = Vector3.zero;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.transform.GetChild(0).gameObject, _panelContent.transform.GetChild(0).position, Vector3.one, 0.3f));
        }

        public IEnumerator Hide()
        {
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.transform.GetChild(0).gameObject, _panelContent.transform.GetChild(0).position, Vector3.zero, 0.3f));
            // Waits 0.4 s, longer than the 0.3 s shrink animation, so the panel is deactivated
            // only after the shrink is shown.
            yield return new WaitForSeconds(0.4f);
            _panelContent.SetActive(false);
        }

    }
}

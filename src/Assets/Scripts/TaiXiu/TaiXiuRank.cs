/*
 * Shows a ranking popup built from a server array. Show starts a coroutine that clears the old
 * rows, then adds one RankItem prefab per array entry in array order. Each row gets a medal sprite
 * for the first three places, an avatar loaded in the background, a display name and a cash
 * figure. Close_OnClick hides the popup through a shrink coroutine, but only when the click lands
 * outside the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Syrevia.Utility;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;

namespace Syrevia.TaiXiu
{
    public class TaiXiuRank : MonoBehaviour {
        public GameObject goRankPanel;
        public GameObject goRankContent;

        public TaiXiuRank() { }

        public void Show(ISFSArray rankArray) {
            StartCoroutine(show(rankArray));
        }

        IEnumerator show (ISFSArray rankArray) {
            goRankPanel.SetActive (true);
            // Scale starts at zero so the panel is hidden until the animation call near the end of
            // show runs.
            goRankPanel.transform.GetChild (0).localScale = Vector3.zero;

            // Destroy is deferred to the end of the frame, so childCount stays fixed while this
            // loop walks forward.
            for (int i = 0; i < goRankContent.transform.GetChild (0).childCount; i++) {
                Destroy (goRankContent.transform.GetChild (0).GetChild (i).gameObject);
            }

            for (int i = 0; i < rankArray.Size (); i++) {

                ISFSObject rObj = rankArray.GetSFSObject (i);

                GameObject item = (GameObject)Instantiate(Resources.Load ("Prefaps/TaiXiu/RankItem"));
                item.transform.SetParent(goRankContent.transform.GetChild (0));
                item.transform.localScale = Vector3.one;

                // Only indexes 0, 1 and 2 get a medal sprite; every later row hides its medal
                // image.
                if (i == 0) {
                    item.transform.GetChild (0).GetComponent<Image> ().sprite = Resources.Load<Sprite> ("Sprites/Game/ppup-xephang-1");
                }
                else if (i == 1) {
                    item.transform.GetChild (0).GetComponent<Image> ().sprite = Resources.Load<Sprite> ("Sprites/Game/ppup-xephang-2");
                }
                else if (i == 2) {
                    item.transform.GetChild (0).GetComponent<Image> ().sprite = Resources.Load<Sprite> ("Sprites/Game/ppup-xephang-3");
                }
                else {
                    item.transform.GetChild (0).GetComponent<Image> ().enabled = false;
                }

                // The avatar loads in its own coroutine, so rows appear before their images
                // arrive.
                StartCoroutine(Util.LoadAvatar(item.transform.GetChild (1).GetChild (0).GetComponent<Image>(), rObj.GetUtfString("userAvatar")));

                item.transform.GetChild (2).GetComponent<Text>().text = rObj.GetUtfString("displayName");
                // "N0" uses the current culture, with group separators and no decimals; with
                // en-US, 1234567.6 shows as "1,234,568".
                item.transform.GetChild (3).GetComponent<Text>().text = rObj.GetDouble("userCashAffect").ToString ("N0");
            }

            StartCoroutine (Commons.MoveObjectToLocalPos (goRankPanel.transform.GetChild (0).gameObject, goRankPanel.transform.GetChild (0).localPosition, Vector3.one, 0.3f));

            // Waits one frame so the destroyed rows are gone and the new ones are in place before
            // scrolling.
            yield return null;

            ScrollRect sr = goRankContent.GetComponent<ScrollRect> ();
            sr.ScrollToTop ();
        }

        public void Close_OnClick () {
            RectTransform rt = goRankPanel.transform.GetChild (0).GetComponent<RectTransform> ();
            Vector2 mousePos = Input.mousePosition;
            Vector3[] corners = new Vector3[4];

            rt.GetWorldCorners (corners);

            // GetWorldCorners fills index 0 with the bottom-left corner and index 2 with the
            // top-right corner, so this test is true only for a click outside the panel.
            if (mousePos.x < corners[0].x || mousePos.x > corners[2].x || mousePos.y < corners[0].y || mousePos.y > corners[2].y) {
                StartCoroutine(hide());
            }
        }

        IEnumerator hide () {
            goRankPanel.transform.GetChild (0).localScale = Vector3.one;
            StartCoroutine (Commons.MoveObjectToLocalPos (goRankPanel.transform.GetChild (0).gameObject, goRankPanel.transform.GetChild (0).localPosition, Vector3.zero, 0.3f));

            // Waits 0.4 s, longer than the 0.3 passed to the animation call, before the panel is
            // deactivated.
            yield return new WaitForSeconds (0.4f);

            goRankPanel.SetActive (false);
        }
    }
}

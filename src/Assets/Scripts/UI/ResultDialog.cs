/*
 * Popup that shows a result message with a scale animation. Show sets the text and grows the first
 * child of _panelContent from zero scale over 0.3 seconds. Hide shrinks it again and deactivates
 * the panel after 0.4 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class ResultDialog : MonoBehaviour
    {
        public GameObject _panelContent;
        public Text _txtContent;

        /// <summary>
        /// Clicks on the backdrop are ignored, so they do not close the popup.
        /// </summary>
        public void Panel_OnClick()
        {
        }

        public void Show(string message)
        {
            _txtContent.text = message;
            _panelContent.SetActive(true);
            _panelContent.transform.GetChild(0).localScale = Vector3.zero;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.transform.GetChild(0).gameObject,
                _panelContent.transform.GetChild(0).position, Vector3.one, 0.3f));
        }

        public IEnumerator Hide()
        {
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.transform.GetChild(0).gameObject,
                _panelContent.transform.GetChild(0).position, Vector3.zero, 0.3f));
            yield return new WaitForSeconds(0.4f);
            _panelContent.SetActive(false);
        }
    }
}

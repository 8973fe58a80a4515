/*
 * Shows a text popup in front of its siblings for a given number of seconds. Calling _Show again
 * while the popup is up stops the pending Hide coroutine, so the new text gets its full time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class Message : MonoBehaviour
    {
        public Text txtMessage;

        private Coroutine _hideCoroutine;

        public void _Show(string text, float seconds)
        {
            txtMessage.text = text;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            if (_hideCoroutine != null)
            {
                StopCoroutine(_hideCoroutine);
            }
            _hideCoroutine = StartCoroutine(Hide(seconds));
        }

        IEnumerator Hide(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // The handle is cleared before hiding, so a later _Show does not try to stop a
            // coroutine that has already finished.
            _hideCoroutine = null;
            gameObject.SetActive(false);
        }
    }
}

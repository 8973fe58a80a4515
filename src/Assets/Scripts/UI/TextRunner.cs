/*
 * Scrolls a UI Text to the left in a loop when its content is too long. Setting Text2Display moves
 * the text back to its rest position and decides whether it runs. Update moves it at speed units
 * per second and jumps it back once it has gone distance units.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class TextRunner : MonoBehaviour
    {
        public int maxLength = 12;
        public float speed = 30f;
        public float distance = 200f;

        private Text _text;
        private Vector3 _startPos;
        private bool _isStarted;

        public string Text2Display
        {
            set
            {
                // The first assignment caches the Text and records the rest position, and every
                // later assignment returns the text to that position.
                if (_text == null)
                {
                    _text = GetComponent<Text>();
                    _startPos = transform.localPosition;
                }
                _text.text = value;
                transform.localPosition = _startPos;
                _isStarted = IsRunning(value);
            }
        }

        protected virtual bool IsRunning(string value)
        {
            // With the default maxLength of 12, a 13-character text scrolls and a 12-character
            // text stays still.
            return value != null && value.Length > maxLength;
        }

        void Update()
        {
            if (!_isStarted)
            {
                return;
            }
            Vector3 pos = transform.localPosition;
            pos.x -= speed * Time.deltaTime;
            // With the defaults, speed 30 and distance 200, one pass lasts about 6.7 s before it
            // jumps back.
            if (pos.x < _startPos.x - distance)
            {
                pos.x = _startPos.x;
            }
            transform.localPosition = pos;
        }
    }
}

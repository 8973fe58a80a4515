using UnityEngine;

namespace Syrevia
{
    // The feedback (góp ý) popup of a screen.
    public class GopYDialog : MonoBehaviour
    {
        /// <summary>
        /// Returns the first active GopYDialog in the loaded scenes, or null if there is none.
        /// </summary>
        public static GopYDialog Instance()
        {
            return FindObjectOfType<GopYDialog>();
        }
    }
}

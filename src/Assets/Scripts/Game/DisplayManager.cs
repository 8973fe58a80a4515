/*
 * Finds the DisplayManager in the loaded scene anew on each call; the result is null when none is
 * active.
 */
using UnityEngine;

namespace Syrevia
{
    // The screen's display manager.
    public class DisplayManager : MonoBehaviour
    {
        public static DisplayManager Instance()
        {
            return FindObjectOfType<DisplayManager>();
        }
    }
}

/*
 * Extension methods jump a ScrollRect to one edge by setting its normalized position: vertical 1
 * is the top, vertical 0 the bottom, and horizontal 1 the right.
 */
using UnityEngine.UI;

namespace Syrevia
{
    public static class ScrollRectExtensions
    {
        public static void ScrollToTop(this ScrollRect scrollRect)
        {
            scrollRect.verticalNormalizedPosition = 1f;
        }

        public static void ScrollToBottom(this ScrollRect scrollRect)
        {
            scrollRect.verticalNormalizedPosition = 0f;
        }

        public static void ScrollToRight(this ScrollRect scrollRect)
        {
            scrollRect.horizontalNormalizedPosition = 1f;
        }
    }
}

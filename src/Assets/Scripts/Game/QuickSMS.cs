/*
 * Opens the device's SMS composer through an sms: URL built from the static number and body, and
 * does nothing while number is empty.
 */
using UnityEngine;

namespace Syrevia
{
    public static class QuickSMS
    {
        public static string number = string.Empty;
        public static string content = string.Empty;

        public static void Show()
        {
            if (string.IsNullOrEmpty(number))
            {
                return;
            }
            Application.OpenURL("sms:" + number + "?body=" + content);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace Syrevia.Chan
{
    public static class Utils
    {
        /// <summary>
        /// Returns the member's DescriptionAttribute text, else its ToString(). A struct that is
        /// not an enum throws ArgumentException. A value with no named member finds nothing and
        /// falls back to ToString().
        /// </summary>
        public static string GetDescription<T>(this T enumerationValue) where T : struct
        {
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            //Tries to find a DescriptionAttribute for a potential friendly name for the enum
            var memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                var attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    //Pull out the description value
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            //If we have no description attribute, just return the ToString of the enum
            return enumerationValue.ToString();
        }

        /// <summary>
        /// quay gameObject theo angles(degree) trong timeMove(second)
        /// </summary>
        /// <param name="gObject">game object cần quay</param>
        /// <param name="angles">degree</param>
        /// <param name="timeMove">second</param>
        /// <returns></returns>
        public static IEnumerator Rotate(GameObject gObject, float angles, float timeMove)
        {
            // The step count is the number of frames at the current frame time, at least 1, so a
            // zero or short timeMove still turns the full angle. Example: 0.5 s at 0.02 s per
            // frame gives 25 steps of 3.6 degrees for 90.
            int step = Math.Max(1, Convert.ToInt32(timeMove / Time.deltaTime));
            float stepAngle = step > 0 ? angles / step : angles;
            while (step > 0)
            {
                gObject.transform.Rotate(0, 0, stepAngle);
                step--;
                yield return null;
            }
        }

        /// <summary>
        /// True when four adjacent entries share a card name (id / 4) and any of them is in
        /// listCardChiu. listCard must be sorted so that copies sit together; fewer than four cards
        /// gives false.
        /// </summary>
        public static bool CoChiu(List<int> listCard, List<int> listCardChiu)
        {
            int count = listCard.Count;
            for (int i = 0; i < count - 3; i++)
            {
                if ((listCard[i] / 4 == listCard[i + 1] / 4) && (listCard[i] / 4 == listCard[i + 2] / 4) && (listCard[i] / 4 == listCard[i + 3] / 4))
                    if (listCardChiu.Contains(listCard[i]) || listCardChiu.Contains(listCard[i + 1]) || listCardChiu.Contains(listCard[i + 2]) || listCardChiu.Contains(listCard[i + 3]))
                        return true;
            }
            return false;
        }
    }
}

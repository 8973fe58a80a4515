using System.Collections.Generic;
using UnityEngine;

namespace Syrevia.QuaySo
{
    // Cấu hình vòng quay của một loại tiền: phí quay và 16 phần thưởng
    public class AwardConfig
    {
        public string CurrencyCode;
        public double Quay1LanFee;
        public double Quay10LanFee;
        public List<AwardConfigItem> AwardList;
    }

    public class AwardConfigItem
    {
        public string itemID;
        public string title;
        /// <summary>
        /// Level 0 marks an important item: a longer pause near the stop and nine blinks instead of
        /// three.
        /// </summary>
        public int importantLevel;
        public Texture2D icon;
        public Texture2D icon_inactive;
        public bool isLoadIconDone;
        public bool isLoadIconInactiveDone;
    }
}

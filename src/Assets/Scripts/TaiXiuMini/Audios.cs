/*
 * Holds sound clip keys as public static strings that other code reads by name. The fields are not
 * readonly, so any code can reassign a key at run time.
 */
using System;

namespace Syrevia.TaiXiuMini
{
    public class Audios {
        public static String AUDIO_AN_BAI = "an_bai";
        public static String AUDIO_BOC_BAI = "boc_bai";
        public static String AUDIO_CHIA_BAI = "chia_bai";
        public static String AUDIO_DAT_TIEN = "dat_tien";
        public static String AUDIO_HA_BAI = "ha_bai";
        public static String AUDIO_LOSE = "lose";
        public static String AUDIO_MO_BAT = "mo_bat";
        public static String AUDIO_TICK_TOCK = "tick_tock_loop";
        public static String AUDIO_WINNER = "winer";
        public static String AUDIO_XEP_BAI = "xep_bai";
        public static String AUDIO_XOC_DIA = "xoc_dia";
       
    }
}

/*
 * Names of the sound clips that Tiến lên plays.
 */
namespace Syrevia.TLMN
{
    public class Audios
    {
        public static string AUDIO_CHIA_BAI = "chia_bai";
        public static string AUDIO_HA_BAI = "ha_bai";
        public static string AUDIO_LOSE = "lose";
        public static string AUDIO_WINNER = "winer";
    }
}

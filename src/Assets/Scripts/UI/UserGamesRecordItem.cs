/*
 * Shows one game's play record. Callers fill the public Text fields for name, plays, wins, win
 * rate and level, and SetIcon picks the icon. SetIcon compares the zone name against eleven Config
 * zone constants in turn. It loads the matching sprite from a fixed path under a Resources folder
 * into GameIcon.
 */
using UnityEngine;
using UnityEngine.UI;
using Syrevia.Utility;
using Syrevia;
namespace Syrevia
{
    public class UserGamesRecordItem : MonoBehaviour
    {
        public Image GameIcon;
        public Text GameName;
        public Text TotalPlays;
        public Text TotalWins;
        public Text WinRate;
        public Text Level;
        public Text LevelLabel;

        /// <summary>
        /// Uses string equality, and the first matching branch wins. A zone equal to none of the
        /// constants leaves whatever sprite GameIcon already had. Resources.Load returns null when
        /// no asset exists at the path, so a wrong path clears the sprite instead of failing.
        /// </summary>
        public void SetIcon(string ZoneName)
        {
            if (ZoneName == Config.SFS_ZONE_BA_CAY)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_bacay");
            }
            else if (ZoneName == Config.SFS_ZONE_CHAN)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_chan");
            }
            else if (ZoneName == Config.SFS_ZONE_CO_TUONG)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_cotuong");
            }
            else if (ZoneName == Config.SFS_ZONE_CO_UP)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_coup");
            }
            else if (ZoneName == Config.SFS_ZONE_LIENG)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_lieng");
            }
            else if (ZoneName == Config.SFS_ZONE_MAU_BINH)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_maubinh");
            }
            else if (ZoneName == Config.SFS_ZONE_SAM_LOC)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_sam");
            }
            else if (ZoneName == Config.SFS_ZONE_TA_LA)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_tala");
            }
            else if (ZoneName == Config.SFS_ZONE_TLMN)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_tienlen");
            }
            else if (ZoneName == Config.SFS_ZONE_XI_TO)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_xito");
            }
            else if (ZoneName == Config.SFS_ZONE_XOC_DIA)
            {
                GameIcon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/icon_xocdia");
            }
        }


    }
}

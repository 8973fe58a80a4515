using UnityEngine;
using Syrevia.Utility;

namespace Syrevia.Game
{
    // Root of the home screen "Syrevia Games": one button per game zone.
    public class King7GamesController : King7ZoneController
    {
        public GameObject gameList;

        // The zones Util.LoadTableGame knows that have code.
        private static readonly string[] gameZones =
        {
            Config.SFS_ZONE_TLMN,
            Config.SFS_ZONE_SAM_LOC,
            Config.SFS_ZONE_LIENG,
            Config.SFS_ZONE_TAI_XIU,
        };

        protected override void Awake()
        {
            base.Awake();
            if (sfs == null)
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            foreach (string zone in gameZones)
            {
                GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/GameEntity"));
                g.name = zone;
                GameEntity game = g.GetComponent<GameEntity>();
                game.gamezone = zone;
                game.button.onClick.AddListener(() => JoinOtherZone(game.gamezone, "Syrevia Lobby"));
                g.transform.SetParent(gameList.transform);
                g.transform.localScale = Vector3.one;
            }
        }
    }
}

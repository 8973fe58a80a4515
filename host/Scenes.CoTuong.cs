// The start's part of Unity: the "CoTuong Game" scene (Cờ tướng): the same table as Cờ úp's (see Scenes.CoUp.cs)
// under the Cờ tướng GameManager, whose draw and resign buttons sit in holders.
using Syrevia.CoTuong;
using UnityEngine.StandIn;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void CoTuong()
        {
            ChessTable t = Chess(new UnityEngine.GameObject("GameManager").AddComponent<ButtonManager>());
            Engine.Add<GameManager>(t.Root, gm =>
            {
                gm._players = t.Players;
                gm._board = t.Board;
                gm._boardCanMove = t.BoardCanMove;
                gm._playerChatAnim = t.ChatAnim;
                gm.onlineGift = t.Gift;
                gm._txtTableName = t.TableName;
                gm._txtWaitPlayer = t.WaitPlayer;
                gm._btnReady = t.Ready;
                gm._xinHoaButtonHolder = t.XinHoa.gameObject;
                gm._xinThuaButtonHolder = t.XinThua.gameObject;
            });
        }
    }
}

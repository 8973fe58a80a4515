// The start's part of Unity: the "CoUp Game" scene (Cờ úp). Its root is the game's GameManager on the object tagged
// "GameManager", with its AudioSource and the ButtonManager the buttons call; 2 seats (seat 0 is the local user, or
// the red side for a spectator), the board the pieces are created on and the layer of move hints, both inside a frame
// the board is fitted to, one chat animator per seat and the in-table widgets.
using Syrevia.CoUp;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        // What both chess tables hold, for the GameManager of either game.
        public class ChessTable
        {
            public GameObject Root, Canvas, Board, BoardCanMove, ChatAnim, Ready;
            public Player[] Players;
            public OnlineGift Gift;
            public Text TableName, WaitPlayer;
            public Button XinHoa, XinThua;
        }

        public static void CoUp()
        {
            ChessTable t = Chess(new GameObject("GameManager").AddComponent<ButtonManager>());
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
                gm._btnXinHoa = t.XinHoa;
                gm._btnXinThua = t.XinThua;
            });
        }

        public static ChessTable Chess(ButtonManager buttons)
        {
            Widgets();
            var t = new ChessTable { Root = buttons.gameObject };
            t.Root.tag = "GameManager";
            t.Root.AddComponent<AudioSource>();
            t.Canvas = Obj(null, "Canvas");
            t.Players = Seats<Player>(t.Canvas, new[] { new Vector3(0f, -400f), new Vector3(0f, 400f) }, out t.ChatAnim, (p, i) => p.turnActive = Obj(p.gameObject, "turnActive", false));
            t.Gift = Engine.Add<OnlineGift>(Obj(t.Canvas, "OnlineGift", false));

            // The board, 9 x 10 squares of 60, fitted to its 648 x 720 frame.
            GameObject frame = Obj(t.Canvas, "BoardFrame");
            ((RectTransform)frame.transform).sizeDelta = new Vector2(648f, 720f);
            t.Board = Obj(frame, "Board");
            t.BoardCanMove = Obj(frame, "BoardCanMove");
            ((RectTransform)t.Board.transform).sizeDelta = ((RectTransform)t.BoardCanMove.transform).sizeDelta = new Vector2(540f, 600f);

            t.TableName = Obj<Text>(t.Canvas, "txtTableName");
            t.WaitPlayer = Obj<Text>(t.Canvas, "txtWaitPlayer");
            t.Ready = Btn(t.Canvas, "btnReady", buttons.Ready_OnClick, false).gameObject;
            t.XinHoa = Btn(t.Canvas, "btnXinHoa", buttons.XinHoa_OnClick, false);
            t.XinThua = Btn(t.Canvas, "btnXinThua", buttons.XinThua_OnClick, false);
            TableButtons(t.Canvas, buttons.Back_OnClick, Object.FindObjectOfType<CaptureScreen>().Show);
            return t;
        }
    }
}

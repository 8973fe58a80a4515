/*
 * One playing card on the table. Setting CardNumber, 1 to 52, derives the suit from number % 4 and
 * the rank from ceil(number / 4), then loads the matching face sprites, while OrderInLayer stacks
 * the body and face renderers. Pointer handling runs in three steps that share state, so they must
 * run in order. MouseDown records the start position and grab offset. MouseDrag moves the card
 * and, during the sending phase, fans out the phoms it can join and highlights the one it
 * overlaps. MouseUp turns the gesture into a send, a select or a reorder of the hand. MoveCard
 * animates position and scale with one coroutine at a time.
 */
using Syrevia.TLMN;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Scripts.Network;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;

namespace Syrevia.TaLa
{
    public class Card : MonoBehaviour
    {
        #region Khai báo thành phần quân bài

        public SpriteRenderer So;
        public SpriteRenderer HoaNhoDuoi;
        public SpriteRenderer HoaNhoPhai;
        public SpriteRenderer HoaTo;
        public SpriteRenderer Anh;
        public SpriteRenderer Border;

        #endregion

        #region Các giá trị của quân bài

        /// <summary>
        /// Also serves as the card's key elsewhere: card n is found at manager._cards[n - 1].
        /// </summary>
        private int _cardNumber;
        public int CardNumber
        {
            get
            {
                return _cardNumber;
            }
            set
            {
                _cardNumber = value;
                // Every assignment reloads the face sprites, even when the number is unchanged.
                LoadCard();
            }
        }

        private int _orderInLayer;
        public int OrderInLayer
        {
            get
            {
                return _orderInLayer;
            }
            set
            {
                _orderInLayer = value;
                // Each card takes two sorting slots, the body at 2n and all face parts at 2n+1;
                // e.g. OrderInLayer 3 gives body 6 and faces 7, under the next card's body at 8.
                GetComponent<SpriteRenderer>().sortingOrder = value * 2;
                So.sortingOrder = value * 2 + 1;
                HoaNhoDuoi.sortingOrder = value * 2 + 1;
                HoaNhoPhai.sortingOrder = value * 2 + 1;
                HoaTo.sortingOrder = value * 2 + 1;
                Anh.sortingOrder = value * 2 + 1;
                Border.sortingOrder = value * 2 + 1;
            }
        }
        /// <summary>
        /// SelectCardForThrow does nothing unless this is IN_USER.
        /// </summary>
        public CardState _cardState = CardState.NO_CARD;
        /// <summary>
        /// When false, all three pointer steps return at once, so the card cannot be dragged or
        /// selected.
        /// </summary>
        public bool _inUser = false;
        /// <summary>
        /// Selection flag read by the ButtonManager actions and cleared by single-selection and
        /// SwapCard.
        /// </summary>
        public bool _wasSeleted = false;

        #endregion

        #region Khai báo các biến bên trong thuộc tính click card

        private Vector3 screenPoint;
        private Vector3 offset;
        private Vector3 curScreenPoint;
        Vector3 curPosition;
        private Vector3 oldPosition;
        /// <summary>
        /// Recomputed at each MouseDown from whether the chat panel is open, and checked again in
        /// drag and release.
        /// </summary>
        private bool CanSelect = true;

        #endregion

        #region Khai báo các biến cục bộ của Card

        private Coroutine _coroutine;
        private GameManager manager;
        private bool _isSelectCardFlipToSend = false;
        /// <summary>
        /// The phoms this card may be sent to, fetched when the drag first crosses the send line
        /// and dropped on release.
        /// </summary>
        private List<CardSend> csList;
        /// <summary>
        /// The currently highlighted send target, always one of the csList entries or null.
        /// </summary>
        private CardSend _cardFlipSend = null;

        #endregion

        #region Khởi tạo Card

        private void Awake()
        {
            // Cached once here for the drag code; the select methods look the GameManager up again
            // by tag.
            manager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        }

        private void LoadCard()
        {
            // Hàm Load ra hình ảnh theo _cardNumber của quân bài
            int _chats = _cardNumber % 4;
            string sChat = string.Empty;
            string sMau = string.Empty;
            // Suit comes from number % 4, e.g. card 5 gives 1 = "co"/"do" and card 4 gives 0 =
            // "bich"/"den".
            switch (_chats)
            {
                case 0:
                    sChat = "bich";
                    sMau = "den";
                    break;
                case 1:
                    sChat = "co";
                    sMau = "do";
                    break;
                case 2:
                    sChat = "ro";
                    sMau = "do";
                    break;
                case 3:
                    sChat = "tep";
                    sMau = "den";
                    break;
            }

            // Rank is the ceiling of number / 4, so 1–4 are rank 1 ("at") and 49–52 rank 13 ("k");
            // e.g. card 5 gives 2 and the name "2do". A number outside 1–52 leaves sSo empty, so
            // the lookup finds no sprite.
            int _sos = (int)System.Math.Ceiling((double)(_cardNumber / 4f));
            string sSo = string.Empty;
            switch (_sos)
            {
                case 1:
                    sSo = string.Format("at{0}", sMau);
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    sSo = string.Format("{0}{1}", _sos, sMau);
                    break;
                case 11:
                    sSo = string.Format("j{0}", sMau);
                    break;
                case 12:
                    sSo = string.Format("q{0}", sMau);
                    break;
                case 13:
                    sSo = string.Format("k{0}", sMau);
                    break;
            }

            // Each line reloads the whole quanbai sheet and picks a sprite by name; FirstOrDefault
            // gives null when no name matches.
            So.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/{0}/quanbai", "Cards")).FirstOrDefault(p => p.name.Equals(sSo));
            HoaNhoDuoi.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/{0}/quanbai", "Cards")).FirstOrDefault(p => p.name.Equals(sChat + "be"));
            HoaNhoPhai.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/{0}/quanbai", "Cards")).FirstOrDefault(p => p.name.Equals(sChat + "be"));
            // Ranks below 11 set the large pip HoaTo, while J, Q and K set the picture Anh; the
            // renderer not chosen keeps whatever sprite it had.
            if (_sos < 11)
            {
                HoaTo.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/{0}/quanbai", "Cards")).FirstOrDefault(p => p.name.Equals(sChat + "to"));
            }
            else
            {
                Anh.sprite = Resources.LoadAll<Sprite>(string.Format("Sprites/{0}/quanbai", "Cards")).FirstOrDefault(p => p.name.Equals("quan" + sSo));
            }
        }

        #endregion

        #region Thực thi có thể kéo thả Card

        /// <summary>
        /// Lưu lại vị trí ban đầu
        /// </summary>
        private void MouseDown()
        {
            ChatManager _cm = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            // An open chat panel blocks the card for the whole gesture, since drag and release
            // check the same CanSelect.
            if (_cm._panelContent.activeSelf)
            {
                CanSelect = false;
            }
            else
            {
                CanSelect = true;
            }

            if (!_inUser || !CanSelect) return;
            transform.SetAsLastSibling(); // lá đang kéo nằm trên cùng: MouseClickCard trao tiếp cho nó
            // oldPosition anchors every threshold in MouseDrag and MouseUp: the 1.2 send line, the
            // 0.8 click box and the swap direction.
            oldPosition = transform.position;
            screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
            // The offset keeps the grabbed point under the pointer instead of snapping the card's
            // centre to it; screenPoint.z keeps the card at its camera depth.
            offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        }
        /// <summary>
        /// Di chuyển Card tới vị trí mới
        /// </summary>
        private void MouseDrag()
        {
            if (!_inUser || !CanSelect) return;

            // 999 lifts the dragged card above the hand, to sorting orders 1998 and 1999.
            if (OrderInLayer != 999) OrderInLayer = 999;

            curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
            curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
            // After the move comes the send flow, which runs only on the player's own turn with
            // three cards thrown and a phom laid, and opens once the card rises more than 1.2
            // units above its start.
            transform.position = curPosition;
            // Luồng dai : Nếu di chuyển card sang phỏm bài
            if (manager._noPlayer == manager._curNoPlayer &&
                manager._players[0].CardThrow.Count == 3 &&
                manager._players[0].CardFlip.Count > 0)
            {
                // Luồng ngắn : Di chuyển cần lên cách vị trí ban đầu 1.2
                if (oldPosition.y + 1.2f < curPosition.y)
                {
                    // Luồng đầu tiên : Chưa chọn phỏm nào để gửi bài
                    if (!_isSelectCardFlipToSend)
                    {
                        // Đổi cờ để biết đang ở phần chuyển đổi phỏm
                        _isSelectCardFlipToSend = true;
                        // Lấy về danh sách các phỏm mà cây bài này có thể gửi
                        csList = manager.GetCardFlipsToSend(_cardNumber);
                        // Di chuyển các phỏm đó ra để chọn gửi bài
                        manager.MoveFlipCardToSend(csList);
                    }
                    else
                    {
                        // Records whether the card still overlaps any candidate phom this frame;
                        // if not, the highlight is dropped below.
                        bool _isContinue = false;

                        // Tìm các phỏm mà cây bài đó có thể gửi vào
                        for (int i = 0; i < csList.Count; i++)
                        {
                            // SendToNoPlayer is a seat number; GetPlayerIndex turns it into an
                            // index into _players.
                            int cardfilpsendno = manager.GetPlayerIndex(csList[i].SendToNoPlayer);
                            for (int j = 0; j < manager._players[cardfilpsendno].CardFlip[csList[i].IndexOfPhom].Count; j++)
                            {
                                int cardflipno = manager._players[cardfilpsendno].CardFlip[csList[i].IndexOfPhom][j];
                                Card _card = manager._cards[cardflipno - 1].GetComponent<Card>();

                                // Nếu đụng phỏm đó
                                if (GetComponent<SpriteRenderer>().bounds.Intersects(_card.GetComponent<SpriteRenderer>().bounds))
                                {
                                    // On the first overlap the phom is highlighted and taken as
                                    // the target.
                                    if (_cardFlipSend == null)
                                    {
                                        manager._players[cardfilpsendno].SetFlipCardHighLight(csList[i].IndexOfPhom, true);
                                        _cardFlipSend = csList[i];
                                        _isContinue = true;
                                        break;
                                    }
                                    else if (_cardFlipSend == csList[i])
                                    {
                                        // Still over the same target, so nothing changes.
                                        _isContinue = true;
                                        break;
                                    }
                                    else
                                    {
                                        // Over a different phom: it compares the distance from the
                                        // pointer to the current target's first card with the
                                        // distance to the overlapped card. It switches only if the
                                        // new one is closer, e.g. 1.0 against 0.6 switches the
                                        // highlight.
                                        int _preNoPlayerIndex = manager.GetPlayerIndex(_cardFlipSend.SendToNoPlayer);
                                        int _d = manager._players[_preNoPlayerIndex].CardFlip[_cardFlipSend.IndexOfPhom][0];
                                        Card _c = manager._cards[_d - 1].GetComponent<Card>();

                                        float _oldDis = Vector3.Distance(_c.transform.position, curPosition);
                                        float _curDis = Vector3.Distance(_card.transform.position, curPosition);

                                        if (_oldDis > _curDis)
                                        {
                                            manager._players[_preNoPlayerIndex].SetFlipCardHighLight(_cardFlipSend.IndexOfPhom, false);
                                            manager._players[cardfilpsendno].SetFlipCardHighLight(csList[i].IndexOfPhom, true);
                                            _cardFlipSend = csList[i];
                                            _isContinue = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // No overlap with any candidate this frame clears the target and its
                        // highlight.
                        if (!_isContinue)
                        {
                            if (_cardFlipSend != null)
                            {
                                int _preNoPlayerIndex = manager.GetPlayerIndex(_cardFlipSend.SendToNoPlayer);
                                manager._players[_preNoPlayerIndex].SetFlipCardHighLight(_cardFlipSend.IndexOfPhom, false);
                            }

                            _cardFlipSend = null;
                        }
                    }
                }
                // Ngược lại : Không phải đang chọn bài cần
                else if (oldPosition.y + 1.2f >= curPosition.y && _isSelectCardFlipToSend)
                {
                    // Trả các phỏm về vị trí cũ
                    _isSelectCardFlipToSend = false;
                    // Going back below the send line lays the phoms out again; rising again
                    // fetches the candidates anew.
                    manager.MoveFlipCardToPos();

                }
            }
        }
        /// <summary>
        /// Card sẽ nhảy lên hoặc nhảy xuống nếu vị trí mới của Card trong khoảng 0.8.
        /// Nếu khoảng cách quá xa, card sẽ hoán đổi vị trí với card gần nhất nó
        /// </summary>
        private void MouseUp()
        {
            if (!_inUser || !CanSelect) return;

            // Uses the last pointer position recorded by MouseDrag.
            curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;

            // Luồng dai : Nếu di chuyển card sang phỏm bài
            if (_isSelectCardFlipToSend)
            {
                // Nếu không chọn vào dc phỏm thì trả về vị trí cũ
                if (_cardFlipSend == null)
                {
                    // Dropped outside any phom: the hand and the phoms are both laid out again.
                    manager.MoveUserCardToPos();
                    manager.MoveFlipCardToPos();
                }
                // Ngược lại : Nếu đã chọn vào được 1 phỏm để đưa lá bài vào
                else
                {
                    // The card is sent before the highlight is removed; the phom's content changes
                    // only through the server.
                    SendCard();

                    // Cho cái phỏm đó về giá trị bình thường
                    int index = manager.GetPlayerIndex(_cardFlipSend.SendToNoPlayer);
                    int i = manager._players[index].CardFlip[_cardFlipSend.IndexOfPhom][0];
                    manager._players[index].SetFlipCardHighLight(_cardFlipSend.IndexOfPhom, false);
                }

                // Kết thúc luồng đưa bài vào phỏm
                _isSelectCardFlipToSend = false;
                // Clears the send state so the next drag starts fresh.
                _cardFlipSend = null;
                csList = null;
            }
            // Ngược lại : Card ở vị trí cũ
            else if (oldPosition.x <= curPosition.x && oldPosition.x + 0.8f >= curPosition.x ||
                    oldPosition.x >= curPosition.x && oldPosition.x - 0.8f <= curPosition.x)
            {
                // A release within 0.8 units of the start on both axes counts as a click,
                // otherwise the card is reordered; e.g. 0.5 right and 0.3 up selects, 1.0 right
                // swaps.
                if (oldPosition.y <= curPosition.y && oldPosition.y + 0.8f >= curPosition.y ||
                    oldPosition.y >= curPosition.y && oldPosition.y - 0.8f <= curPosition.y)
                {
                    // On the player's own turn with exactly three cards thrown a click marks the
                    // card for sending; in every other case it is a throw selection.
                    if (manager._noPlayer == manager._curNoPlayer)
                    {
                        // Nếu đang ở lượt thứ mới đánh bài gửi bài
                        if (manager._players[0].CardThrow.Count == 3)
                        {
                            // Thông báo lựa chọn gửi bài
                            SelectCardForSend();
                        }
                        else
                        {
                            SelectCardForThrow();
                        }
                    }
                    else
                    {
                        // Thông báo lựa chọn đánh bài
                        SelectCardForThrow();
                    }
                }
                else
                {
                    SwapCard();
                }
            }
            // Ngược lại : Card cần hoán đổi vị trí
            else
            {
                SwapCard();
            }
        }
        /// <summary>
        /// Trả lại vị trí ban đầu đồng thời gửi thông báo chọn card đánh bài
        /// </summary>
        private void SelectCardForThrow()
        {
            if (_cardState != CardState.IN_USER) return;

            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            Vector3 pos = transform.position;

            if (!_wasSeleted)
            {
                _wasSeleted = true;
                // The throw button is shown only on the player's own turn in the DANH_BAI state.
                if (_gameManager._noPlayer == _gameManager._curNoPlayer &&
                    _gameManager._playerState == PlayerState.DANH_BAI)
                    _gameManager._btnDanhBai.SetActive(true);

                int noCardInHand = _gameManager._players[0].CardInHand.Count;

                // Reset tất cả các lá bài tay
                for (int i = 0; i < noCardInHand; i++)
                {
                    // Selecting for a throw keeps at most one card selected: every other hand
                    // card's flag is cleared.
                    int indexCard = _gameManager._players[0].CardInHand[i];
                    if (indexCard == this._cardNumber) continue;

                    Card card = _gameManager._cards[indexCard - 1].GetComponent<Card>();

                    if (card._wasSeleted)
                    {
                        card._wasSeleted = false;
                    }
                }
            }
            else
            {
                _wasSeleted = false;
                // pos is used only when deselecting; the card is first moved down 0.5, then
                // MoveUserCardToPos lays out the whole hand.
                pos.y = transform.position.y - 0.5f;
                MoveCard(pos, transform.localScale, false);
            }

            _gameManager.MoveUserCardToPos();
        }
        /// <summary>
        /// Thông báo lựa chọn card gửi bài
        /// </summary>
        private void SelectCardForSend()
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            Vector3 pos = transform.position;

            // Unlike the throw selection, several cards may be marked here at once.
            if (!_wasSeleted)
            {
                pos.y = transform.position.y + 0.5f;
                _wasSeleted = true;
            }
            else
            {
                // Deselecting puts every hand card's OrderInLayer back to its position in the
                // hand.
                for (int i = 0; i < _gameManager._players[0].CardInHand.Count; i++)
                {
                    int no = _gameManager._players[0].CardInHand[i];
                    _gameManager._cards[no - 1].GetComponent<Card>().OrderInLayer = i;
                }

                pos.y = transform.position.y - 0.5f;
                _wasSeleted = false;
            }

            _gameManager.MoveUserCardToPos();
        }
        /// <summary>
        /// Đưa Card vào vị trí của Card đầu tiên mà nó chạm vào trên tay,
        /// các Card ở giữa sẽ dịch chuyển theo.
        /// </summary>
        private void SwapCard()
        {
            int indexOld = -1;
            int card = -1;
            int indexNew = -1;

            bool rangeIsSet = false;

            int noCardInHand = manager._players[0].CardInHand.Count;
            // The scan runs from the side the card moved toward, so moving left the highest-index
            // overlapped card wins and moving right the lowest.
            if (oldPosition.x > curPosition.x)
            {

                for (int i = noCardInHand - 1; i >= 0; i--)
                {
                    int indexCard = manager._players[0].CardInHand[i];
                    Card _card = manager._cards[indexCard - 1].GetComponent<Card>();

                    // Every hand card loses its selection during a reorder.
                    _card._wasSeleted = false;

                    // The dragged card is found in the hand by GameObject name.
                    if (this.name == _card.name)
                    {
                        indexOld = i;
                        card = indexCard;
                    }
                    else if (GetComponent<SpriteRenderer>().bounds.Intersects(
                        _card.gameObject.GetComponent<SpriteRenderer>().bounds) && !rangeIsSet)
                    {
                        indexNew = i;
                        rangeIsSet = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < noCardInHand; i++)
                {
                    int indexCard = manager._players[0].CardInHand[i];
                    Card _card = manager._cards[indexCard - 1].GetComponent<Card>();

                    _card._wasSeleted = false;

                    if (this.name == _card.name)
                    {
                        indexOld = i;
                        card = indexCard;
                    }
                    else if (GetComponent<SpriteRenderer>().bounds.Intersects(
                        _card.gameObject.GetComponent<SpriteRenderer>().bounds) && !rangeIsSet)
                    {
                        indexNew = i;
                        rangeIsSet = true;
                    }
                }
            }

            // With no overlap the order stays the same and the hand is only laid out again.
            if (rangeIsSet)
            {
                // The cards in between shift one step toward the old slot: with hand [a,b,c,d],
                // moving a from 0 to 2 gives [b,c,a,d], and moving d from 3 to 1 gives [a,d,b,c].
                if (indexOld < indexNew)
                {
                    for (int i = indexOld; i < indexNew; i++)
                    {
                        manager._players[0].CardInHand[i] = manager._players[0].CardInHand[i + 1];
                    }

                    manager._players[0].CardInHand[indexNew] = card;
                }
                else
                {
                    for (int i = indexOld; i > indexNew; i--)
                    {
                        manager._players[0].CardInHand[i] = manager._players[0].CardInHand[i - 1];
                    }

                    manager._players[0].CardInHand[indexNew] = card;
                }
            }

            manager.MoveUserCardToPos();
        }
        /// <summary>
        /// Gửi Card hiện tại đến phỏm
        /// </summary>
        private void SendCard()
        {
            // Sends one card in the same cardSend array format that GuiBai_OnClick uses for
            // several.
            ISFSArray arr = new SFSArray();
            ISFSObject obj1 = new SFSObject();
            obj1.PutInt("cardToSend", _cardFlipSend.CardToSend);
            obj1.PutInt("sendToNoPlayer", _cardFlipSend.SendToNoPlayer);
            obj1.PutInt("indexOfPhom", _cardFlipSend.IndexOfPhom);
            arr.AddSFSObject(obj1);

            ISFSObject obj = SFSObject.NewInstance();
            obj.PutSFSArray("cardSend", arr);
            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_SEND_CARD", obj, sfs.LastJoinedRoom));
        }

        #endregion

        #region Thực thi Card di chuyển tới vị trí mới

        /// <summary>
        /// Di chuyển Card đến vị trí mới
        /// </summary>
        /// <param name="newPos">Vị trí mới</param>
        /// <param name="newScale">Kích thước mới</param>
        /// <param name="isDestroy">Hủy Card khi đến nơi</param>
        public void MoveCard(Vector3 newPos, Vector3 newScale, bool isDestroy = false)
        {
            // Stopping the earlier coroutine prevents two moves from pulling the card toward
            // different targets.
            if (_coroutine != null) StopCoroutine(_coroutine);

            _coroutine = StartCoroutine(moveCard(newPos, newScale, isDestroy));
        }
        IEnumerator moveCard(Vector3 newPos, Vector3 newScale, bool isDestroy)
        {
            float timeSinceStarted = 0f;

            while (true)
            {
                timeSinceStarted += Time.deltaTime;

                // t grows by deltaTime each frame and Lerp clamps it at 1, so each frame covers a
                // growing share of the remaining distance. Once about one second has passed, Lerp
                // returns newPos itself and the loop ends.
                transform.position = Vector3.Lerp(transform.position, newPos, timeSinceStarted);
                transform.localScale = Vector3.Lerp(transform.localScale, newScale, timeSinceStarted);

                // Vector3 equality in Unity is approximate, so the card can also stop a hair short
                // of newPos.
                if (transform.position == newPos)
                {
                    if (isDestroy)
                    {
                        // With isDestroy the card is hidden at once and destroyed when it arrives.
                        gameObject.SetActive(false);
                        Destroy(gameObject);
                    }

                    yield break;
                }

                yield return null;
            }
        }

        #endregion

        #region Thực thi hiệu ứng hightlight Card

        public void SetHighlight(bool isHighLight)
        {
            // Only the body renderer is tinted: white when off, a light pink (255,190,190) when
            // on.
            Color32 alpha = Color.white;

            if (isHighLight)
            {
                alpha = new Color32(255, 190, 190, 255);
            }

            GetComponent<SpriteRenderer>().color = alpha;
        }


        #endregion

    }
    
}

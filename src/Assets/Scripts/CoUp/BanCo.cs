using System;
using Scripts.Network;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.CoUp
{
    // Một ô của bàn cờ: quân đang đứng ở đó
    public class OCo
    {
        public QuanCo QuanCo;

        public eKieuCo TenQuanCo
        {
            get { return QuanCo == null ? eKieuCo.ko_Co : QuanCo.IsUp ? eKieuCo.co_Up : eKieuCo.co_Lat; }
        }

        public ePhe Phe
        {
            get { return QuanCo == null ? ePhe.KHONG_CO : QuanCo.Phe; }
        }
    }

    // Bàn cờ 9 cột x 10 hàng theo góc nhìn của người chơi: phe mình (phe đỏ khi xem) ở mép dưới, hàng 0.
    // Giữ các quân của hai phe, quân đang chọn, các ô nó đi được và nước đi cuối; gửi nước đi của người chơi
    public static class BanCo
    {
        // Cạnh một ô trên bàn
        public const float O = 60f;

        // Loại quân mỗi phe theo thứ tự thuTu 0..14 (tướng riêng)
        static readonly Type[] LoaiQuan = { typeof(Sy), typeof(Sy), typeof(Tinh), typeof(Tinh), typeof(Xe), typeof(Xe), typeof(Phao), typeof(Phao), typeof(Ma), typeof(Ma), typeof(Tot), typeof(Tot), typeof(Tot), typeof(Tot), typeof(Tot) };

        /// <summary>
        /// Both start as KHONG_CO, so ChonQuan refuses every piece until the sides are set.
        /// </summary>
        public static ePhe playPhe = ePhe.KHONG_CO;
        public static ePhe curPhe = ePhe.KHONG_CO;
        public static QuanCo QuanCoSelected;
        public static float timePlayer;
        public static cPhe PheDo;
        public static cPhe PheDen;
        public static OCo[,] ViTri;

        private static GameObject[,] _canMove;
        private static GameObject _lastFrom;
        private static GameObject _lastTo;

        public static void Init(Transform board, Transform boardCanMove)
        {
            // Indexed [cot, hang] in view coordinates: 9 columns by 10 rows.
            ViTri = new OCo[9, 10];
            _canMove = new GameObject[9, 10];
            for (int cot = 0; cot < 9; cot++)
            {
                for (int hang = 0; hang < 10; hang++)
                {
                    ViTri[cot, hang] = new OCo();
                    _canMove[cot, hang] = Tao(boardCanMove, cot + "_" + hang, cot, hang, false);
                    // Ô đi được: hình xanh mờ, hiện trên quân đứng ở ô đó và nhận cú bấm của người chơi
                    _canMove[cot, hang].AddComponent<Image>().color = new Color(0f, 1f, 0f, 0.4f);
                    // Copies of the loop variables. Capturing cot and hang directly would give
                    // every listener the final values 9 and 10.
                    int c = cot, h = hang;
                    _canMove[cot, hang].AddComponent<Button>().onClick.AddListener(() => DiQuan(c, h));
                }
            }
            // Added to the board before any piece, so pieces come later in sibling order and draw
            // above these markers.
            _lastFrom = Tao(board, "LastFrom", 0, 0, false);
            _lastTo = Tao(board, "LastTo", 0, 0, false);
            QuanCoSelected = null;
            PheDo = TaoPhe(board, ePhe.DO);
            PheDen = TaoPhe(board, ePhe.DEN);
        }

        static cPhe TaoPhe(Transform board, ePhe phe)
        {
            cPhe ph = new cPhe();
            ph.Phe = phe;
            ph.qTuong = (Tuong)TaoQuan(board, typeof(Tuong), phe, 0);
            for (int i = 0; i < ph.qCo.Length; i++)
            {
                ph.qCo[i] = TaoQuan(board, LoaiQuan[i], phe, i);
            }
            return ph;
        }

        // Quân cờ: con 0 là mặt quân, con 1 đánh dấu đang chọn; bấm vào quân là chọn nó
        static QuanCo TaoQuan(Transform board, Type loai, ePhe phe, int thuTu)
        {
            // The class name must match an eQuanCo member once uppercased, e.g. Phao gives PHAO.
            // Otherwise Enum.Parse throws.
            eQuanCo ten = (eQuanCo)Enum.Parse(typeof(eQuanCo), loai.Name.ToUpper());
            GameObject go = Tao(board, ten.ToString(), 0, 0, false);
            Image img = Tao(go.transform, "Image", 0, 0, true).AddComponent<Image>();
            Tao(go.transform, "Chon", 0, 0, false);
            // The component is looked up at click time because QuanCo is only added on the next
            // line.
            go.AddComponent<Button>().onClick.AddListener(() => ChonQuan(go.GetComponent<QuanCo>()));
            QuanCo qc = (QuanCo)go.AddComponent(loai);
            qc.imgQuanCo = img;
            qc.Init(ten, phe, thuTu);
            return qc;
        }

        static GameObject Tao(Transform parent, string name, int cot, int hang, bool active)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = ToaDo(cot, hang);
            go.SetActive(active);
            return go;
        }

        // Vị trí của ô trên bàn, tâm bàn ở giữa
        public static Vector3 ToaDo(int cot, int hang)
        {
            // Cells are O apart around the board centre: (0, 0) gives (-240, -270) and (8, 9)
            // gives (240, 270).
            return new Vector3((cot - 4f) * O, (hang - 4.5f) * O);
        }

        // Chọn quân của mình khi tới lượt, hiện các ô nó đi được
        public static void ChonQuan(QuanCo qc)
        {
            // Off turn, or on an opponent piece, the current selection and highlights stay as they
            // are.
            if (curPhe != playPhe || qc.Phe != playPhe)
            {
                return;
            }
            if (QuanCoSelected != null)
            {
                QuanCoSelected.Select(false);
            }
            ResetCanMove();
            QuanCoSelected = qc;
            qc.Select(true);
            for (int cot = 0; cot < 9; cot++)
            {
                for (int hang = 0; hang < 10; hang++)
                {
                    _canMove[cot, hang].SetActive(qc.IsCanMove(cot, hang));
                }
            }
        }

        // Đi quân đang chọn tới ô (theo tọa độ của máy chủ); bàn cờ đổi khi máy chủ trả PLAYER_MOVE
        static void DiQuan(int cot, int hang)
        {
            // The selection is kept, because the board only changes when the server answers.
            ResetCanMove();
            if (playPhe == ePhe.DEN)
            {
                // The view is rotated half a turn for black, so view (2, 0) is sent as cot 6, hang
                // 9.
                hang = 9 - hang;
                cot = 8 - cot;
            }
            ISFSObject pars = new SFSObject();
            // Reachable cells only show after ChonQuan has set QuanCoSelected, so it is set
            // whenever this runs.
            pars.PutInt("quanCo", (int)QuanCoSelected.Ten);
            pars.PutInt("thuTu", QuanCoSelected.ThuTu);
            pars.PutInt("toHang", hang);
            pars.PutInt("toCot", cot);

            var sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_MOVE", pars, sfs.LastJoinedRoom));
        }

        public static void ResetCanMove()
        {
            foreach (GameObject go in _canMove)
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// Takes view coordinates. Unlike DiQuan, no flip for black is applied here.
        /// </summary>
        public static void SetLastMove(int fromCot, int fromHang, int toCot, int toHang)
        {
            _lastFrom.transform.localPosition = ToaDo(fromCot, fromHang);
            _lastTo.transform.localPosition = ToaDo(toCot, toHang);
            _lastFrom.SetActive(true);
            _lastTo.SetActive(true);
        }

        // Bàn trống cho ván mới
        public static void ResetBanCo()
        {
            foreach (cPhe ph in new[] { PheDo, PheDen })
            {
                ph.qTuong.Hide();
                ph.qTuong.IsEatThreaten = false;
                foreach (QuanCo qc in ph.qCo)
                {
                    qc.Hide();
                }
            }
            QuanCoSelected = null;
            ResetCanMove();
            _lastFrom.SetActive(false);
            _lastTo.SetActive(false);
        }
    }
}

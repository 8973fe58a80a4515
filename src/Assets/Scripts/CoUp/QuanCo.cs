using System;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.CoUp
{
    // Một quân cờ trên bàn. Cot/Hang theo góc nhìn của người chơi (cột 0..8, hàng 0..9, -1 khi không ở trên bàn);
    // quân úp (IsUp) đi theo luật của lớp con đang gắn, tức quân của ô nó xuất phát; luật đi ở IsCanMove của lớp con
    public class QuanCo : MonoBehaviour
    {
        public Image imgQuanCo;

        private eQuanCo _ten;
        private ePhe _phe;
        private int _thuTu;
        private bool _isUp;
        private int _cot = -1;
        private int _hang = -1;

        public eQuanCo Ten
        {
            get { return _ten; }
        }

        public ePhe Phe
        {
            get { return _phe; }
        }

        public int ThuTu
        {
            get { return _thuTu; }
        }

        public int Cot
        {
            get { return _cot; }
        }

        public int Hang
        {
            get { return _hang; }
        }

        public bool IsUp
        {
            get { return _isUp; }
            set
            {
                _isUp = value;
                // A face-down piece shows the shared back sprite. _ten is kept, so flipping back
                // restores the real face.
                imgQuanCo.sprite = LoadSprite(_phe, value ? eQuanCo.KHONG_CO : _ten);
            }
        }

        // Hình quân cờ; KHONG_CO là mặt úp
        public static Sprite LoadSprite(ePhe phe, eQuanCo ten)
        {
            if (ten == eQuanCo.KHONG_CO)
            {
                return Resources.Load<Sprite>("Sprites/CoTuong/co_up");
            }
            // The whole path is lowercased, so (DO, XE) loads "sprites/cotuong/do_xe". Enum names
            // therefore form file names.
            return Resources.Load<Sprite>(string.Format("Sprites/CoTuong/{0}_{1}", phe, ten).ToLower());
        }

        public void Init(eQuanCo ten, ePhe phe, int thuTu)
        {
            _ten = ten;
            _phe = phe;
            _thuTu = thuTu;
            // This re-applies the current face so the sprite matches the new name and side.
            IsUp = _isUp;
        }

        public virtual bool IsCanMove(int cot, int hang)
        {
            return false;
        }

        // Đặt quân vào ô; quân khác đang đứng ở ô đó (bị ăn) rời bàn
        public void Show(int cot, int hang)
        {
            // The piece leaves its old square first, so that square no longer points here.
            RoiO();
            QuanCo biAn = BanCo.ViTri[cot, hang].QuanCo;
            // Objects are compared so that a piece placed on the square it already holds is not
            // hidden.
            if (biAn != null && biAn.gameObject != gameObject)
            {
                biAn.Hide();
            }
            BanCo.ViTri[cot, hang].QuanCo = this;
            _cot = cot;
            _hang = hang;
            transform.localPosition = BanCo.ToaDo(cot, hang);
            gameObject.SetActive(true);
        }

        public void MoveTo(int cot, int hang)
        {
            Show(cot, hang);
        }

        public void Hide()
        {
            RoiO();
            // -1 marks the piece as off the board, and RoiO relies on it.
            _cot = -1;
            _hang = -1;
            Select(false);
            gameObject.SetActive(false);
        }

        void RoiO()
        {
            // The square is cleared only while it still points at this piece, so a piece already
            // placed there is kept.
            if (_cot >= 0 && BanCo.ViTri[_cot, _hang].QuanCo == this)
            {
                BanCo.ViTri[_cot, _hang].QuanCo = null;
            }
        }

        public void Select(bool isSelect)
        {
            // The child at index 1 is the selection mark, so the prefab must keep that child
            // order.
            transform.GetChild(1).gameObject.SetActive(isSelect);
        }

        // Quân của phe đi từ mép dưới (hàng 0..4): phe người chơi, hoặc phe đỏ khi xem
        protected bool BenDuoi
        {
            // Spectators (KHONG_CO) see DO at the bottom.
            get { return _phe == (BanCo.playPhe == ePhe.DEN ? ePhe.DEN : ePhe.DO); }
        }

        // Quân Cờ úp đã lật: sĩ, tượng không bị giữ trong cung hay bên sông của mình
        protected bool DaLatCoUp
        {
            // This applies only to face-up pieces in the Cờ úp zone.
            get { return !_isUp && Scripts.Network.ConnectionManager.Connection.CurrentZone == Utility.Config.SFS_ZONE_CO_UP; }
        }

        // Cung của phe: cột 3..5, ba hàng cuối phía phe mình
        protected bool TrongCung(int cot, int hang)
        {
            // The bottom side uses rows 0..2 and the top side uses rows 7..9.
            return cot >= 3 && cot <= 5 && (BenDuoi ? hang <= 2 : hang >= 7);
        }

        protected bool Trong(int cot, int hang)
        {
            // A face-down piece counts as occupied, because only ko_Co is empty.
            return BanCo.ViTri[cot, hang].TenQuanCo == eKieuCo.ko_Co;
        }

        // Số quân nằm giữa hai ô cùng hàng hoặc cùng cột
        protected int SoQuanGiua(int cot, int hang)
        {
            // Sign gives a step of -1, 0 or 1 per axis. The target must share a row or column, or
            // the steps never land on it.
            int dCot = Math.Sign(cot - _cot);
            int dHang = Math.Sign(hang - _hang);
            int soQuan = 0;
            // Both end squares are excluded, and the same square gives 0.
            for (int c = _cot + dCot, h = _hang + dHang; c != cot || h != hang; c += dCot, h += dHang)
            {
                if (!Trong(c, h))
                {
                    soQuan++;
                }
            }
            return soQuan;
        }

        // Ô đến nằm trên bàn, không có quân mình, và đi xong hai tướng không đối mặt trên một cột trống
        protected bool DuocDen(int cot, int hang)
        {
            // The board is 9 columns by 10 rows.
            if (hang < 0 || hang > 9 || cot < 0 || cot > 8)
            {
                return false;
            }
            if (!Trong(cot, hang) && BanCo.ViTri[cot, hang].Phe == _phe)
            {
                return false;
            }
            QuanCo tuongDo = BanCo.PheDo.qTuong;
            QuanCo tuongDen = BanCo.PheDen.qTuong;
            // If this piece is a general, its target square replaces its current one.
            int cotDo = tuongDo == this ? cot : tuongDo.Cot;
            int cotDen = tuongDen == this ? cot : tuongDen.Cot;
            // Generals on different columns cannot face each other.
            if (cotDo != cotDen)
            {
                return true;
            }
            int hangDo = tuongDo == this ? hang : tuongDo.Hang;
            int hangDen = tuongDen == this ? hang : tuongDen.Hang;
            // Only rows strictly between the two generals are checked.
            for (int h = Math.Min(hangDo, hangDen) + 1; h < Math.Max(hangDo, hangDen); h++)
            {
                // A square blocks if this piece moves onto it, or if it is occupied and is not the
                // square this piece is leaving.
                if (cotDo == cot && h == hang || !Trong(cotDo, h) && (cotDo != _cot || h != _hang))
                {
                    return true;
                }
            }
            // Nothing is left between, which includes generals on adjacent rows.
            return false;
        }
    }
}

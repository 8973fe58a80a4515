namespace Syrevia.TaiXiuMini
{
    // Bảng xếp hạng của tài xỉu mini: cùng hàng, cùng cách hiện như bảng của bàn tài xỉu
    public class TaiXiuMiniRank : Syrevia.TaiXiu.TaiXiuRank
    {
    }
}

namespace Syrevia.XiTo
{
    // Các âm thanh của Tiến lên: bàn Xì tố dùng tiếng thắng và thua
    public class Audios : TLMN.Audios
    {
    }
}

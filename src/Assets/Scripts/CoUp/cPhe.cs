/*
 * Bundles a Phe value with one Tuong and a fifteen-element QuanCo array.
 */
using Syrevia.CoUp;
namespace Syrevia.CoUp
{
    public class cPhe
    {
        public ePhe Phe;
        public Tuong qTuong;
        public QuanCo[] qCo=new QuanCo[15];
    }
}

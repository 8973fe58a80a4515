using System.Collections.Generic;

namespace Syrevia.TaLa
{
    // Một nhóm lá bài nối nhau bằng cạ (dọc: cùng chất cách 1-2 bậc, ngang: cùng số)
    public class Pair
    {
        public List<int> pair = new List<int>();
        public PairType pairType = PairType.KHONG_CA;
        public List<List<int>> permutationList = new List<List<int>>();

        // Mỗi cách xếp đưa một cặp cạ của nhóm lên trước, các lá còn lại theo sau
        public void SetPermutation()
        {
            // The list is rebuilt on each call, never appended to, and a group of fewer than two
            // cards gives an empty list.
            permutationList = new List<List<int>>();
            for (int i = 0; i < pair.Count; ++i)
            {
                for (int j = i + 1; j < pair.Count; ++j)
                {
                    int a = pair[i];
                    int b = pair[j];
                    // A pair is kept only when b is 4 or 8 above a, or both give the same (x+3)/4;
                    // for example 5 through 8 all give 2. The later card in the group must be the
                    // higher one.
                    if (a + 4 != b && a + 8 != b && (a + 3) / 4 != (b + 3) / 4)
                        continue;
                    List<int> temp = new List<int>() { a, b };
                    for (int k = 0; k < pair.Count; ++k)
                    {
                        if (k != i && k != j)
                            temp.Add(pair[k]);
                    }
                    permutationList.Add(temp);
                }
            }
        }
    }
}

/*
 * Produces integers from min up to but not including max in shuffled order, handing out the values
 * of one shuffled list before building a new one.
 */
using System;
using System.Collections.Generic;

public class RandomList
{
    // 連続して同じ結果が出にくい乱数生成器 シャッフル回数は大きいほど完全に元の配列に戻らなくなるが重い
    private int _max;
    private int _min;
    private int _shuffle;

    public List<int> List = new List<int>();

    public RandomList(int min, int max, int shuffle = 32)
    {
        Generator(min, max, shuffle);
    }

    /// <summary>
    /// Values run from min to max minus one; min 1 and max 4 give 1, 2, 3. The shuffle swaps random
    /// index pairs shuffle times, and a swap may pick the same index twice.
    /// </summary>
    private void Generator(int min, int max, int shuffle)
    {
        int range = max - min;

        // リストの作成
        int[] rndlist = new int[range];
        for (int i = 0; i < range; i++) rndlist[i] = min + i;

        // 乱数生成器作成
        System.Random rnd = new System.Random();

        // 交換を繰り返してシャッフル
        for (int i = 0; i < shuffle; i++)
        {
            int ri0 = rnd.Next(range);
            int ri1 = rnd.Next(range);
            int keep = rndlist[ri0];
            rndlist[ri0] = rndlist[ri1];
            rndlist[ri1] = keep;
        }

        for (int i = 0; i < range; i++)
        {
            List.Add(rndlist[i]);
        }

        _min = min;
        _max = max;
        _shuffle = shuffle;
    }

    public int Next()
    {
        // When the list runs out it is rebuilt from the saved bounds and shuffle count, which
        // starts a new round.
        if (List.Count == 0)
        {
            Generator(_min, _max, _shuffle);
        }

        int ret = List[0];
        List.RemoveAt(0);
        return ret;
    }
}

/*
 * Shared random source for game logic. On first use, the static Random facade creates a
 * thread-locked SystemRandom seeded from the tick count, unless SetMock has already installed a
 * MockRandom whose delegates supply the values. Integer ranges exclude max; float ranges scale
 * DoubleValue between min and max.
 */
using System;

namespace BattleServer.Shared.Util
{
    internal class SystemRandom : IRandom
    {
        /// <summary>
        /// Seeded from Environment.TickCount, so two instances created in the same tick produce the
        /// same sequence.
        /// </summary>
        private System.Random r = new System.Random(Environment.TickCount);
        /// <summary>
        /// Guards r, so System.Random is never called from several threads at once.
        /// </summary>
        private object lockObject = new object();

        public SystemRandom()
        {
        }

        public double NextDouble()
        {
            lock (lockObject)
            {
                var v = r.NextDouble();
                if (v == 0) UnityWrap.DebugWrap.LogError("Random.NextDouble is Zero.");
                return r.NextDouble();
            }
        }

        public int Next(int min, int max)
        {
            lock (lockObject)
            {
                return r.Next(min, max);
            }
        }
    }

    /// <summary>
    /// Mock用乱数生成クラス
    /// 返す値は設定した数値に固定
    /// </summary>
    public class MockRandom : IRandom
    {
        public Func<double> NextDoubleFunc;
        public Func<int, int, int> NextFunc;

        public MockRandom()
        {
        }

        public double NextDouble()
        {
            // Throws NullReferenceException if the delegate was never assigned.
            return NextDoubleFunc();
        }

        public int Next(int min, int max)
        {
            return NextFunc(min, max);
        }
    }

    public static class Random
    {
        private static IRandom r = null;

        /// <summary>
        /// Replaces the source for all callers. Passing null makes the next use create a new
        /// SystemRandom.
        /// </summary>
        public static void SetMock(MockRandom random)
        {
            r = random;
        }

        private static IRandom random
        {
            get
            {
                if (r == null)
                {
                    r = new SystemRandom();
                }
                return r;
            }
        }

        /// <summary>
        /// 0～1の範囲で乱数を生成する
        /// </summary>
        public static float Value
        {
            get { return (float)random.NextDouble(); }
        }

        public static double DoubleValue
        {
            get
            {
                return random.NextDouble();
            }
        }

        /// <summary>
        /// min～max.exclusiveの整数の乱数を返す
        /// </summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>
        /// min～maxの小数の乱数を返す。
        /// 値の分散はDouble.Parse(Value.ToString("0.000"))を基準としている。
        /// </summary>
        public static float Range(float min, float max)
        {
            // For example, min 2, max 4 and a draw of 0.5 give 3.
            return (float)(min + Random.DoubleValue * (max - min));
        }
    }
}

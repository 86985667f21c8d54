/*
 * Stores a stat's min and max and interpolates between them along a power curve of the level.
 */
using System;
using JsonFx;

namespace App.Model.Master
{
	[Serializable]
	public class GrowthParam
	{
		public float min;
		public float max;

		public GrowthParam()
		{
		}

		public float Diff
		{
			get { return max - min; }
		}

		public float CalcParam(int level, int minLevel, int maxLevel, float exponent)
		{
			if (minLevel == maxLevel)
			{
				//数式だと0になるのでここでリターン。
				return min;
			}

			// For example, with min 10, max 110, levels 1 to 11 and exponent 1: a = 100 / 10 = 10
			// and b = 10 - 10 = 0, so level 6 gives 60.
			double a = Diff / (Math.Pow(maxLevel, exponent) - Math.Pow(minLevel, exponent));
			double b = min - (a * Math.Pow(minLevel, exponent));
			return (float)Math.Round(a * Math.Pow(level, exponent) + b, 10, MidpointRounding.AwayFromZero);
		}
	}

}

/*
 * Holds float coefficients a and b and an integer n as one serializable record.
 */
using UnityEngine;

namespace App.Model.Master
{
	[System.Serializable]
	public class RuneSuccessConfig
	{
		public float a;
		public float b;
		public int n;
	}
}

/*
 * Holds string constants naming two background music tracks.
 */
using Sy;

namespace App.Util
{
	public class BGM
	{
		public const string myroom 			= "myroom";
		public const string top 			= "opening_long";
	}
}

/*
 * Pairs a present id with its resulting PresentStatusType status.
 */
namespace App.Model.Present
{
	public class ResultPresentStatus : ModelBase
	{

		public int id;
		public PresentStatusType status;

	}
}

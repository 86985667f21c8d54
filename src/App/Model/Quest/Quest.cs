/*
 * A quest built from its area number and a Hashtable of loaded values. Its properties can be set
 * only here or by subclasses.
 */
using System.Collections;

namespace App.Model.Quest
{
	public class Quest : ModelBase
	{
		public string area_no;

		public Quest(string area_no, Hashtable param)
		{
			this.area_no = area_no.ToString();
			quest_id     = param["quest_id"].ToString();
			// Values are unboxed, so they must be stored as exactly double or bool; a boxed int 5
			// throws. A missing key also throws, through the cast or ToString.
			vitality     = (double)param["vitality"];
			exp          = (double)param["exp"];
			point        = (double)param["point"];
			name         = param["name"].ToString();
			progress     = param["progress"].ToString();
			no           = param["no"].ToString();
			isLasted     = (bool)param["isLasted"];
			hasBoss      = (bool)param["has_boss"];
		}
		public string quest_id {get; protected set;}
		public double vitality {get; protected set;}
		public double exp      {get; protected set;}
		public double point    {get; protected set;}
		public string name     {get; protected set;}
		public string no       {get; protected set;}
		public string progress {get; protected set;}
		public bool isLasted   {get; protected set;}
		public bool hasBoss	   {get; protected set;}
	}
}

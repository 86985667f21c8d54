namespace App.View.Quest
{
	/// <summary>
	/// One command slot as set in the inspector for the command slot test: the skill it shows,
	/// whether it is shown, and whether it is locked.
	/// </summary>
	[System.Serializable]
	public class CommandObject
	{
		public int skillId;
		public bool isShow;
		public bool isLock;
	}
}

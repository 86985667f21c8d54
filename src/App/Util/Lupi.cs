using System;
using System.Collections;
using App.View.Common.Button;

namespace App.Util
{
	/// <summary>
	/// Runs an action that costs lupi: when the player holds enough, the action runs; otherwise a
	/// dialog tells them they are short and nothing runs.
	/// </summary>
	public static class Lupi
	{
		public static void Execute(int lupi, Func<IEnumerator> execute, TabChangeButton tab = null)
		{
			if (Global.UserService.OwnUser.lupi < lupi)
			{
				SySingleton<ConfirmDialogManager>.Instance.ShowDialog(string.Format(Localization.Get("ShopDialogShortLupiTitle"), Localization.Get("Lupi")), Localization.Get("Ok")).BeginCoroutine();
				return;
			}
			CoroutineWrapper.BeginCoroutine(execute());
		}
	}
}

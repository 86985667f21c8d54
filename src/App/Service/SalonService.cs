using App.Model;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	/// <summary>
	/// サロンSVC: changes the own avatar, paid with a salon ticket or with orbs.
	/// </summary>
	public class SalonService : ServiceBase
	{
		/// <summary>
		/// 変更後のアバター
		/// </summary>
		public class AvatarInfo
		{
			public Avatar avatar;

			public AvatarInfo(Avatar avatar)
			{
				this.avatar = avatar;
			}

			public override string ToString()
			{
				return Avatar.ConvertAvatarInfo(avatar);
			}
		}

		/// <summary>
		/// itemId is the ticket used (quantity 1) or the salon item bought with orbs (quantity 0).
		/// </summary>
		public IEnumerator RequestChangeAvatar(string itemId, int quantity, AvatarInfo info, bool useTicket, bool useCache)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("item_id", itemId);
			postData.Add("quantity", quantity.ToString());
			postData.Add("avatar", info.ToString());
			postData.Add("use_ticket", useTicket ? "1" : "0");
			var client = new VoidHttpClient("/salon/changeavatar");
			yield return client.Execute(postData, useCache);
		}
	}
}

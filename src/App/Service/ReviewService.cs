using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	/// <summary>
	/// レビュー依頼SVC: whether to ask the player for a store review, and where it is written.
	/// </summary>
	public class ReviewService : ServiceBase
	{
		public bool isReview;
		public string reviewUrl;

		#region API RESPONSE INNER CLASS
		public class ResponsePromotion
		{
			public bool is_review;
			public string review_url;
		}
		#endregion

		public IEnumerator RequestPromotion()
		{
			var client = new HttpClient<ResponsePromotion>("/review/promotion");
			yield return client.Execute(null, false);
			var response = client.GetResult();
			isReview = response.is_review;
			reviewUrl = response.review_url;
		}

		/// <summary>
		/// The player went to review: not asked again.
		/// </summary>
		public IEnumerator RequestFinish()
		{
			var postData = new Dictionary<string, string>();
			postData.Add("dummy", "data");
			var client = new VoidHttpClient("/review/finish");
			yield return client.Execute(postData);
		}
	}
}

using App.View.Common;

namespace App.Util
{
	/// <summary>
	/// The "nothing in this list" message shown over an empty icon slider.
	/// </summary>
	public static class IconSliderMessageManager
	{
		/// <summary>
		/// Shows the message; with isEmpty false (the list has items) it is hidden instead.
		/// </summary>
		public static void NoListMessageShow(TextView message, bool isEmpty = true)
		{
			message.gameObject.SetActive(isEmpty);
		}

		public static void NoListMessageHide(TextView message)
		{
			message.gameObject.SetActive(false);
		}
	}
}

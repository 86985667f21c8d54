/*
 * Reveals mText on the attached UILabel one character per frame at most, at charsPerSecond, then
 * fires the completion callback and removes itself.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common
{
	[RequireComponent(typeof(UILabel))]
	public class TypeWriterTextView : MonoBehaviour
	{
		public int charsPerSecond = 40;
		private UILabel mLabel;
		public string mText;
		private int mOffset = 0;
		private float mNextChar = 0f;
		public bool isAlive = true;

		private OnCompleteTypeWrite onCompleteTypeWrite;
		

		public void setOnCompleteTypeWrite (OnCompleteTypeWrite onCompleteTypeWrite)
		{
			this.onCompleteTypeWrite = onCompleteTypeWrite;
		}
		

		void Update ()
		{
			if (!isAlive) {
				return;
			}

			if (mLabel == null) {
				// The label is fetched on first use; RequireComponent guarantees that it is
				// present.
				mLabel = GetComponent<UILabel> ();
			}
			if (mText != null && mOffset < mText.Length) {
				if (mNextChar <= Time.time) {
					// Clamping to at least 1 keeps the division below from dividing by zero.
					charsPerSecond = Mathf.Max (1, charsPerSecond);
					float delay = 1f / charsPerSecond;
					char c = mText [mOffset];
					if (c == '.' || c == '\n' || c == '!' || c == '?') {
						// At 40 characters per second the delay is 0.025 s, and after '.', '\n',
						// '!' or '?' it becomes 0.1 s.
						delay *= 4f;
					}
					mNextChar = Time.time + delay;
					mLabel.text = mText.Substring (0, ++mOffset);
				}
			} else {
				// This branch also runs at once if mText is null, so the callback fires without
				// anything being typed.
				DebugWrap.Log ("TypeWriterTextView is end.");
				if (onCompleteTypeWrite != null) {
					onCompleteTypeWrite ();	
				}
				isAlive = false;
				Object.Destroy (this);
			}
		}
	}
}

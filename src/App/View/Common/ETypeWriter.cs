/*
 * Reveals message text on a TextView one character at a time and runs commands embedded in the
 * text. Set parses the text into Token objects and Run starts playback. Each Update step either
 * shows one more character of a text token or runs a command token, then moves on to the next
 * token. After the last token, playback stops and the waiting Mark sprite is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Util;
using App.View.Actor;
using Holoville.HOTween;

using UnityEngine;
using Sy.Util;

namespace App.View.Common
{
	[RequireComponent(typeof(TextView))]
	public class ETypeWriter : MonoBehaviour
	{
		#region fields

		public eSpeed Speed;

		public UISprite Mark; // メッセージ待機中のマーク
		public UISprite BackGround; // 背景

		private string currentSpeaker;

		private TextView mLabel;
		private int mOffset = 0;
		private float mNextChar = 0;

		private bool isRunning;
		List<Token> tokens;
		int token_index = 0;
		bool isMark = false;
		private bool BuilderLeft_P = true;
		private string beforeText = string.Empty;

		#endregion

		#region Unity API

		void Start()
		{
			if (mLabel == null) {
				mLabel = GetComponent<TextView>();
			}
            Mark.gameObject.SetActive(false);
		}

		void Update ()
		{
			if(!isRunning) return;

			if(Time.time < mNextChar) return;

			// Markが表示されてたら
            if (isMark) {
                isMark = false;
                Mark.gameObject.SetActive(false);
            }

			var current = tokens[token_index];

			// トークンの実行結果
			bool next = false;

			switch(current.status){
			// 文字列
			case Token.Status.TEXT:
				// mOffset is not reset between tokens. With "Hi." shown and a later token "Bye",
				// text is "Hi.Bye", and the reveal continues from index 3.
				string text = beforeText + current.text;
				if (mOffset < text.Length) {
					var character = text[mOffset];

					// 60文字/秒 固定
					float interval = 1f/60f;

					// 全部一斉表示
					switch ( this.Speed )
					{
						// Low keeps 1/60 second per character, Mid shows one character per frame,
						// and High shows the whole token at once.
						case eSpeed.Low:
							break;

						case eSpeed.Mid:
							interval = 0;
							break;

						case eSpeed.High:
							//タイプライターを切る
							this.mLabel.text = text;
							mOffset = text.Length;
							// token_index is left unchanged here. On the next frame mOffset equals
							// the length, so the else branch records the text and the token
							// advances.
							return;
					}

					// Sentence ends and line breaks wait four times as long, for example 4/60
					// second at Low; at Mid the interval stays zero.
					if(character == '.' || character == '\n' || character == '!' || character == '?'){
						interval *= 4f;
					}
					mNextChar = Time.time + interval;
					mOffset += 1;
					mLabel.text = text.Substring(0, mOffset);
					return;
				} else {
					// Once the token is fully shown, its text becomes the prefix for the next text
					// token, and control falls through to advance the index.
					beforeText = text;
				}
				break;

			// 命令実行モード
			case Token.Status.EXECUTE:
				executeCommand(current);
				break;
			}

			// 次のトークン取得
			if(token_index < tokens.Count - 1) {
				token_index += 1;
			}else{
				// The final token has finished, so playback stops and the Mark appears; the first
				// Update step of a later Run hides it again.
				beforeText = string.Empty;
				isRunning = false;
                isMark = true;
                Mark.gameObject.SetActive(true);
			}
		}

		public void Reset()
		{
			Start();

			mOffset = 0;
			isRunning = false;
			mLabel.text = string.Empty;
			beforeText = string.Empty;

			tokens = null;
			token_index = 0;
		}

		public void Set(string speaker, string text)
		{
			tokens = Token.Parse(text);
		}

		public void Run()
		{
			isRunning = true;
		}

		public void Stop()
		{
			isRunning = false;
		}
		#endregion

		#region commands

		private void executeCommand(Token token)
		{
			// The command name is the tag text before the first dot, and unknown names do nothing.
			// se, bgm and bg read args[0], so those tags need at least one argument.
			switch (token.text) {
			case "wait":
				aWait(token.args);
				break;

			case "player":
				aPlayer();
				break;

			case "se":
				aSe(token.args[0]);
				break;

			case "bgm":
				aBgm(token.args[0]);
				break;

			case "bg":
				aBg(token.args[0]);
				break;

			default:
				break;
			}
		}

		void aWait(string[] args)
		{
			// Parsing split the arguments on dots, so joining them with dots rebuilds a decimal.
			// <wait.1.5> gives ["1","5"] and a 1.5 second pause, while <wait> alone pauses 1
			// second.
			float time = args.Length == 0 ? 1.0f : float.Parse(string.Join(".", args));
			mNextChar = Time.time + time;
		}


		void aPlayer()
		{
			string playerTag = string.Empty;

			this.beforeText += playerTag;
		}

		void aSe(string arg)
		{
			SyAudio.PlaySE(arg);
		}

		void aBgm(string arg)
		{
			if (arg == "stop") {
				SyAudio.StopBGM();
			} else {
				SyAudio.PlayBGM(arg, true);
			}
		}

		void aBg(string arg)
		{
			var color = this.BackGround.color;

			// 背景を消す 点滅じゃなくて0になるまで
			HOTween.To(this.BackGround, 0.5f, new TweenParms()
				.Prop("color", new Color(0, 0, 0))
				.OnComplete(() => {
					// 新しい背景に変更
					this.BackGround.spriteName = arg;
					HOTween.To(this.BackGround, 0.5f, "color", color);
				})
			);
		}

		void aMotion(AvatarModel avatar, string arg)
		{
			
		}
		#endregion


		#region Token Class

		class Token
		{
			const char EscapeChar = '%';
			const char TagBegin = '<';
			const char TagEnd = '>';

			public Status status;
			public string text;
			public string[] args;

			/// 文字列を解析する
			private static char[] SpritChars = { '.' };
			/// <summary>
			/// Walks the string once. % escapes the next %, &lt; or &gt;. An unescaped &lt; closes
			/// the current text as a trimmed TEXT token and starts a command. An unescaped &gt;
			/// splits the command on dots into a name and args. For example, "Hi&lt;wait.2&gt;you"
			/// gives TEXT "Hi", EXECUTE "wait" with args ["2"], and TEXT "you".
			/// </summary>
			public static List<Token> Parse(string text)
			{
				List<Token> tokens = new List<Token>();

				string buffer = string.Empty;
				string buffer2 = string.Empty;
				bool escaped = false;
				bool commnand = false;
				bool combined = false;

				for(int i=0; i< text.Length; i++)
				{
					char current = text[i];
					switch(current){
					case EscapeChar:
						if(escaped){
							buffer += current;
						} else {
							escaped = true;
						}
						break;
					case TagBegin:
						if(escaped){
							buffer += current;
							escaped = false;
						} else {
							commnand = true;
							var token = Create(Status.TEXT, buffer.Trim(), null);
							tokens.Add(token);
							buffer = string.Empty; // bufferをクリア
						}
						break;

					case TagEnd:
						if(escaped){
							buffer += current;
							escaped = false;
						} else if(commnand){
							List<string> list = new List<string>(buffer.Trim().Split(SpritChars, StringSplitOptions.RemoveEmptyEntries));

							buffer = list[0];
							list.RemoveAt(0);
							string[] args = list.ToArray();

							var token = Create(Status.EXECUTE, buffer.Trim(), args);
							tokens.Add(token);
							buffer = string.Empty; // bufferをクリア
							commnand = false;
						} else {
							error();
						}
						break;

					default:
						// Any ordinary character cancels a pending escape, so % only affects the
						// character right after it.
						escaped = false;
						buffer += current;
						break;
					}
				}

				// 残りの文字列
				if(buffer != string.Empty) {
					var token = Create(Status.TEXT, buffer, null);
					tokens.Add(token);
				}

				return tokens;
			}

			private static Token Create(Status status, string text, string[] args)
			{
				var token = new Token();
				token.status = status;
				token.text = text;
				token.args = args;
				token.LoadResources();
				return token;
			}

			private static void error()
			{
				throw new ParseException();
			}

			// リソースファイルが必要なものの場合はロードしておく (ロード待ち必要)
			private void LoadResources()
			{
				// se
				if(this.status == Status.EXECUTE && 0 < this.args.Length) {
					switch(this.text){
					case "se":
						break;
					}
				}
			}

			// Exception
			private class ParseException : Exception
			{
				
			}

			public enum Status
			{
				TEXT, EXECUTE
			}
		}
		#endregion

		// 表示スピード
		public enum eSpeed
		{
			Low, Mid, High
		}
	}
}

/*
 * Checks chat text for forbidden words before sending. The word list is static, so every instance
 * shares it, and init replaces it with the server's list from a GET request. The public isNg
 * rejects surrogate-pair characters when asked, then scans the shared list locally. Only when a
 * word matches does it ask the server, through the private overload, for the final verdict.
 * Results arrive through callbacks, which may run synchronously or after a request completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sollevik.Util;
using JsonFx;
using UnityEngine;
using System.Globalization;

// SollevikChat Use
namespace Sollevik.ChatSdk
{
	public class NgwordService
	{
        /// <summary>
        /// Shared by all instances; the constructor creates an empty list only when none exists
        /// yet, so a list loaded earlier survives new instances.
        /// </summary>
        static List<string> ngwords;

		private bool _initialized;

		public NgwordService () {
			if (ngwords == null) {
				ngwords = new List<string>();
			}

			_initialized = false;
		}

		public bool initialized {
			get {
				return _initialized;
			}
		}

		public void init(Action onSuccess, Action<Error> onFailure){
			if (initialized) {
				onSuccess.Invoke ();	
				return;
			}

			HttpClient client = new HttpClient (HttpClient.HttpMethod.GET, "/ngword", new Dictionary<string, string> () {
				{"type", "all"}
			});

			client.Request (
				(WWW www) => {
					Nglist obj = JsonReader.Deserialize<Nglist>(www.text);

					// Replaces the shared list for every instance rather than appending to it.
					ngwords = obj.Ngwords;

					_initialized = true;
					onSuccess.Invoke();
				},
				(WWW www) => {
					onFailure.Invoke(new Error(www));
				},
				() => {
					onFailure.Invoke(new Error( -1001, "request timeout"));
				}
			);
		}

		private void isNg(string message, Action onSuccess, Action<Error> onFailure){
			HttpClient client = new HttpClient (HttpClient.HttpMethod.POST, "/ngword", new Dictionary<string, string> () {
				{"text", message}
			});

			client.Request (
				(WWW www) => {
					Ngword obj = JsonReader.Deserialize<Ngword>(www.text);
					// The server's verdict is final, and the words it reports go into the error
					// under "ng_words".
					if(obj.isValid){
						onSuccess.Invoke();
					}else{
						onFailure.Invoke(new Error(30003, "chat message includes ngword", new Hashtable(){{"ng_words", obj.ngWords}}));
						return;
					}

				},
				(WWW www) => {
					onFailure.Invoke(new Error(www));
				},
				() => {
					onFailure.Invoke(new Error( -1001, "request timeout"));
				}
			);        
		}

		public void isNg(string message, bool isEmojiNg, Action onSuccess, Action<Error> onFailure){
			
			// 絵文字NG
			//   絵文字/あるいはそれっぽい文字列が含まれていたらNG
			if (isEmojiNg) {
				List<string> ng_words = new List<string>();
				// The loop stops one short of the end so that message[i + 1] is always in range.
				// Characters outside the Basic Multilingual Plane, such as most emoji, are stored
				// as a surrogate pair, and each pair is collected.
				for (int i = 0; i < message.Length - 1; i++) {
                    if(char.IsSurrogatePair(message, i))
                        ng_words.Add(new string(new char[] { message[i], message[i + 1] }));
				}
				
				if (ng_words.Count > 0) {
					onFailure.Invoke(new Error(30003, "chat message includes ngword", new Hashtable{
						{"ng_words", ng_words}
					}));
					return;
				}
			}

			// 「NGワード0件」あるいはNGワードが含まれていなければOK
			bool containsNgWord = false;

	        // With these options the search treats hiragana and katakana as equal, and full-width
	        // and half-width forms as equal, so "ＡＢＣ" in the message matches the word "ABC".
	        CultureInfo culture = new CultureInfo ("ja-JP");

            foreach(var word in ngwords) {
               if ( culture.CompareInfo.IndexOf( message, word, 0, CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) != -1 ){
					containsNgWord = true;
					// Only the first local hit triggers a server check, and that check decides the
					// outcome; a local match alone never fails the message.
					isNg(message, ()=>{
						onSuccess.Invoke();
					}, (error)=>{
						onFailure.Invoke(error);
					});
					break;
				}
            }

			// With an empty word list or no hit, success is reported synchronously.
			if (!containsNgWord) {
				onSuccess ();
			}
        }
	}
}

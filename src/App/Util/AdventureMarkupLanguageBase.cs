/*
 * Reveals a script one character per TextWait seconds as Update receives elapsed time, and sends
 * the growing text through OnUpdateText. A '/' code inserts an escaped '/' or '<', waits for a
 * key, starts a page or adds a line break. A '<...>' tag runs the named command from the
 * subclass's commandList, or its End for a closing tag. SetScript must run before Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace App.Util {
public abstract class AdventureMarkupLanguageBase : IDisposable{
	public bool IsKeyWait;
	public string CurrentText;
	public float SleepWait;
	public int WaitCount = 0;

	/// <summary>
	/// Seconds per revealed character; at 0.05, a 0.12 s frame reveals two characters and carries
	/// 0.02 s into the next frame.
	/// </summary>
	public float TextWait = 0.05f;

	private string code;
	private int curPos;
	private float waitTime;
	protected List<string> logs = new List<string>();
	public List<string> Logs { get { return logs; } }
	public virtual bool IsWait { get { return WaitCount > 0 || IsKeyWait || SleepWait > 0f; } }
	private bool isSkipNextKey = false;

	public abstract MarkupLanguageCommandList commandList { get; }

	public Action<string> OnUpdateText;
	public Action<bool> OnKeyWait;

	public virtual void Dispose ()
	{
		OnUpdateText = null;
		OnKeyWait = null;
	}

	public virtual bool SetScript(string script) {
		this.code = script;
		this.curPos = 0;
		this.waitTime = 0.0f;
		this.WaitCount = 0;
		this.IsKeyWait = false;
		this.CurrentText = string.Empty;
		SkipSpace();
		return true;
	}

	/// <summary>
	/// Counts back from the newest stored page: with three pages, 1 returns logs[2] and 3 returns
	/// logs[0]; any value above the count returns empty.
	/// </summary>
	public string GetLog(int offsetPage){
		if(offsetPage > logs.Count){
			return string.Empty;
		}else{
			return logs[logs.Count - offsetPage];
		}
	}

	public virtual void OnKeyPress(){
		if(IsKeyWait){
			IsKeyWait = false;
			if(OnKeyWait != null) OnKeyWait(IsKeyWait);
		}else{
			// Makes the next Update reveal text with no timing until it reaches a wait, a tag or
			// the end of the script.
			isSkipNextKey = true;
		}
	}

	/// <summary>
	/// Returns true while text remains or a wait is pending, and false once the script is
	/// exhausted; a key wait keeps it true even at the end.
	/// </summary>
	public virtual bool Update (float deltaTime)
	{
		if (IsKeyWait) return true;
		if(IsEndOfCode()){
			return false;
		}
		if(SleepWait > 0f) {
			SleepWait -= deltaTime;
			if(SleepWait >= 0f) {
				return true;
			}
		}
		if(WaitCount > 0) return true;
		waitTime += deltaTime;
		if(isSkipNextKey)
		{
			waitTime = TextWait;
		}
		while(waitTime >= TextWait) {
			waitTime -= TextWait;
			if(isSkipNextKey)
			{
				waitTime = TextWait;
			}
			if(code[curPos] == '/') {
				ParseShortCommand();
				// Refunds the character budget, so a short code costs no reveal time.
				waitTime += TextWait;
			}else if(code[curPos] == '<') {
				ParseTagCommand();
				// Only one tag is handled per Update call, and the skip flag is cleared after it,
				// so a rush ends at a tag.
				break;
			}else{
				CurrentText += code[curPos++];
				SendOnUpdateText();
			}
			if(IsWait) break;
			if(IsEndOfCode()) {
				if (IsWait) return true;
				else return false;
			}
			
		}
		isSkipNextKey = false;
		return true;
	}

	private void ParseShortCommand() {
		ReadChar(); // /
		switch(char.ToLower(CurrentChar())) {
		case '/':
			CurrentText += '/';
			SendOnUpdateText();
			break;
		case '<':
			CurrentText += '<';
			SendOnUpdateText();
			break;
		case 'k':
			IsKeyWait = true;
			if(OnKeyWait != null) OnKeyWait(IsKeyWait);
			break;
		case 'p':
			NextPage();
			break;
		case 'r':
			NextLine();
			break;
		}
		ReadChar();
		SkipNextText();
	}

	private void ParseTagCommand() {
		bool isEndTag = false;
		ReadChar(); // <
		SkipSpace();
		if(CurrentChar() == '/') {
			isEndTag = true;
			ReadChar();
		}
		string token = ReadToken();
		List<string> args = ReadArgs();
		MarkupLanguageCommandBase command = commandList.GetCommand(token);
		if(command != null) {
			if(!isEndTag) {
				command.Start(this, args);
			}else {
				command.End(this, args);
			}
		}
		SkipNextText();
	}
	private string ReadToken() {
		string token = string.Empty;
		SkipSpace();
		while(!IsEndOfCode() && !CurrentCharIsSpace() && CurrentChar() != '>') {
			token += ReadChar();
		}
		return token;
	}
	/// <summary>
	/// Splits on whitespace up to and including '&gt;': for '&lt;wait 2&gt;', ReadToken yields
	/// 'wait' and this yields ['2'].
	/// </summary>
	private List<string> ReadArgs() {
		List<string> args = new List<string>();
		bool isEndArgs = false;
		while(!isEndArgs && !IsEndOfCode()) {
			SkipSpace();
			if(IsEndOfCode()) {
				break;
			}
			string arg = string.Empty;
			while(!IsEndOfCode() && !CurrentCharIsSpace()) {
				if(CurrentChar() == '>') {
					ReadChar();
					isEndArgs = true;
					break;
				}
				arg += ReadChar();
			}
			if(!string.IsNullOrEmpty(arg)) {
				args.Add(arg);
			}
		}
		return args;
	}
	private void SkipSpace() {
		while(!IsEndOfCode() && CurrentCharIsSpace()) {
			curPos++;
		}
	}
	/// <summary>
	/// Skips tabs, line breaks and character code 7 after a command, so markup on its own line adds
	/// no breaks; ordinary spaces stay and are drawn.
	/// </summary>
	private void SkipNextText() {
		while(!IsEndOfCode() && !CurrentCharIsDrawCharacter()) {
			curPos++;
		}
	}

	private bool CurrentCharIsSpace() {
		return ((code[curPos] == ' ') || (code[curPos] == '\t') || (code[curPos] == '\r') || (code[curPos] == '\n') || (code[curPos] == 7));
	}
	private bool CurrentCharIsDrawCharacter() {
		return !((code[curPos] == '\t') || (code[curPos] == '\r') || (code[curPos] == '\n') || (code[curPos] == 7));
	}
	private char CurrentChar() {
		return code[curPos];
	}
	private char ReadChar() {
		return code[curPos++];
	}
	public bool IsEndOfCode() {
		return curPos >= code.Length;
	}

	public virtual void NextPage() {
		isSkipNextKey = false;
		logs.Add(CurrentText);
		CurrentText = string.Empty;
		SendOnUpdateText();
	}
	protected virtual void NextLine() {
		CurrentText += "\n";
	}

	public void SendOnUpdateText()
	{
		if(OnUpdateText != null) OnUpdateText(CurrentText);
	}
}
}

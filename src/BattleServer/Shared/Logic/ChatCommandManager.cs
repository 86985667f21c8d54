/*
 * Runs slash commands typed into chat. The constructor registers a fixed set of commands and loads
 * each one's saved state. ParseAndExecute splits a message, finds the command by its lower-cased
 * name and runs it if the caller's level is high enough. The command's OnChange callback, attached
 * with SetCallback, passes the effect on to whatever code registered it. Switch commands persist
 * an on/off flag through PreviewLabs.PlayerPrefs under their own name, and CreateRestoreStrings
 * turns each flag that is switched on back into a command line that can be replayed.
 */
using System;
using System.Collections.Generic;

namespace BattleServer.Shared.Logic
{
	public class ChatCommandManager
	{
		/// <summary>
		/// Ordered from least to most privileged; ParseAndExecute compares levels with &lt;, so a
		/// caller passes when its level is at or above the command's.
		/// </summary>
		public enum AdminLevel
		{ 
			User,
			GM,
			Dev,
			Admin
		}
		
		/// <summary>
		/// Base of every command: Execute returns the text reply, and the virtual members default
		/// to no saved state, a User requirement and a false flag.
		/// </summary>
		public abstract class CommandBase
		{
			/// <summary>
			/// One callback per command, which SetCallback replaces rather than adds to; it
			/// receives the command and the split message, whose first element is the "/name"
			/// token.
			/// </summary>
			public Action<CommandBase, string[]> OnChange;
			public abstract string name{get;}
			public abstract string Execute(ChatCommandManager manager, string[] args);
			public virtual string RestoreString{get{return string.Empty;}}
			public virtual AdminLevel RequireLevel{get{return AdminLevel.User;}}
			public virtual void Reset(ChatCommandManager manager){}
			public virtual bool GetBool(){return false;}
			public virtual void Save(){ }
			public virtual void Load(){ }
		}

		/// <summary>
		/// Command with no state: running it only fires OnChange and reports success, whether or
		/// not a callback is set.
		/// </summary>
		public abstract class CommandTriggerBase : CommandBase
		{
			public override string Execute(ChatCommandManager manager, string[] args)
			{
				if(OnChange != null)
				{ OnChange(this, args); }
			
				return name+ " success";
			}
		}
	
		/// <summary>
		/// Switch command holding one flag, which is saved under the command's name each time
		/// Execute or Reset changes it.
		/// </summary>
		public abstract class CommandOnOffBase : CommandBase
		{
			private bool enabled = false;
			/// <summary>
			/// Empty while the flag is off, so such switches produce no restore line; when on, it
			/// gives e.g. "/bigdmg True", which bool.TryParse accepts on replay because it ignores
			/// case.
			/// </summary>
			public override string RestoreString
			{
				get
				{ return (enabled)? "/"+name+ " "+ enabled.ToString() : string.Empty; }
			}

			public override bool GetBool()
			{ return enabled; }

			public override string Execute(ChatCommandManager manager, string[] args)
			{
				// A bare "/name" toggles the flag; a second word sets it, and any words after that
				// are ignored.
				if(args.Length == 1)
				{ enabled = !enabled; }
				else if(!bool.TryParse(args[1], out enabled))
				{ return name+ " error ["+ args[1]+"]"; }
			
				// Saves before OnChange runs, so the stored flag is already updated when the
				// callback fires.
				Save();
			
				if(OnChange != null)
				{ OnChange(this, args); }
			
				return name+ " is "+ enabled.ToString();
			}

			/// <summary>
			/// Turns the flag off and stores that; allreset calls this on every command.
			/// </summary>
			public override void Reset(ChatCommandManager manager){ enabled = false; Save();}
			public override void Save(){ PreviewLabs.PlayerPrefs.SetBool(name, enabled); }
			public override void Load(){ enabled = PreviewLabs.PlayerPrefs.GetBool(name); }
		}

		/// <summary>
		/// Registered commands in registration order; GetCommand, CreateRestoreStrings and allreset
		/// all walk this list in that order.
		/// </summary>
		private List<CommandBase> commandList = new List<CommandBase>();

		public ChatCommandManager()
		{
			commandList = new List<CommandBase>();
			commandList.Add(new Command_BIGDMG());
			commandList.Add(new Command_NODMGP());
			commandList.Add(new Command_NODMGE());
			commandList.Add(new Command_ALLRESET());
			commandList.Add(new Command_ALLDEAD());
			commandList.Add(new Command_MONSTERALLDEAD());
			commandList.Add(new Command_DEAD());
			commandList.Add(new Command_SMOKE_TEST());
			commandList.Add(new Command_SMOKE_TEST_LAST());
			commandList.Add(new Command_WAVEUPDATE());
			commandList.Add(new Command_DISCONNECT());
			commandList.Add(new Command_SHOWHATE());
			commandList.Add(new Command_INSTANT_TEST());
			commandList.Add(new Command_RACEOFF_TEST());

			// Restores each command's saved state right after registration; only the switch
			// commands override Load.
			commandList.ForEach(c => { c.Load(); });
		}

		/// <summary>
		/// Collects the non-empty restore lines in registration order; trigger commands, allreset
		/// and switches that are off add nothing.
		/// </summary>
		public List<string> CreateRestoreStrings()
		{
			List<string> commandLines = new List<string>();
			commandList.ForEach(c => { var line = c.RestoreString; if(!string.IsNullOrEmpty(line)){ commandLines.Add(line); } });

			return commandLines;
		}

		/// <summary>
		/// Replaces the named command's callback; an unknown name is ignored without error.
		/// </summary>
		public void SetCallback(string commandName, Action<CommandBase, string[]> callback)
		{
			var command = GetCommand(commandName);
			if(command == null)
			{ return; }
		
			command.OnChange = callback;
		}
	
		/// <summary>
		/// Returns the message unchanged when it is empty, does not start with '/', names no
		/// command, or comes from a caller whose level is too low; otherwise returns the command's
		/// reply.
		/// </summary>
		public string ParseAndExecute(AdminLevel adminLevel, string chatMessage)
		{
			if(string.IsNullOrEmpty(chatMessage))
			{ return chatMessage; }
			if(chatMessage[0] != '/')
			{ return chatMessage; }
			
			// Splits on single spaces, so "/bigdmg  true" with two spaces gives an empty second
			// word and the reply "bigdmg error []".
			string[] args = chatMessage.Split(new char[]{' '});
			var commandName = args[0].Substring(1);
			var command = GetCommand(commandName);

			if(command == null)
			{ return chatMessage; }

			// Every registered command requires Dev, so only Dev and Admin callers can run them.
			if(adminLevel < command.RequireLevel)
			{ return chatMessage; }
			
			return command.Execute(this, args);
		}
	
		/// <summary>
		/// Lower-cases the name before an exact match against the registered names, so "/BigDmg"
		/// finds bigdmg; returns null when nothing matches.
		/// </summary>
		public CommandBase GetCommand(string commandName)
		{
			var name = commandName.ToLower();
			return commandList.Find(a => { return a.name == name; });
		}

		public class Command_BIGDMG : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "bigdmg";} }
		}
		public class Command_NODMGP : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "nodmgp";} }
		}
		public class Command_NODMGE : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "nodmge";} }
		}
		public class Command_SHOWHATE : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "showhate";} }
		}
		/// <summary>
		/// Resets every registered command, itself included. It fires each one's OnChange with the
		/// allreset command and its arguments as the sender, not the command that was reset.
		/// </summary>
		public class Command_ALLRESET : CommandBase
		{ 
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "allreset";} }
			public override string Execute(ChatCommandManager manager, string[] args)
			{
				foreach(CommandBase command in manager.commandList)
				{
					command.Reset(manager);
					if(command.OnChange != null)
					{ command.OnChange(this, args);}
				}
			
				return name+ " success";
			}
		}
		public class Command_ALLDEAD : CommandTriggerBase
		{ 
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "alldead";} }
		}
		public class Command_MONSTERALLDEAD : CommandTriggerBase
		{ 
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "monsteralldead";} }
		}
		public class Command_DEAD : CommandTriggerBase
		{ 
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "dead";} }
		}
		public class Command_SMOKE_TEST : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "smoketest";} }
		}
		public class Command_SMOKE_TEST_LAST : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "smokelast";} }
		}
		public class Command_WAVEUPDATE : CommandTriggerBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "waveupdate";} } 
		}
		public class Command_DISCONNECT : CommandTriggerBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "disconnect";} } 
		}
		public class Command_INSTANT_TEST : CommandTriggerBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "instant";} } 
		}
		public class Command_RACEOFF_TEST : CommandOnOffBase
		{
			public override AdminLevel RequireLevel { get { return AdminLevel.Dev; } }
			public override string name{ get{ return "raceoff";} } 
		}
	}
}

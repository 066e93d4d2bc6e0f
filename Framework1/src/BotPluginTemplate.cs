/*
 * Base class for bot plugins. Setting Host registers the plugin with the host, and the Update
 * methods are empty hooks to override. OnChangeKeys and OnChangeBotStatus raise the events that
 * the host subscribes to.
 */
using System;

namespace Framework1
{
	public class ChangeKeysEventArgs: EventArgs
	{
		public KeySet keys;
	}
	
	public class ChangeBotStatusEventArgs: EventArgs
	{
		public BotStatus status;
	}
	
	public abstract class BotPluginTemplate: IBotPlugin
	{
		public PluginTypes PluginType
		{
			get { return PluginTypes.BotPlugin; }
		}
			
		private IPluginHost theHost;
		public IPluginHost Host
		{
			set
			{
				theHost = value;
				// Registration is a side effect of this setter, so assigning Host is what puts the
				// plugin into the host's list.
				theHost.RegisterPlugin(this);
			}
		}
			
		/// <summary>
		/// The host wires the events of only the bot whose ToString matches its chosen name, so a
		/// bot subclass must override this.
		/// </summary>
		public override string ToString()
		{
			return "BotPlugin";
		}
		
		public virtual void UpdatePlayfield(Playfield playfield)
		{
		}
		
		public virtual void UpdateCurrentKeys(KeySet keys)
		{
		}
		
		public virtual void UpdateCalibration(GameCalibration calibration)
		{
		}
		
		public virtual void UpdateBotStatus(BotStatus status)
		{
		}
		
		public event ChangeKeysEventHandler ChangeKeys;
		public event ChangeBotStatusEventHandler ChangeBotStatus;
		
		protected virtual void OnChangeKeys(ChangeKeysEventArgs e)
		{
			if (ChangeKeys != null)
				ChangeKeys(this, e);
		}

		protected virtual void OnChangeBotStatus(ChangeBotStatusEventArgs e)
		{
			if (ChangeBotStatus != null)
				ChangeBotStatus(this, e);
		}
	}
}

/*
 * Base class for statistics plugins. Setting Host registers the plugin, and the Update hooks do
 * nothing by default. OnChangeCalibration raises the event the host subscribes to for each
 * statistics plugin; the host then sends a clone of the calibration to every plugin.
 */
using System;

namespace Framework1
{
	public class ChangeCalibrationEventArgs: EventArgs
	{
		public GameCalibration calibration;
	}
	
	public abstract class StatisticsPluginTemplate: IStatisticsPlugin
	{
		public PluginTypes PluginType
		{
			get { return PluginTypes.StatisticsPlugin; }
		}
			
		private IPluginHost theHost;
		public IPluginHost Host
		{
			set
			{
				theHost = value;
				theHost.RegisterPlugin(this);
			}
		}
			
		public override string ToString()
		{
			return "StatisticsPlugin";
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
		
		public event ChangeCalibrationEventHandler ChangeCalibration;
		
		protected virtual void OnChangeCalibration(ChangeCalibrationEventArgs e)
		{
			// With no subscribers, raising the event does nothing.
			if (ChangeCalibration != null)
				ChangeCalibration(this, e);
		}
	}
}

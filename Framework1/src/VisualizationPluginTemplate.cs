/*
 * Base class for visualization plugins. The host runs StartVisualization on a background thread at
 * registration and calls StopVisualization from the main thread when the game ends; both do
 * nothing by default.
 */
namespace Framework1
{
	/// <summary>
	/// Description of VisualizationPluginTemplate.
	/// </summary>
	public abstract class VisualizationPluginTemplate: IVisualizationPlugin
	{
		public PluginTypes PluginType
		{
			get { return PluginTypes.VisualizationPlugin; }
		}
			
		private IPluginHost theHost;
		public IPluginHost Host
		{
			set
			{
				theHost = value;
				// RegisterPlugin starts the visualization thread during this call, so
				// StartVisualization can begin running before the setter returns.
				theHost.RegisterPlugin(this);
			}
		}
			
		public override string ToString()
		{
			return "VisualizationPlugin";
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
		
		public virtual void StartVisualization()
		{
		}
		
		public virtual void StopVisualization()
		{
		}
	}
}

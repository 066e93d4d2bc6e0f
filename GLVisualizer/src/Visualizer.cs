/*
 * Subclasses VisualizationPluginTemplate; its constructor only writes an info log entry tagged
 * GLVisualizer.
 */
using System.Windows.Forms;
using Framework1;

namespace GLVisualizer {
	public class Visualizer : VisualizationPluginTemplate
	{
		public Visualizer() {
            LogOutput.LogInfo("GLVisualizer", "Starting GLVisualizer");
		}
    }
}

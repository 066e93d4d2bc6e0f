namespace Framework1
{
    /// <summary>
    /// The IVisualizationPlugin Interface extends the IPlugin interface. It shall be implemented by any VisualizationPlugin.
    /// The IVisualizationPlugin uses the convenient Start- and Stop-method instead of Update, which have been
    /// defined in the IPlugin interface.
    /// </summary>
    public interface IVisualizationPlugin : IPlugin
    {
        /// <summary>
        /// Visualization plugins are started and stopped explicitly rather than driven only by the
        /// update calls.
        /// </summary>
        void StartVisualization();
        void StopVisualization();
    }
}

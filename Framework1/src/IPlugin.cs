using Framework1;

namespace Framework1
{
    /// <summary>
    /// The IPlugin Interface is the general Interface of all Plugins and must be implemented by any plugin.
    /// The IPlugin Interface is made for communication from Plugins to Host and vice versa.
    /// It offers the methods of the Update-Concept, methods for registration of the plugin at the host
    /// and a method for setting the Host.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Set-only: the host hands itself to the plugin, and the plugin keeps it to call
        /// RegisterPlugin.
        /// </summary>
        IPluginHost Host
        {
            set;
        }

        /// <summary>
        /// The host uses this value to decide which specialised interface the plugin implements.
        /// </summary>
        PluginTypes PluginType
        {
            get;
        }

        /// <summary>
        /// The host pushes state to each plugin through these four calls, and a plugin may ignore
        /// any of them.
        /// </summary>
        void UpdatePlayfield(Playfield playfield);
        void UpdateCurrentKeys(KeySet keys);
        void UpdateCalibration(GameCalibration calibration);
        void UpdateBotStatus(BotStatus status);

    }
}

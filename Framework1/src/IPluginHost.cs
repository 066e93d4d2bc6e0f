namespace Framework1
{
    /// <summary>
    /// The basic methods a PluginHost has to offer, the registration of plugins.
    /// </summary>
    public interface IPluginHost 
    {
        /// <summary>
        /// Called by a plugin once it has been given the host.
        /// </summary>
        void RegisterPlugin(IPlugin plugin);
    }
}

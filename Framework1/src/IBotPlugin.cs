namespace Framework1
{
    /// <summary>
    /// IBotPlugin Interface extends the IPlugin interface. It shall be implemented by any BotPlugin.
    /// The IBotPlugin has two events, one for changing the Keys and one for Updating the BotStatus
    /// </summary>
    public interface IBotPlugin : IPlugin
    {
        /// <summary>
        /// Bot plugins send key changes and their status to the host through these events instead
        /// of setting keys directly.
        /// </summary>
        event ChangeKeysEventHandler ChangeKeys;
        event ChangeBotStatusEventHandler ChangeBotStatus;
    }
}

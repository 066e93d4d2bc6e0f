namespace Framework1
{
    /// <summary>
    /// The IStatisticsPlugin Interface extends the IPlugin interface. It shall be implemented by any StatisticsPlugin.
    /// The IStatisticsPlugin has one event, changing the Calibration.
    /// </summary>
    public interface IStatisticsPlugin : IPlugin
    {
        /// <summary>
        /// Statistics plugins report calibration changes to the host through this event.
        /// </summary>
        event ChangeCalibrationEventHandler ChangeCalibration;
    }
}

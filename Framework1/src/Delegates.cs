/*
 * Handler signatures for the framework's events, each taking the sender and event data for
 * received frames, key changes, calibration changes or bot status changes.
 */
namespace Framework1
{
    public delegate void FrameReceivedEventHandler(object sender, FrameReceivedEventArgs e);
    public delegate void ChangeKeysEventHandler(object sender, ChangeKeysEventArgs e);
    public delegate void ChangeCalibrationEventHandler(object sender, ChangeCalibrationEventArgs e);
    public delegate void ChangeBotStatusEventHandler(object sender, ChangeBotStatusEventArgs e);
}

/*
 * Numbers the kinds of simulator events, with zero meaning an unknown event.
 */
namespace Syvirio.Lib.ForesightClientListener
{
    public enum SimulatorEventId
    {
        Unknown = 0,
        ShotReceived = 1,
        ScreenImpact = 2,
        SpinReceived = 3,
        LaunchMonitorStatusChanged = 4,
        HmtDataReceived = 5,
    }
}

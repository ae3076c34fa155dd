/*
 * Settings that are saved between runs: the chosen connection type and its TCP parameters.
 */
namespace VelmeTo;

public class AppConfiguration
{
    public ConnectionType ConnectionType { get; set; }

    public AppConfiguration_TCP Tcp { get; set; }
}

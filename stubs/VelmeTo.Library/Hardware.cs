// Stand-in for the device maker's library (not served by any registry): only the members the app calls.
namespace VelmeTo.Library.Hardware;

/// <summary>
/// A device reached over one connection.
/// </summary>
public interface IDeviceManager
{
    bool IsConnected { get; }

    /// <summary>
    /// Returns whether the device could be reached.
    /// </summary>
    bool Connect();
}

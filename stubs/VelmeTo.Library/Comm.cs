// Stand-in for the device maker's library (not served by any registry): only the members the app calls.
namespace VelmeTo.Library.Comm;

/// <summary>
/// Where a reader on TCP is reached.
/// </summary>
public record TcpConnectionSettings(string Ip, int Port);

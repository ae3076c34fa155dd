/*
 * TCP connection settings: the target IP, the port and a one-byte device id.
 */
namespace VelmeTo;

public class AppConfiguration_TCP
{
    public byte DeviceId { get; set; }
    public string Ip { get; set; }
    public int Port { get; set; }
}

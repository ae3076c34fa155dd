// Stand-in for the device maker's library (not served by any registry): only the members the app calls.
using System.Collections.Generic;
using System.Net;

namespace VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;

public enum ParityType
{
    None,
    Even,
    Odd
}

/// <summary>
/// EPC Gen2 backscatter encodings the reader can use.
/// </summary>
public enum RfMode
{
    Fm0,
    Miller2,
    Miller4,
    Miller8
}

public class ROMParameters_Generic
{
    public byte DeviceAddress { get; set; }
    public IPAddress Tcp_IpAddress { get; set; }
    public IPAddress Tcp_SubnetMask { get; set; }
    public int Tcp_Port { get; set; }
    public int Serial_BaudRate { get; set; }
    public int Serial_DataBits { get; set; }
    public int Serial_StopBits { get; set; }
    public ParityType Serial_Parity { get; set; }
    /// <summary>
    /// Milliseconds between two spontaneous inventories.
    /// </summary>
    public int InventoryDuration { get; set; }
    public bool SpontaneousMode { get; set; }
}

public class AntennaParameters
{
    public byte Number { get; set; }
    /// <summary>
    /// Hundredths of dBm.
    /// </summary>
    public ushort TxPower { get; set; }
    /// <summary>
    /// Hundredths of dBm.
    /// </summary>
    public ushort RxPower { get; set; }
    public bool IsActive { get; set; }
}

public class ROMParameters_Antennas
{
    public List<AntennaParameters> Antennas { get; set; }
}

public class ROMParameters_FrequenciesChannels
{
    /// <summary>
    /// kHz.
    /// </summary>
    public List<uint> Frequencies { get; set; }
    public ushort DwellPerFrequencyMs { get; set; }
    public ushort DwellPerAntennaMs { get; set; }
}

public class ROMParameters_TAGSection
{
    public byte Session { get; set; }
    public byte Target { get; set; }
    public RfMode RfMode { get; set; }
    /// <summary>
    /// 15 lets the reader adapt Q itself.
    /// </summary>
    public byte QValue { get; set; }
}

public class ROMParameters_Reader
{
    public bool UseAntennaPortAsIdentifier { get; set; }
    public byte RssiUsageMode { get; set; }
    public bool UseTagMemoryAsIdentifier { get; set; }
}

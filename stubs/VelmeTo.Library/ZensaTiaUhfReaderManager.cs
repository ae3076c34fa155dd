// Stand-in for the device maker's library (not served by any registry), and for the reader itself:
// no device is reached. Its ROM sections live in memory for the life of the process, starting from
// factory defaults, and the tags in its field are read from tags.txt beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using VelmeTo.Library.Comm;
using VelmeTo.Library.Hardware;

namespace VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;

public interface IDefaultUhfReaderManager : IDeviceManager
{
    /// <summary>
    /// Raised for each tag in the field every InventoryDuration ms while SpontaneousMode is on.
    /// </summary>
    event EventHandler<TagReceivedEventArgs> TagReceived;

    ManagerResult<T> ReadROMParameters<T>(ROMSections section);
    ManagerResultBase WriteROMParameters(ROMSections section, object parameters);
    ManagerResultBase ResetROMParametersToDefault(ROMSections section);
    ManagerResult<InventoryData> GetInventory(bool getAntennaNo, bool getRssi);
}

public class ZensaTiaUhfReaderManager : IDefaultUhfReaderManager
{
    private static readonly Dictionary<ROMSections, object> Sections = Enum.GetValues<ROMSections>().ToDictionary(s => s, FactoryDefaults);

    private readonly TcpConnectionSettings tcp;
    private Timer spontaneousTimer;

    public event EventHandler<TagReceivedEventArgs> TagReceived;

    /// <summary>
    /// A reader on the CAN J1939 bus.
    /// </summary>
    public ZensaTiaUhfReaderManager()
    {
    }

    public ZensaTiaUhfReaderManager(TcpConnectionSettings tcp)
    {
        this.tcp = tcp;
    }

    public bool IsConnected { get; private set; }

    /// <summary>
    /// Over TCP only an address that is no IP address fails; no socket is opened.
    /// </summary>
    public bool Connect()
    {
        IsConnected = tcp == null || IPAddress.TryParse(tcp.Ip, out _);
        UpdateSpontaneousTimer();
        return IsConnected;
    }

    public ManagerResult<T> ReadROMParameters<T>(ROMSections section)
    {
        lock (Sections)
        {
            return new ManagerResult<T> { Success = IsConnected, Data = IsConnected ? (T)Sections[section] : default };
        }
    }

    public ManagerResultBase WriteROMParameters(ROMSections section, object parameters)
    {
        if (IsConnected)
        {
            lock (Sections)
            {
                Sections[section] = parameters;
            }
            UpdateSpontaneousTimer();
        }
        return new ManagerResultBase { Success = IsConnected };
    }

    public ManagerResultBase ResetROMParametersToDefault(ROMSections section) => WriteROMParameters(section, FactoryDefaults(section));

    public ManagerResult<InventoryData> GetInventory(bool getAntennaNo, bool getRssi)
    {
        if (!IsConnected)
            return new ManagerResult<InventoryData> { Success = false };

        List<TagData> tags = TagsInField();
        tags.ForEach(t =>
        {
            if (!getAntennaNo) t.AntennaNumber = null;
            if (!getRssi) t.Rssi = null;
        });
        return new ManagerResult<InventoryData> { Success = true, Data = new InventoryData { Tags = tags } };
    }

    /// <summary>
    /// The tags of tags.txt that stand on an active antenna.
    /// </summary>
    private static List<TagData> TagsInField()
    {
        List<byte> active;
        lock (Sections)
        {
            active = ((ROMParameters_Antennas)Sections[ROMSections.Antennas]).Antennas.Where(a => a.IsActive).Select(a => a.Number).ToList();
        }
        return File.ReadLines(Path.Combine(AppContext.BaseDirectory, "tags.txt"))
            .Select(Decoders.DecodeTagLine)
            .Where(t => t != null && active.Contains(t.AntennaNumber.Value))
            .ToList();
    }

    private void UpdateSpontaneousTimer()
    {
        ROMParameters_Generic general;
        lock (Sections)
        {
            general = (ROMParameters_Generic)Sections[ROMSections.General];
        }
        spontaneousTimer?.Dispose();
        spontaneousTimer = (IsConnected && general.SpontaneousMode && general.InventoryDuration > 0)
            ? new Timer(_ => TagsInField().ForEach(t => TagReceived?.Invoke(this, new TagReceivedEventArgs { Data = t })), null, general.InventoryDuration, general.InventoryDuration)
            : null;
    }

    private static object FactoryDefaults(ROMSections section) => section switch
    {
        ROMSections.General => new ROMParameters_Generic
        {
            DeviceAddress = 1,
            Tcp_IpAddress = IPAddress.Loopback,
            Tcp_SubnetMask = IPAddress.Parse("255.255.255.0"),
            Tcp_Port = 4001,
            Serial_BaudRate = 115200,
            Serial_DataBits = 8,
            Serial_StopBits = 1,
            Serial_Parity = ParityType.None,
            InventoryDuration = 1000,
        },
        ROMSections.Antennas => new ROMParameters_Antennas
        {
            Antennas = Enumerable.Range(1, 4).Select(n => new AntennaParameters { Number = (byte)n, TxPower = 3000, RxPower = 3000, IsActive = n == 1 }).ToList()
        },
        ROMSections.FrequencyChannels => new ROMParameters_FrequenciesChannels
        {
            Frequencies = [865700, 866300, 866900, 867500],
            DwellPerFrequencyMs = 200,
            DwellPerAntennaMs = 100
        },
        ROMSections.TAGSection => new ROMParameters_TAGSection { Session = 1, RfMode = RfMode.Miller4, QValue = 15 },
        _ => new ROMParameters_Reader { UseAntennaPortAsIdentifier = true, RssiUsageMode = 1 },
    };
}

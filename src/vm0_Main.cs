/*
 * Holds the state of every main screen in one instance: copies of the reader's ROM sections in
 * display units, the inventory list keyed by EPC, and the inputs of tag operations. Each *_Read
 * method fetches its section through ReadSection on a long-running task. On success it copies the
 * fields into notifying properties and returns null; on failure it returns ReadingError and leaves
 * the properties as they were. The reads need a connected IDefaultUhfReaderManager in
 * App.AppData.DeviceManager, as uc0_Intro sets it. RunBusyAsync wraps such awaits so that views
 * can show IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VelmeTo.Library.DeviceProtocols;
using VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;

namespace VelmeTo;

/// <summary>
/// View model of the main view, shared by its screens through App.AppData.ViewModelMain.
/// </summary>
public class vm0_Main : ViewModelBase
{
    /// <summary>
    /// A listed tag not seen for longer than this is marked obsolete.
    /// </summary>
    public static readonly TimeSpan ObsoleteAfter = TimeSpan.FromSeconds(3);

    /// <summary>
    /// The error text every *_Read method returns when the reader reports failure.
    /// </summary>
    private const string ReadingError = "Reading error.";

    #region Nested classes

    /// <summary>
    /// A channel the reader can tune, in MHz.
    /// </summary>
    public class AvailableFrequencyItem(decimal frequency)
    {
        /// <summary>
        /// Held in MHz, e.g. 865.1; AddSelectedFrequency copies this value into Frequencies.
        /// </summary>
        public decimal Frequency { get; } = frequency;
    }

    /// <summary>
    /// An antenna port; powers in dBm.
    /// </summary>
    public class AntennaItem
    {
        public byte Number { get; set; }
        /// <summary>
        /// In dBm with decimals, converted from the reader's hundredths, so 3000 becomes 30.
        /// </summary>
        public decimal TxPower { get; set; }
        public decimal RxPower { get; set; }
        public bool IsActive { get; set; }
    }

    public class MemoryBankItem(byte id, string name)
    {
        public byte Id { get; } = id;
        public string Name { get; } = name;
    }

    /// <summary>
    /// A tag of the inventory list, identified by its EPC.
    /// </summary>
    public class InventoryTagInfo : ViewModelBase
    {
        private byte? antenna;
        private int? rssi;
        /// <summary>
        /// Starts at creation time, so a newly built tag counts as just seen; InsertInventoryTag
        /// copies it onto an already listed tag.
        /// </summary>
        private DateTime lastSeen = DateTime.Now;
        private bool isObsolete;

        public InventoryTagInfo(string epcHex, byte? antenna, int? rssi)
        {
            // Convert.FromHexString accepts upper or lower case without separators and throws
            // FormatException on an odd length or a non-hex character, so "e2801160" and
            // "E2801160" give the same four bytes.
            Epc = Convert.FromHexString(epcHex);
            this.antenna = antenna;
            this.rssi = rssi;
        }

        public byte[] Epc { get; }
        /// <summary>
        /// Computed from Epc on every read, as upper-case byte pairs separated by spaces, e.g. "E2
        /// 80 11 60".
        /// </summary>
        public string EpcHex => Utils.BytesToHex(Epc);
        public byte? Antenna { get => antenna; set => Set(ref antenna, value); }
        public int? Rssi { get => rssi; set => Set(ref rssi, value); }
        public DateTime LastSeen { get => lastSeen; set => Set(ref lastSeen, value); }
        public bool IsObsolete { get => isObsolete; set => Set(ref isObsolete, value); }
    }

    #endregion

    #region Busy

    private bool isBusy;

    /// <summary>
    /// Only RunBusyAsync sets it.
    /// </summary>
    public bool IsBusy { get => isBusy; private set => Set(ref isBusy, value); }

    /// <summary>
    /// Shows the view busy while the action runs, and clears it even when the action throws.
    /// </summary>
    public async Task<T> RunBusyAsync<T>(Func<Task<T>> action)
    {
        IsBusy = true;
        try
        {
            // Because the await sits inside the try, the finally runs only after the action
            // completes, whether it faulted or not.
            return await action();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Wraps the plain task in one that yields a dummy true, so both overloads share the same
    /// try/finally.
    /// </summary>
    public Task RunBusyAsync(Func<Task> action) => RunBusyAsync(async () => { await action(); return true; });

    #endregion

    #region Main menu

    private ViewsMain selectedViewMain;

    /// <summary>
    /// Raises PropertyChanged only when a different screen is picked.
    /// </summary>
    public ViewsMain SelectedViewMain { get => selectedViewMain; set => Set(ref selectedViewMain, value); }

    #endregion

    #region Reader

    /// <summary>
    /// The as cast gives null when no manager is set or when the manager does not implement
    /// IDefaultUhfReaderManager.
    /// </summary>
    private static IDefaultUhfReaderManager Reader => App.AppData.DeviceManager as IDefaultUhfReaderManager;

    /// <summary>
    /// The reader call blocks, so it runs on its own thread, as the writes of uc1_Configuration do.
    /// </summary>
    private static Task<ManagerResult<T>> ReadSection<T>(ROMSections section) =>
        Task.Factory.StartNew(() => Reader.ReadROMParameters<T>(section), TaskCreationOptions.LongRunning);

    #endregion

    #region Section #0 (General)

    private byte deviceId;
    private string tcp_Ip;
    private string tcp_SubNetMask;
    private int tcp_Port;
    private int serial_SelectedBaudRate;
    private int serial_SelectedDataBits;
    private int serial_SelectedStopBits;
    private string serial_SelectedParity;
    private int inventoryDuration;
    private bool spontaneousMode;

    public List<int> BaudRates { get; } = [9600, 19200, 38400, 57600, 115200];
    public List<int> DataBitsList { get; } = [7, 8];
    public List<int> StopBitsList { get; } = [1, 2];
    /// <summary>
    /// Spelled as the ParityType names, so Serial_Parity.ToString() in GeneralSection_Read matches
    /// an entry.
    /// </summary>
    public List<string> Parities { get; } = ["None", "Even", "Odd"];

    public byte DeviceId { get => deviceId; set => Set(ref deviceId, value); }
    public string Tcp_Ip { get => tcp_Ip; set => Set(ref tcp_Ip, value); }
    public string Tcp_SubNetMask { get => tcp_SubNetMask; set => Set(ref tcp_SubNetMask, value); }
    public int Tcp_Port { get => tcp_Port; set => Set(ref tcp_Port, value); }
    public int Serial_SelectedBaudRate { get => serial_SelectedBaudRate; set => Set(ref serial_SelectedBaudRate, value); }
    public int Serial_SelectedDataBits { get => serial_SelectedDataBits; set => Set(ref serial_SelectedDataBits, value); }
    public int Serial_SelectedStopBits { get => serial_SelectedStopBits; set => Set(ref serial_SelectedStopBits, value); }
    public string Serial_SelectedParity { get => serial_SelectedParity; set => Set(ref serial_SelectedParity, value); }
    public int InventoryDuration { get => inventoryDuration; set => Set(ref inventoryDuration, value); }
    public bool SpontaneousMode { get => spontaneousMode; set => Set(ref spontaneousMode, value); }

    /// <summary>
    /// Returns null on success, otherwise the error text.
    /// </summary>
    public async Task<string> GeneralSection_Read()
    {
        ManagerResult<ROMParameters_Generic> res = await ReadSection<ROMParameters_Generic>(ROMSections.General);
        // On failure no property is touched, so the view keeps its previous values.
        if (!res.Success)
            return ReadingError;

        DeviceId = res.Data.DeviceAddress;
        // IPAddress.ToString gives the dotted form, e.g. 127.0.0.1.
        Tcp_Ip = res.Data.Tcp_IpAddress.ToString();
        Tcp_SubNetMask = res.Data.Tcp_SubnetMask.ToString();
        Tcp_Port = res.Data.Tcp_Port;
        Serial_SelectedBaudRate = res.Data.Serial_BaudRate;
        Serial_SelectedDataBits = res.Data.Serial_DataBits;
        Serial_SelectedStopBits = res.Data.Serial_StopBits;
        Serial_SelectedParity = res.Data.Serial_Parity.ToString();
        InventoryDuration = res.Data.InventoryDuration;
        SpontaneousMode = res.Data.SpontaneousMode;
        return null;
    }

    #endregion

    #region Section #2 (Antennas)

    public ObservableCollection<AntennaItem> Antennas { get; } = new();

    /// <summary>
    /// Returns null on success, otherwise the error text.
    /// </summary>
    public async Task<string> AntennaSection_Read()
    {
        ManagerResult<ROMParameters_Antennas> res = await ReadSection<ROMParameters_Antennas>(ROMSections.Antennas);
        if (!res.Success)
            return ReadingError;

        // Cleared first, so reading again replaces the list instead of appending to it.
        Antennas.Clear();
        foreach (AntennaParameters a in res.Data.Antennas)
        {
            // Dividing by 100m turns hundredths of dBm into dBm exactly in decimal, so 2750
            // becomes 27.5.
            Antennas.Add(new AntennaItem { Number = a.Number, TxPower = a.TxPower / 100m, RxPower = a.RxPower / 100m, IsActive = a.IsActive });
        }
        return null;
    }

    #endregion

    #region Section #3 (Frequencies & Channels)

    private int dwellPerFrequencyMs;
    private int dwellPerAntennaMs;

    /// <summary>
    /// The 200 kHz channels of 865-868 MHz and the 500 kHz channels of 902-928 MHz.
    /// </summary>
    public List<AvailableFrequencyItem> AvailableFrequencies { get; } =
        Enumerable.Range(0, 15).Select(i => 865.1m + i * 0.2m)
            .Concat(Enumerable.Range(0, 50).Select(i => 902.75m + i * 0.5m))
            .Select(f => new AvailableFrequencyItem(f)).ToList();

    /// <summary>
    /// Selected channels in MHz, in ascending order.
    /// </summary>
    public ObservableCollection<decimal> Frequencies { get; } = new();

    /// <summary>
    /// Dwell times in milliseconds, taken unchanged from the reader.
    /// </summary>
    public int DwellPerFrequencyMs { get => dwellPerFrequencyMs; set => Set(ref dwellPerFrequencyMs, value); }
    public int DwellPerAntennaMs { get => dwellPerAntennaMs; set => Set(ref dwellPerAntennaMs, value); }

    /// <summary>
    /// Adds the frequencies not already selected, keeping the list in order.
    /// </summary>
    public void AddSelectedFrequency(List<AvailableFrequencyItem> items)
    {
        // Union keeps each value once, counting both the list and the new items, and Order sorts
        // ascending: {866.3} merged with {867.5, 865.7, 866.3, 867.5} gives 865.7, 866.3, 867.5.
        // ToList builds the result before the Clear below, because the lazy query reads
        // Frequencies itself.
        List<decimal> merged = Frequencies.Union(items.Select(i => i.Frequency)).Order().ToList();
        // Rebuilt in place rather than replaced, since the property has no setter and bindings
        // hold this collection.
        Frequencies.Clear();
        merged.ForEach(Frequencies.Add);
    }

    public void RemoveSelectedFrequency(List<decimal> frequencies)
    {
        // Removes by value; a value not in the list, such as 900, is ignored.
        frequencies.ForEach(f => Frequencies.Remove(f));
    }

    /// <summary>
    /// Returns null on success, otherwise the error text.
    /// </summary>
    public async Task<string> FrequenciesSection_Read()
    {
        ManagerResult<ROMParameters_FrequenciesChannels> res = await ReadSection<ROMParameters_FrequenciesChannels>(ROMSections.FrequencyChannels);
        if (!res.Success)
            return ReadingError;

        Frequencies.Clear();
        // The reader gives kHz, so 865700 becomes 865.7 MHz; values are added in the order the
        // reader returns them.
        res.Data.Frequencies.ForEach(kHz => Frequencies.Add(kHz / 1000m));
        DwellPerFrequencyMs = res.Data.DwellPerFrequencyMs;
        DwellPerAntennaMs = res.Data.DwellPerAntennaMs;
        return null;
    }

    #endregion

    #region Section #5 (TAG & Reader)

    private byte session;
    private byte target;
    private RfMode rfMode;
    private bool isQStatic;
    private byte selectedQStaticValue;
    private bool useAntennaPortAsIdentifier;
    private byte rssiUsageMode;
    private bool useTagMemoryAsIdentifier;

    public List<byte> Sessions { get; } = [0, 1, 2, 3];
    public List<byte> Targets { get; } = [0, 1];
    /// <summary>
    /// 15 is left out: the reader takes it as a Q that is not static.
    /// </summary>
    public List<byte> QStaticValues { get; } = Enumerable.Range(0, 15).Select(q => (byte)q).ToList();

    public byte Session { get => session; set => Set(ref session, value); }
    public byte Target { get => target; set => Set(ref target, value); }
    public RfMode RfMode { get => rfMode; set => Set(ref rfMode, value); }
    public bool IsQStatic { get => isQStatic; set => Set(ref isQStatic, value); }
    public byte SelectedQStaticValue { get => selectedQStaticValue; set => Set(ref selectedQStaticValue, value); }
    public bool UseAntennaPortAsIdentifier { get => useAntennaPortAsIdentifier; set => Set(ref useAntennaPortAsIdentifier, value); }
    public byte RssiUsageMode { get => rssiUsageMode; set => Set(ref rssiUsageMode, value); }
    public bool UseTagMemoryAsIdentifier { get => useTagMemoryAsIdentifier; set => Set(ref useTagMemoryAsIdentifier, value); }

    /// <summary>
    /// Returns null on success, otherwise the error text.
    /// </summary>
    public async Task<string> TagAndReaderSections_Read()
    {
        // The two sections are read one after the other, and no property changes unless both reads
        // succeed.
        ManagerResult<ROMParameters_TAGSection> tag = await ReadSection<ROMParameters_TAGSection>(ROMSections.TAGSection);
        ManagerResult<ROMParameters_Reader> reader = await ReadSection<ROMParameters_Reader>(ROMSections.ReaderSection);
        if (!tag.Success || !reader.Success)
            return ReadingError;

        Session = tag.Data.Session;
        Target = tag.Data.Target;
        RfMode = tag.Data.RfMode;
        // Q 15 means the reader adapts Q itself, and any other value is a static Q: QValue 4 gives
        // IsQStatic true and SelectedQStaticValue 4.
        IsQStatic = tag.Data.QValue != 15;
        // When Q is adaptive, SelectedQStaticValue keeps its earlier value.
        if (IsQStatic)
            SelectedQStaticValue = tag.Data.QValue;
        UseAntennaPortAsIdentifier = reader.Data.UseAntennaPortAsIdentifier;
        RssiUsageMode = reader.Data.RssiUsageMode;
        UseTagMemoryAsIdentifier = reader.Data.UseTagMemoryAsIdentifier;
        return null;
    }

    #endregion

    #region Inventory

    /// <summary>
    /// Plain properties: changing them raises no PropertyChanged.
    /// </summary>
    public bool IsInventoryReading { get; set; }
    public bool GetAntennaInfo { get; set; } = true;
    public bool GetRssiInfo { get; set; } = true;

    public ObservableCollection<InventoryTagInfo> InventoryTags { get; } = new();

    /// <summary>
    /// Adds a tag, or updates the one already listed with the same EPC.
    /// </summary>
    public void InsertInventoryTag(InventoryTagInfo info)
    {
        // EPCs are compared by their bytes, not by reference, in a linear search over the list.
        InventoryTagInfo listed = InventoryTags.FirstOrDefault(t => t.Epc.SequenceEqual(info.Epc));
        if (listed == null)
        {
            // A new tag is added as given and keeps the LastSeen it got at creation.
            InventoryTags.Add(info);
            return;
        }

        // Only these three are copied. A null antenna or RSSI from a read that did not ask for
        // them overwrites the listed value, and IsObsolete is left for SetIsObsolete to recompute.
        listed.Antenna = info.Antenna;
        listed.Rssi = info.Rssi;
        listed.LastSeen = info.LastSeen;
    }

    public void UpdateInventoryTags(List<InventoryTagInfo> tags)
    {
        // Each tag goes through InsertInventoryTag in list order, so a repeated EPC within one
        // call updates the tag added earlier in that same call.
        tags.ForEach(InsertInventoryTag);
    }

    public void ClearInventoryTags()
    {
        InventoryTags.Clear();
    }

    /// <summary>
    /// Marks the tags not seen for longer than ObsoleteAfter.
    /// </summary>
    public void SetIsObsolete()
    {
        foreach (InventoryTagInfo tag in InventoryTags)
        {
            // Recomputed on every call, so a tag seen again stops being obsolete. The comparison
            // is strict: a tag exactly ObsoleteAfter old is not obsolete, while one 4 s old is.
            tag.IsObsolete = DateTime.Now - tag.LastSeen > ObsoleteAfter;
        }
    }

    #endregion

    #region Tag

    private string tagId;
    private string accessPassword;
    private string newEpc;
    private string killPassword;
    private int startAddress;
    /// <summary>
    /// Null until a bank is picked.
    /// </summary>
    private MemoryBankItem selectedMemoryBank;
    private int blockReadCount;
    private int blockWriteCount;

    /// <summary>
    /// The EPC Gen2 memory banks.
    /// </summary>
    public List<MemoryBankItem> AvailableMemoryBanks { get; } = [new(0, "Reserved"), new(1, "EPC"), new(2, "TID"), new(3, "User")];

    public string TagId { get => tagId; set => Set(ref tagId, value); }
    public string AccessPassword { get => accessPassword; set => Set(ref accessPassword, value); }
    public string NewEpc { get => newEpc; set => Set(ref newEpc, value); }
    public string KillPassword { get => killPassword; set => Set(ref killPassword, value); }
    public int StartAddress { get => startAddress; set => Set(ref startAddress, value); }
    public MemoryBankItem SelectedMemoryBank { get => selectedMemoryBank; set => Set(ref selectedMemoryBank, value); }
    public int BlockReadCount { get => blockReadCount; set => Set(ref blockReadCount, value); }
    public ObservableCollection<string> ReadDataBlocks { get; } = new();
    public int BlockWriteCount { get => blockWriteCount; set => Set(ref blockWriteCount, value); }
    public ObservableCollection<string> WriteDataBlocks { get; } = new();

    #endregion
}

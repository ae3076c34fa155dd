// Stand-in for the device maker's library (not served by any registry): only the members the app calls.
using System;
using System.Collections.Generic;

namespace VelmeTo.Library.DeviceProtocols;

public enum ROMSections
{
    General,
    Antennas,
    FrequencyChannels,
    TAGSection,
    ReaderSection
}

public class ManagerResultBase
{
    public bool Success { get; set; }
}

public class ManagerResult<T> : ManagerResultBase
{
    public T Data { get; set; }
}

/// <summary>
/// One tag seen by the reader; antenna and RSSI are null when they were not asked for.
/// </summary>
public class TagData
{
    public string Epc { get; set; }
    public byte? AntennaNumber { get; set; }
    public int? Rssi { get; set; }
}

public class InventoryData
{
    public List<TagData> Tags { get; set; }
}

public class TagReceivedEventArgs : EventArgs
{
    public TagData Data { get; set; }
}

public static class Decoders
{
    /// <summary>
    /// Decodes a line "EPC-hex antenna RSSI" of the tag file; a blank line or one starting with '#'
    /// gives null.
    /// </summary>
    public static TagData DecodeTagLine(string line)
    {
        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith('#'))
            return null;

        return new TagData { Epc = parts[0], AntennaNumber = byte.Parse(parts[1]), Rssi = int.Parse(parts[2]) };
    }
}

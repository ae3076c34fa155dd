/*
 * Defines enumerations for views, main sections, connection kinds and message kinds, plus an
 * interface exposing a view identifier.
 */
namespace VelmeTo;

public enum Views
{
    None,
    Intro,
    Main,
    KMain = 12
}

public enum ViewsMain
{
    Info,
    Configuration,
    Maintenance,
    Database,
    Inventory,
    Tag,
    /// <summary>
    /// Numbering jumps here: KInfo is 10 and KConfiguration 11, while Tag stays at 5.
    /// </summary>
    KInfo = 10,
    KConfiguration = 11
}

public enum ConnectionType
{
    RS232,
    TCP,
    CANJ1939
}

public enum MessageType
{
    Info,
    Error
}

public interface IViewControl
{
    Views Id { get; }
}

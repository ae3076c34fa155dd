/*
 * Lets the user connect to the reader chosen in the saved configuration. On Connect it builds a
 * reader manager for the connection type and connects. Only on success does it publish the manager
 * and the type in App.AppData, save the configuration and raise a bubbling OnConnected routed
 * event for an ancestor element to handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VelmeTo.Library.Comm;
using VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;

namespace VelmeTo;

/// <summary>
/// Start view: picks the connection and connects to the reader.
/// </summary>
public partial class uc0_Intro : UserControl
{
    public static readonly RoutedEvent OnConnectedEvent = EventManager.RegisterRoutedEvent(
        nameof(OnConnected), RoutingStrategy.Bubble, typeof(EventHandler<ConnectedEventArgs>), typeof(uc0_Intro));

    /// <summary>
    /// Raised once the reader is connected and set as App.AppData.DeviceManager.
    /// </summary>
    public event EventHandler<ConnectedEventArgs> OnConnected
    {
        add => AddHandler(OnConnectedEvent, value);
        remove => RemoveHandler(OnConnectedEvent, value);
    }

    public uc0_Intro()
    {
        // A fresh configuration has no TCP settings yet.
        App.AppData.AppConfig.Tcp ??= new AppConfiguration_TCP();

        InitializeComponent();
        // Bound only after Tcp has been created, so the TCP fields bind to a real object.
        DataContext = App.AppData.AppConfig;
    }

    private void btnConnect_Click(object sender, RoutedEventArgs e)
    {
        AppConfiguration config = App.AppData.AppConfig;
        // TCP uses the saved IP and port, CAN J1939 needs no settings, and any other type, such as
        // RS232, yields null.
        ZensaTiaUhfReaderManager manager = config.ConnectionType switch
        {
            ConnectionType.TCP => new ZensaTiaUhfReaderManager(new TcpConnectionSettings(config.Tcp.Ip, config.Tcp.Port)),
            ConnectionType.CANJ1939 => new ZensaTiaUhfReaderManager(),
            _ => null
        };

        // Comparing the bool? with true treats a null manager and a failed Connect alike.
        if (manager?.Connect() != true)
        {
            App.ShowMessage("Connection error...", MessageType.Error);
            return;
        }

        // These are set before the event is raised, so handlers already find the connected
        // manager.
        App.AppData.DeviceManager = manager;
        App.AppData.CurrentConnectionType = config.ConnectionType;
        AppConfigurationManager.Save(config);
        RaiseEvent(new ConnectedEventArgs(OnConnectedEvent, this, config.ConnectionType));
    }
}

/*
 * Shared application state reached through App.AppData. MainWindow sets SharedViewModel, and sets
 * or clears ViewModelMain when a connection is made or closed.
 */
using VelmeTo.Library.Hardware;
using System.ComponentModel;


namespace VelmeTo;

public class AppData
{
    public ConnectionType CurrentConnectionType { get; set; }
    public bool PerformAnimation { get; set; } = true;
    public AppConfiguration AppConfig { get; set; } = new();
    public IDeviceManager DeviceManager { get; set; }
    public INotifyPropertyChanged ViewModelMain { get; set; }
    public vmMainWindow SharedViewModel { get; set; }
}

/*
 * Routed event arguments that report which connection type was established. MainWindow reads them
 * to switch views.
 */
using System.Windows;

namespace VelmeTo;

public class ConnectedEventArgs(RoutedEvent routedEvent, object source, ConnectionType connectionType) : RoutedEventArgs(routedEvent, source)
{
    public ConnectionType ConnectionType { get; } = connectionType;
}

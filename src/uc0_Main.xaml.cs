/*
 * Shows the menu and the chosen screen through the shared vm0_Main. On Exit it only raises a
 * bubbling Exit routed event, and leaving the view is up to an ancestor that handles it.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelmeTo;

/// <summary>
/// Main view: a menu of the screens, the chosen screen and Exit.
/// </summary>
public partial class uc0_Main : UserControl
{
    public static readonly RoutedEvent ExitEvent = EventManager.RegisterRoutedEvent(
        nameof(Exit), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(uc0_Main));

    public event RoutedEventHandler Exit
    {
        add => AddHandler(ExitEvent, value);
        remove => RemoveHandler(ExitEvent, value);
    }

    public uc0_Main()
    {
        InitializeComponent();
        DataContext = App.AppData.ViewModelMain;
    }

    private void btnExit_Click(object sender, RoutedEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(ExitEvent, this));
    }
}

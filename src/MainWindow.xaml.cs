/*
 * Hosts the application views and a message popup. The constructor makes a vmMainWindow the
 * DataContext and subscribes to App.NotifyMessage. Connecting sets SelectedView to Main with a new
 * vm0_Main, and exiting returns to Intro and clears that view model. Each message recolours the
 * popup, slides it in if needed and schedules a slide-out after six seconds. popupCts links each
 * timer to its own message, so a newer message cancels the older timer. The slide-out collapses
 * the popup only if no newer message arrived while it ran.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelmeTo;

public partial class MainWindow : Window
{
    private CancellationTokenSource popupCts;
    private bool isPopupClosing = false;

    public MainWindow()
    {
        InitializeComponent();
        App.NotifyMessage += App_NotifyMessage;
        App.AppData.SharedViewModel = new vmMainWindow();
        DataContext = App.AppData.SharedViewModel;

        // Title shows Major.Minor.Build of the executing assembly, e.g. "ZensaTiaReader v1.2.3".
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        Title = $"{Title} v{version.Major}.{version.Minor}.{version.Build}";
    }

    /// <summary>
    /// Both handled connection types lead to the Main view with a fresh vm0_Main. Any other type
    /// leaves the view unchanged.
    /// </summary>
    private void uc0_Intro_OnConnected(object sender, ConnectedEventArgs e)
    {
        if (DataContext is vmMainWindow vm)
        {
            if (e.ConnectionType == ConnectionType.CANJ1939)
            {
                vm.SelectedView = Views.Main;
                App.AppData.ViewModelMain = new vm0_Main();
            }
            else if (e.ConnectionType == ConnectionType.TCP)
            {
                vm.SelectedView = Views.Main;
                App.AppData.ViewModelMain = new vm0_Main();
            }
        }
    }

    private void uc0_Main_Exit(object sender, RoutedEventArgs e)
    {
        if (DataContext is vmMainWindow vm)
        {
            vm.SelectedView = Views.Intro;
            App.AppData.ViewModelMain = null;
        }
    }

    private async void App_NotifyMessage(object sender, NotifyMessageEventArgs e)
    {
        // A manual close sets this flag. Resetting it lets the timer of this new message close the
        // popup again.
        isPopupClosing = false;
        // Cancelling the previous source makes the older message's Task.Delay throw
        // TaskCanceledException, so only the newest timer can close the popup.
        popupCts?.Cancel();
        popupCts = new CancellationTokenSource();
        var token = popupCts.Token;

        // Any type other than Info is shown as an error, in red.
        var brush = e.Type == MessageType.Info ? Brushes.ForestGreen : Brushes.IndianRed;

        MessagePopup.Background = brush;
        MessageHeader.Text = e.Type == MessageType.Info ? "Info" : "Error!";
        MessageBody.Text = e.Message;

        // Slides in when hidden or not fully in (e.g. during a slide-out); when already shown only
        // the text and colour change.
        if (MessagePopup.Visibility != Visibility.Visible || MessagePopup.RenderTransform.Value.OffsetY != 0)
        {
            MessagePopup.Visibility = Visibility.Visible;

            var slideInAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            MessagePopup.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideInAnimation);
        }

        try
        {
            await Task.Delay(6000, token);
            // After a manual close the timer skips its own slide-out, so the animation does not
            // start twice.
            if (!isPopupClosing)
            {
                await CloseMessagePopupAsync();
            }
        }
        catch (TaskCanceledException)
        {
            // ignore
        }
    }

    /// <summary>
    /// The flag stops the still-pending six-second timer from starting a second slide-out after
    /// this one.
    /// </summary>
    private async void CloseMessagePopup_Click(object sender, RoutedEventArgs e)
    {
        isPopupClosing = true;
        await CloseMessagePopupAsync();
    }


    private async Task CloseMessagePopupAsync()
    {
        var tcs = new TaskCompletionSource<bool>();
        // This captures the source that belonged to the message being closed. If popupCts differs
        // when the animation ends, a newer message has replaced it.
        var closingCts = popupCts;

        var slideOutAnimation = new DoubleAnimation
        {
            To = -120,
            Duration = TimeSpan.FromMilliseconds(300),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };
        slideOutAnimation.Completed += (s, _) =>
        {
            // A message that arrived during the slide-out keeps the popup shown.
            if (closingCts == popupCts)
            {
                MessagePopup.Visibility = Visibility.Collapsed;
            }
            tcs.SetResult(true);
        };
        MessagePopup.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideOutAnimation);

        // The task completes when the animation's Completed handler sets the result, so callers
        // await the whole slide-out.
        await tcs.Task;
    }
}

namespace VelmeTo;

/// <summary>
/// View model of MainWindow: which top view it shows.
/// </summary>
public class vmMainWindow : ViewModelBase
{
    private Views selectedView = Views.Intro;

    public Views SelectedView { get => selectedView; set => Set(ref selectedView, value); }
}

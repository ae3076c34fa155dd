using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VelmeTo.Library.DeviceProtocols;
using VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;

namespace VelmeTo
{
    public partial class uc1_Inventory : UserControl
    {
        /// <summary>
        /// View Model
        /// </summary>
        private vm0_Main vm;

        /// <summary>
        /// Timer
        /// </summary>
        private DispatcherTimer _readTimer;
        private DispatcherTimer _obsoleteCheckTimer;
        private bool _timerReadPending;

        /// <summary>
        /// Event Flag
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// Constructor
        /// </summary>
        public uc1_Inventory()
        {
            vm = (vm0_Main)App.AppData.ViewModelMain;

            // GUI Initializing
            InitializeComponent();
            DataContext = vm;

            // Each load starts idle with an empty list, discarding tags kept in the shared view
            // model from an earlier visit.
            vm.IsInventoryReading = false;
            vm.ClearInventoryTags();

            _readTimer = new DispatcherTimer();
            // Repeated reads run every 300 ms while started; a tick is skipped while the previous
            // read has not finished.
            _readTimer.Interval = TimeSpan.FromMilliseconds(300);
            _readTimer.Tick += ReadTimer_Tick;

            _obsoleteCheckTimer = new DispatcherTimer();
            _obsoleteCheckTimer.Interval = TimeSpan.FromMilliseconds(500);
            _obsoleteCheckTimer.Tick += ObsoleteCheckTimer_Tick;
            _obsoleteCheckTimer.Start();

            Unloaded += uc1_Inventory_Unloaded;

            // Event Subscribe
            if (!_subscribed)
            {
                if (App.AppData.DeviceManager is IDefaultUhfReaderManager reader)
                {
                    // Removing before adding keeps a single handler attached even if this view is
                    // constructed again while the reader manager lives on.
                    reader.TagReceived -= Manager_TagReceived;
                    reader.TagReceived += Manager_TagReceived;
                    _subscribed = true;
                }
            }
        }

        private void ObsoleteCheckTimer_Tick(object? sender, EventArgs e)
        {
            vm.SetIsObsolete();
        }

        private void Manager_TagReceived(object? sender, TagReceivedEventArgs e)
        {
            // The reader raises TagReceived off the UI thread, so the list update is marshalled
            // onto the dispatcher before touching view-model collections.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var info = new vm0_Main.InventoryTagInfo(
                    epcHex: e.Data.Epc,
                    antenna: e.Data.AntennaNumber,
                    rssi: e.Data.Rssi
                );

                vm.InsertInventoryTag(info);
                // Re-marks stale entries right after an insert so the new tag shows as fresh
                // without waiting up to 500 ms for the next check tick.
                vm.SetIsObsolete();
            });
        }

        /// <summary>
        /// Event - UserControl Unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uc1_Inventory_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_readTimer.IsEnabled)
            {
                _readTimer.Stop();
            }

            vm.IsInventoryReading = false;
            vm.ClearInventoryTags();

            _obsoleteCheckTimer.Stop();

            // Detaches the handler so a reader that outlives this view no longer calls into it.
            if (App.AppData.DeviceManager is IDefaultUhfReaderManager reader)
            {
                reader.TagReceived -= Manager_TagReceived;
            }
        }

        /// <summary>
        /// Event - Read Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first makes a failed single read show its error, since errors are
            // only shown when repeated reading is off.
            vm.IsInventoryReading = false;
            // Command - inventory
            await vm.RunBusyAsync(async () => await Inventory_Read());
        }

        /// <summary>
        /// Event - Start Reading Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartReading_Click(object sender, RoutedEventArgs e)
        {
            vm.IsInventoryReading = true;
            _readTimer.Start();
        }

        /// <summary>
        /// Event - Stop Reading Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStopReading_Click(object sender, RoutedEventArgs e)
        {
            vm.IsInventoryReading = false;
            _readTimer.Stop();
        }

        /// <summary>
        /// Event - Clear Inventory Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearInventory_Click(object sender, RoutedEventArgs e)
        {
            vm.ClearInventoryTags();
        }

        /// <summary>
        /// Event - Read Timer Interval
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ReadTimer_Tick(object? sender, EventArgs e)
        {
            if (_timerReadPending) return;
            _timerReadPending = true;
            try
            {
                await Inventory_Read();
            }
            finally
            {
                _timerReadPending = false;
            }
        }

        /// <summary>
        /// Inventory for Tags
        /// </summary>
        private async Task Inventory_Read()
        {
            // The reader call blocks, so it runs on a dedicated thread to keep the UI responsive;
            // the rest of the method resumes on the UI thread.
            var res = await Task.Factory.StartNew(() =>
            {
                // Casts without checking, so this path assumes the current device manager is an
                // IDefaultUhfReaderManager.
                var reader = (IDefaultUhfReaderManager)App.AppData.DeviceManager;
                return reader.GetInventory(
                    getAntennaNo: vm.GetAntennaInfo,
                    getRssi: vm.GetRssiInfo
                );
            }, TaskCreationOptions.LongRunning);

            if (res.Success)
            {
                var tags = res.Data.Tags
                    .Select(x => new vm0_Main.InventoryTagInfo(x.Epc, x.AntennaNumber, x.Rssi))
                    .ToList();

                vm.UpdateInventoryTags(tags);
            }
            else
            {
                // During repeated reads a failure is skipped silently, so a timer every 300 ms
                // doesn't flood the user with error messages.
                if (!vm.IsInventoryReading)
                {
                    App.ShowMessage("Command error.", MessageType.Error);
                }
            }
        }
    }
}

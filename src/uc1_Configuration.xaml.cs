/*
 * Code-behind for a WPF control that reads, writes and resets configuration sections of a UHF
 * reader through `App.AppData.DeviceManager`, used as `IDefaultUhfReaderManager`. It binds to the
 * shared main view model. Every write or reset handler follows the same path: it builds a
 * section-specific settings object from the view model, then runs the blocking device call on a
 * long-running task wrapped in `vm.RunBusyAsync`. When the call reports success, the handler
 * reloads that section through the view model's matching read method. Failures and read errors are
 * shown with `App.ShowMessage`. The frequency Add/Remove buttons only edit the view model's list;
 * nothing reaches the device until the frequency write.
 */
using VelmeTo.Library.DeviceProtocols;
using VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VelmeTo
{
    /// <summary>
    /// Logica di interazione per uc1_Configuration.xaml
    /// </summary>
    public partial class uc1_Configuration : UserControl
    {

        #region Private properties

        /// <summary>
        /// Shared view model. Every handler reads its input from it and asks it to reload sections,
        /// and it is also the binding source for the XAML.
        /// </summary>
        private vm0_Main vm;
		#endregion

		#region Constructors
		public uc1_Configuration()
        {
            // Set before `InitializeComponent`, so a handler such as `RadioRfMode_Checked` already
            // has a view model if it fires while the XAML is loading.
            vm = (vm0_Main)App.AppData.ViewModelMain;

            InitializeComponent();
            // XAML bindings resolve against the same view model the handlers read and refresh.
            this.DataContext = vm;
        }

		#endregion

		#region Private methods: SUSPEND / RESTORE SPONTANEOUS LISTENER (temporanea per mitigare una bug di firmware del 09/12/2024)

		/// <summary>
		/// Completes at once and returns false. It touches no device or listener state.
		/// </summary>
		private async Task<bool> SuspendSpontaneousListener()
		{
			await Task.CompletedTask; 
			return false;
		}

		/// <summary>
		/// The argument is not read; the method only yields for a 1 ms delay.
		/// </summary>
		private async Task RestoreSpontaneousListener(bool spontaneousListenerEnabledOld)
		{
			await Task.Delay(1);
		}

		#endregion

		#region *** Section #0 (General) ***

		#region Metodi per la gestione degli eventi (MODELLO MVP)

		/// <summary>
		/// Evento al click del bottone: btnGeneralSection_Write
		/// </summary>
		private async void btnGeneralSection_Write_Click(object sender, RoutedEventArgs e)
        {
			// Fields are filled only after every check below passes, so invalid input returns
			// before the device is contacted.
			ROMParameters_Generic settings = new ROMParameters_Generic();

			// Accepts IPv4 or IPv6 text. Short forms also parse, e.g. "10" becomes 0.0.0.10. Empty
			// or malformed text stops the write.
			if (!IPAddress.TryParse(vm.Tcp_Ip, out IPAddress tcpAddress))
			{
				App.ShowMessage("IP address format error.", MessageType.Error);
				return;
			}

			// The mask is checked only as address text, with the same parsing rules as the IP.
			if (!IPAddress.TryParse(vm.Tcp_SubNetMask, out IPAddress tcpSubnetMask))
			{
				App.ShowMessage("Subnet mask format error.", MessageType.Error);
				return;
			}

			// Inclusive range 0–65535: 0 and 65535 pass, 65536 or -1 is rejected.
			if ((vm.Tcp_Port < 0) || (vm.Tcp_Port > 65535))
			{
				App.ShowMessage("Tcp port error.", MessageType.Error);
				return;
			}
	

			ParityType parityVal;
			// Only the exact strings "None", "Even" and "Odd" map to a parity. Any other value,
			// including null or different casing, falls to the default branch and aborts.
			switch (vm.Serial_SelectedParity)
			{
				case "None":
					parityVal = ParityType.None;
					break;
				
				case "Even":
					parityVal = ParityType.Even;
					break;

				case "Odd":
					parityVal = ParityType.Odd;
					break;

				default:
					App.ShowMessage("Parity error.", MessageType.Error);
					return;
			}

			// All general fields are sent together in one settings object for the General section.
			settings.DeviceAddress = vm.DeviceId;
			settings.Tcp_IpAddress = tcpAddress;
			settings.Tcp_SubnetMask = tcpSubnetMask;
			settings.Tcp_Port = vm.Tcp_Port;
			settings.Serial_BaudRate = vm.Serial_SelectedBaudRate;
			settings.Serial_DataBits = vm.Serial_SelectedDataBits;
			settings.Serial_StopBits= vm.Serial_SelectedStopBits;
			settings.Serial_Parity = parityVal;
			settings.InventoryDuration = vm.InventoryDuration;
			settings.SpontaneousMode = vm.SpontaneousMode;

			// `LongRunning` asks for a dedicated thread, so the blocking device write does not run
			// on the UI thread. `RunBusyAsync` wraps the whole wait.
			ManagerResultBase resp = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).WriteROMParameters(ROMSections.General, settings), TaskCreationOptions.LongRunning));
            // On success the section is read back, so the form shows what the device now holds
            // rather than what was typed.
            if (resp.Success == true)
            {
                // Dopo aver scritto il settings nell'RTC aggiorno il modello
                string readingError = await vm.RunBusyAsync(vm.GeneralSection_Read);
                // A null result means the read succeeded; any other value is the error text to
                // display.
                if (readingError != null)
                {
                    App.ShowMessage(readingError, MessageType.Error);
                }
            }
            else
            {
				App.ShowMessage("Command error.", MessageType.Error);
			}
        }

		/// <summary>
		/// Evento al click del bottone: btnGeneralSection_Read
		/// </summary>
		private async void btnGeneralSection_Read_Click(object sender, RoutedEventArgs e)
		{
			// Read only: the view model reloads the General section, and a non-null result is an
			// error message.
			string readingError = await vm.RunBusyAsync(vm.GeneralSection_Read);
			if (readingError != null)
			{
				App.ShowMessage(readingError, MessageType.Error);
			}
		}

		/// <summary>
		/// Evento al click del bottone: btnGeneralSection_Reset
		/// </summary>
		private async void btnGeneralSection_Reset_Click(object sender, RoutedEventArgs e)
        {
			// After a reset to defaults, the read-back puts the device's default values into the
			// form.
			ManagerResultBase resp = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).ResetROMParametersToDefault(ROMSections.General), TaskCreationOptions.LongRunning));
            if (resp.Success == true)
            {
                string readingError = await vm.RunBusyAsync(vm.GeneralSection_Read);
                if (readingError != null)
                {
                    App.ShowMessage(readingError, MessageType.Error);
                }
            }
            else
            {
                // Reset failures in this section show a different message text from the write
                // failure.
                App.ShowMessage("Connection error...", MessageType.Error);
            }
        }

        #endregion

        #endregion

        #region *** Section #2 (AntennasSection) ***

        #region Metodi per la gestione degli eventi (MODELLO MVP)

        /// <summary>
        /// Evento al click del bottone: btnAntennasSection_Write
        /// </summary>
        private async void btnAntennasSection_Write_Click(object sender, RoutedEventArgs e)
        {
			// Powers are sent as integer hundredths, truncated by the cast, e.g. 27.5 becomes 2750
			// and 27.559 becomes 2755. Every antenna in `vm.Antennas` is included, active or not.
			ROMParameters_Antennas settings = new ROMParameters_Antennas()
			{ 
				Antennas = vm.Antennas.Select(antenna => new AntennaParameters 
				{ 
					Number = antenna.Number,
					TxPower = (ushort) (antenna.TxPower * 100),
					RxPower = (ushort) (antenna.RxPower * 100),
					IsActive = antenna.IsActive,
				}).ToList()
			};

			// The whole antenna list goes out in one write for the Antennas section.
			ManagerResultBase resp = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).WriteROMParameters(ROMSections.Antennas, settings), TaskCreationOptions.LongRunning));
			if (resp.Success == true)
			{
				// Dopo aver scritto il settings nell'RTC aggiorno il modello
				string readingError = await vm.RunBusyAsync(vm.AntennaSection_Read);
				if (readingError != null)
				{
					App.ShowMessage(readingError, MessageType.Error);
				}
			}
			else
			{
				App.ShowMessage("Command error.", MessageType.Error);
			}
		}

        /// <summary>
        /// Evento al click del bottone: btnAntennasSection_Read
        /// </summary>
        private async void btnAntennasSection_Read_Click(object sender, RoutedEventArgs e)
        {
			// Reloads the antenna list from the device into the view model.
			string readingError = await vm.RunBusyAsync(vm.AntennaSection_Read);
			if (readingError != null)
			{
				App.ShowMessage(readingError, MessageType.Error);
			}
		}


		/// <summary>
		/// Evento al click del bottone: btnAntennasSection_Reset
		/// </summary>
		private async void btnAntennasSection_Reset_Click(object sender, RoutedEventArgs e)
		{
			// Resets only the Antennas section, then reloads it so the defaults appear.
			ManagerResultBase resp = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).ResetROMParametersToDefault(ROMSections.Antennas), TaskCreationOptions.LongRunning));
			if (resp.Success == true)
			{
				string readingError = await vm.RunBusyAsync(vm.AntennaSection_Read);
				if (readingError != null)
				{
					App.ShowMessage(readingError, MessageType.Error);
				}
			}
			else
			{
				App.ShowMessage("Command error.", MessageType.Error);
			}
		}

		#endregion

		#endregion

		#region *** Section #3 (Frequency&ChannelsSection) ***

		#region Metodi per la gestione degli eventi (MODELLO MVP)

		/// <summary>
		/// Evento al click del bottone: btnFrequenciesAdd
		/// </summary>
		private void btnFrequenciesAdd_Click(object sender, RoutedEventArgs e)
		{
			// `ToList` takes a snapshot before the selection is cleared, so clearing cannot empty
			// the list handed to the view model. The cast throws if the list holds any item that
			// is not an `AvailableFrequencyItem`.
			List<vm0_Main.AvailableFrequencyItem> selectionList = lstAvailable.SelectedItems.Cast<vm0_Main.AvailableFrequencyItem>().ToList();
			vm.AddSelectedFrequency(selectionList);
			// Deselects the items once they have been passed on.
			lstAvailable.SelectedItems.Clear();
		}


		/// <summary>
		/// Evento al click del bottone: btnFrequenciesRemove
		/// </summary>
		private void btnFrequenciesRemove_Click(object sender, RoutedEventArgs e)
		{
			// Items in the selected list are plain decimals. The selection here is not cleared
			// after removal.
			List<decimal> selectionList = lstSelected.SelectedItems.Cast<decimal>().ToList();
			vm.RemoveSelectedFrequency(selectionList);
		}

		/// <summary>
		/// Evento al click del bottone: btnFrequenciesSection_Write
		/// </summary>
		private async void btnFrequenciesSection_Write_Click(object sender, RoutedEventArgs e)
		{
			// Each frequency is multiplied by 1000 and truncated to `uint`, e.g. 865.7 becomes
			// 865700. Both dwell times are cast to `ushort`.
			ROMParameters_FrequenciesChannels settings = new()
			{
				Frequencies = vm.Frequencies.Select(x => (uint)(x * 1000)).ToList(),
				DwellPerFrequencyMs = (ushort)vm.DwellPerFrequencyMs,
				DwellPerAntennaMs = (ushort)vm.DwellPerAntennaMs
			};

			// Frequencies and dwell times are written together as the FrequencyChannels section.
			ManagerResultBase resp = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).WriteROMParameters(ROMSections.FrequencyChannels, settings), TaskCreationOptions.LongRunning));
			if (resp.Success == true)  // Dopo aver scritto il settings nell'RTC aggiorno il modello
			{
				// Reloads the frequency list and dwell times so the form shows the stored values.
				string readingError = await vm.RunBusyAsync(vm.FrequenciesSection_Read);
				if (readingError != null)
				{
					App.ShowMessage(readingError, MessageType.Error);
				}
			}
			else
			{
				App.ShowMessage("Command error.", MessageType.Error);
			}
		}


		/// <summary>
		/// Evento al click del bottone: btnFrequenciesSection_Read
		/// </summary>
		private async void btnFrequenciesSection_Read_Click(object sender, RoutedEventArgs e)
		{
			string readingError = await vm.RunBusyAsync(vm.FrequenciesSection_Read);
			if (readingError != null)
			{
				App.ShowMessage(readingError, MessageType.Error);
			}
		}

		/// <summary>
		/// Evento al click del bottone: btnFrequenciesSection_Reset
		/// </summary>
		private async void btnFrequenciesSection_Reset_Click(object sender, RoutedEventArgs e)
		{
			// Resets only the FrequencyChannels section before the read-back.
			ManagerResultBase resp = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).ResetROMParametersToDefault(ROMSections.FrequencyChannels), TaskCreationOptions.LongRunning));
			if (resp.Success == true)
			{
				string readingError = await vm.RunBusyAsync(vm.FrequenciesSection_Read);
				if (readingError != null)
				{
					App.ShowMessage(readingError, MessageType.Error);
				}
			}
			else
			{
				App.ShowMessage("Command error.", MessageType.Error);
			}
		}

		#endregion

		#endregion

		#region *** Section #5 (TAG & Reader Section) ***

		#region Other Methods

		/// <summary>
		/// Each radio button carries its `RfMode` in `Tag`. A sender that is not a `RadioButton`,
		/// or a tag of another type, leaves `vm.RfMode` unchanged.
		/// </summary>
		private void RadioRfMode_Checked(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton rb)
			{
				if (rb.Tag is RfMode rm) 
					vm.RfMode = rm;
			}
		}

		#endregion

		#region Metodi per la gestione degli eventi (MODELLO MVP)

		/// <summary>
		/// Evento al click del bottone: btnTagAndReaderSections_Write
		/// </summary>
		private async void btnTagAndReaderSections_Write_Click(object sender, RoutedEventArgs e)
        {
			// `QValue` takes the chosen static value only when `IsQStatic` is true; otherwise it
			// is fixed at 15.
			ROMParameters_TAGSection settings1 = new ROMParameters_TAGSection
			{
				Session = vm.Session,
				Target = vm.Target,
				RfMode = vm.RfMode,
				QValue = (vm.IsQStatic) ? vm.SelectedQStaticValue : (byte)15,
			};

			// Reader options go to a separate section and are written by a second call.
			ROMParameters_Reader settings2 = new ROMParameters_Reader
			{
				UseAntennaPortAsIdentifier = vm.UseAntennaPortAsIdentifier,
				RssiUsageMode = vm.RssiUsageMode,
				UseTagMemoryAsIdentifier = vm.UseTagMemoryAsIdentifier
			};


			// Writes TAGSection first, then ReaderSection. The second write runs even if the first
			// fails, because neither result is checked until both calls have returned.
			ManagerResultBase resp1 = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).WriteROMParameters(ROMSections.TAGSection, settings1), TaskCreationOptions.LongRunning));
			ManagerResultBase resp2 = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).WriteROMParameters(ROMSections.ReaderSection, settings2), TaskCreationOptions.LongRunning));

			// The read-back runs only when both writes succeed. If either fails, one generic error
			// is shown and the form is not refreshed.
			if ((resp1.Success == true) && (resp2.Success == true))
			{
				// Dopo aver scritto il settings nell'RTC aggiorno il modello
				string readingError = await vm.RunBusyAsync(vm.TagAndReaderSections_Read);
				if (readingError != null)
				{
					App.ShowMessage(readingError, MessageType.Error);
				}
			}
			else
			{
				App.ShowMessage("Command error.", MessageType.Error);
			}
		}

		/// <summary>
		/// Evento al click del bottone: btnTagAndReaderSections_Read
		/// </summary>
		private async void btnTagAndReaderSections_Read_Click(object sender, RoutedEventArgs e)
        {
			// Reloads both sections from the device in a single view-model call.
			string readingError = await vm.RunBusyAsync(vm.TagAndReaderSections_Read);
			if (readingError != null)
			{
				App.ShowMessage(readingError, MessageType.Error);
			}
		}

		/// <summary>
		/// Evento al click del bottone: btnTagAndReaderSections_Reset
		/// </summary>
		private async void btnTagAndReaderSections_Reset_Click(object sender, RoutedEventArgs e)
		{
			// Resets are sequential like the writes: ReaderSection is reset even when the
			// TAGSection reset fails.
			ManagerResultBase resp1 = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).ResetROMParametersToDefault(ROMSections.TAGSection), TaskCreationOptions.LongRunning));
			ManagerResultBase resp2 = await vm.RunBusyAsync(() => Task.Factory.StartNew<ManagerResultBase>(() => (App.AppData.DeviceManager as IDefaultUhfReaderManager).ResetROMParametersToDefault(ROMSections.ReaderSection), TaskCreationOptions.LongRunning));

			// Both resets must succeed before the combined read-back refreshes the form.
			if ((resp1.Success == true) && (resp2.Success == true))
			{
				string readingError = await vm.RunBusyAsync(vm.TagAndReaderSections_Read);
				if (readingError != null)
				{
					App.ShowMessage(readingError, MessageType.Error);
				}
			}
			else
			{
				App.ShowMessage("Command error.", MessageType.Error);
			}
		}

		#endregion

		#endregion
	}
}

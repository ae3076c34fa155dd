/*
 * A WPF tag page that binds to the app-wide main view model, resets its tag fields and inventory
 * list when created and unloaded, and lets the user pick a tag from a popup. Reloading inventory
 * connects the device manager if needed, reads tags with the view model's antenna and RSSI
 * options, and replaces the view model's tag list. Picking a tag writes its EPC as hex into the
 * tag ID and closes the popup. The EPC program, kill, read and write buttons only show an error
 * message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VelmeTo.Library.DeviceProtocols.Vendors.ZensaTia.ZensaTiaUhfReader;

namespace VelmeTo;

/// <summary>
/// Interaction logic for uc1_Tag.xaml
/// </summary>
public partial class uc1_Tag : UserControl
{
    #region Private Members

    private vm0_Main vm;

    #endregion

    #region Constructors

    public uc1_Tag()
    {
        // The view model comes from the app-wide data, so all instances of this control share its
        // state; it is assigned first because Clear dereferences it.
        vm = (vm0_Main)App.AppData.ViewModelMain;
        this.InitializeComponent();
        this.DataContext = vm;

        //UI Clear
        Clear();
        // Clearing again on unload leaves no tag data in the shared view model once the page is
        // left.
        this.Unloaded += uc1_Tag_Unloaded;
    }

    private void uc1_Tag_Unloaded(object sender, RoutedEventArgs e)
    {
        //Clear the form
        Clear();
    }

    #endregion

    #region Public Methods

    public void Clear()
    {
        //1. Tag Identification
        vm.TagId = "";
        vm.AccessPassword = "";
        vm.NewEpc = "";
        vm.KillPassword = "";
        vm.StartAddress = 0;
        // Selects the bank whose Id is 1; if none matches, FirstOrDefault yields null and nothing
        // is selected.
        vm.SelectedMemoryBank = vm.AvailableMemoryBanks.FirstOrDefault(b => b.Id == 1);
        vm.BlockReadCount = 0;
        vm.ReadDataBlocks.Clear();
        vm.BlockWriteCount = 0;
        vm.WriteDataBlocks.Clear();

        //2. Recently used tags (detected inventory)
        vm.ClearInventoryTags();
    }

    #endregion

    #region Events Handlers

    private void btnClosePopup_Click(object sender, RoutedEventArgs e)
    {
        popupOverlay.Visibility = Visibility.Collapsed;
    }

    private void btnEPCProgram_Click(object sender, RoutedEventArgs e)
    {
        App.ShowMessage("Not yet supported...", MessageType.Error);
    }

    private void btnKill_Click(object sender, RoutedEventArgs e)
    {
        App.ShowMessage("Not yet supported...", MessageType.Error);
    }

    private void btnReadTagData_Click(object sender, RoutedEventArgs e)
    {
        App.ShowMessage("Not yet supported...", MessageType.Error);
    }

    private void btnWriteTagData_Click(object sender, RoutedEventArgs e)
    {
        App.ShowMessage("Not yet supported...", MessageType.Error);
    }

    private void btnOpenSelectTag_Click(object sender, RoutedEventArgs e)
    {
        popupOverlay.Visibility = Visibility.Visible;
    }

    private void btnReloadInventory_Click(object sender, RoutedEventArgs e)
    {
        Inventory_Read();
    }

    private void lstTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
        {
            // Only the first added item is used; an item of another type is ignored and the popup
            // stays open.
            if (e.AddedItems[0] is vm0_Main.InventoryTagInfo tag)
            {
                vm.TagId = Utils.BytesToHex(tag.Epc);
                popupOverlay.Visibility = Visibility.Collapsed;
            }
        }
    }

    #endregion

    #region Private Methods

    private void Inventory_Read()
    {
        //1: Connect if needed
        if (!App.AppData.DeviceManager.IsConnected) App.AppData.DeviceManager.Connect();

        //2: Success check
        var result = ((IDefaultUhfReaderManager)App.AppData.DeviceManager).GetInventory(vm.GetAntennaInfo, vm.GetRssiInfo);
        if (result.Success)
        {
            //2.1: Generate list
            List<vm0_Main.InventoryTagInfo> tags = result.Data.Tags.Select(x => new vm0_Main.InventoryTagInfo(x.Epc, x.AntennaNumber, x.Rssi)).ToList();

            //2.2: Fill inventory data
            vm.ClearInventoryTags();
            // The list was cleared just above, so this replaces the tags rather than merging them.
            vm.UpdateInventoryTags(tags);
            return;
        }
        // No error is shown while the view model reports that an inventory read is in progress.
        if (!vm.IsInventoryReading) App.ShowMessage("Connection error...", MessageType.Error);
    }
    #endregion
}

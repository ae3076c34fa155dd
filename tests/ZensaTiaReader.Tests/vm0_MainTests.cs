/*
 * Exercises the parts of vm0_Main that need no reader: frequency merging and removal, EPC-keyed
 * tag updates, obsolescence and the busy flag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelmeTo;
using Xunit;

namespace ZensaTiaReader.Tests;

public class vm0_MainTests
{
    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so every test starts with an
    /// empty view model.
    /// </summary>
    private readonly vm0_Main vm = new();

    [Fact]
    public void Frequencies_are_added_once_in_order_and_removed_by_value()
    {
        vm.AddSelectedFrequency([new(866.3m)]);
        vm.AddSelectedFrequency([new(867.5m), new(865.7m), new(866.3m), new(867.5m)]);
        Assert.Equal([865.7m, 866.3m, 867.5m], vm.Frequencies);

        vm.RemoveSelectedFrequency([866.3m, 900m]);
        Assert.Equal([865.7m, 867.5m], vm.Frequencies);
    }

    [Fact]
    public void A_tag_seen_again_is_updated_not_added_twice()
    {
        vm.InsertInventoryTag(new vm0_Main.InventoryTagInfo("E2801160", 1, -60));
        // The lower-case EPC equals the first tag byte for byte, so it updates that tag, while the
        // second EPC is new and is appended.
        vm.UpdateInventoryTags([new("e2801160", 2, -50), new("300833B2", null, null)]);

        Assert.Equal(["E2 80 11 60", "30 08 33 B2"], vm.InventoryTags.Select(t => t.EpcHex));
        Assert.Equal((byte)2, vm.InventoryTags[0].Antenna);
        Assert.Equal(-50, vm.InventoryTags[0].Rssi);

        vm.ClearInventoryTags();
        Assert.Empty(vm.InventoryTags);
    }

    [Fact]
    public void Only_tags_not_seen_for_a_while_are_obsolete()
    {
        vm.UpdateInventoryTags([new("E2801160", 1, -60), new("300833B2", 1, -70)]);
        // Backdated one second past ObsoleteAfter, while the second tag keeps its creation time.
        vm.InventoryTags[0].LastSeen = DateTime.Now - vm0_Main.ObsoleteAfter - TimeSpan.FromSeconds(1);

        vm.SetIsObsolete();

        Assert.Equal([true, false], vm.InventoryTags.Select(t => t.IsObsolete));
    }

    [Fact]
    public async Task Busy_is_cleared_when_the_action_throws()
    {
        // Task.FromException makes the action fault when awaited, and RunBusyAsync's finally must
        // still clear IsBusy.
        await Assert.ThrowsAsync<InvalidOperationException>(() => vm.RunBusyAsync(() => Task.FromException(new InvalidOperationException())));
        Assert.False(vm.IsBusy);
    }
}

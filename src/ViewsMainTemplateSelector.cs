/*
 * Picks the DataTemplate for a ViewsMain value, so that a content host shows a different view for
 * each selected page. Each listed enum member maps to its own template property, which whoever
 * creates the selector sets. The method returns null for an item that is not a ViewsMain, and also
 * when the matching property was never set.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelmeTo;

public class ViewsMainTemplateSelector : DataTemplateSelector
{
    public DataTemplate ConfigurationTemplate { get; set; }
    public DataTemplate MaintenanceTemplate { get; set; }
    public DataTemplate DatabaseTemplate { get; set; }
    public DataTemplate InventoryTemplate { get; set; }
    public DataTemplate TagTemplate { get; set; }
    public DataTemplate InfoTemplate { get; set; }
    public DataTemplate KInfoTemplate { get; set; }
    public DataTemplate KConfigurationTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // The enum arrives boxed as object, and this pattern match both checks its type and
        // unboxes it.
        if (item is ViewsMain view)
        {
            switch (view)
            {
                case ViewsMain.Configuration: return ConfigurationTemplate;
                case ViewsMain.Maintenance: return MaintenanceTemplate;
                case ViewsMain.Database: return DatabaseTemplate;
                case ViewsMain.Inventory: return InventoryTemplate;
                case ViewsMain.Tag: return TagTemplate;
                case ViewsMain.Info: return InfoTemplate;
                case ViewsMain.KInfo: return KInfoTemplate;
                case ViewsMain.KConfiguration: return KConfigurationTemplate;
                // A ViewsMain value that has no case here also gets null.
                default: return null;
            }
        }
        else return null;
    }
}

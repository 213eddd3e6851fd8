/*
 * Chooses a tree view item template by checking the runtime type of the model's wrapped DataItem,
 * not the model's own type. Document view models and report tables each map to a resource key
 * found from the container's resource scope. Any other item gets null, which leaves WPF's default
 * template lookup in charge.
 */
using System.Windows;
using System.Windows.Controls;

using SampleApp.ViewModels;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.Helper
{
    /// <summary>
    /// Datatemplates limited to a certain root type
    /// </summary>
    public class HierarchyDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dtReturn = null;
            FrameworkElement feContainer = container as FrameworkElement;
            if (feContainer != null && item != null && item is TreeViewItemModel )
            {
                TreeViewItemModel tvi = item as TreeViewItemModel;
                if (tvi.DataItem != null)
                {
                    // An exact type match, so subclasses of these types get no template;
                    // FindResource throws if the key cannot be resolved.
                    if (tvi.DataItem.GetType() == typeof(DataGridDocumentViewModel))
                    {
                        dtReturn = feContainer.FindResource("DataGridDocumentTemplate") as DataTemplate;
                    }
                    else if (tvi.DataItem.GetType() == typeof(ReportTable))
                    {
                        dtReturn = feContainer.FindResource("ReportTemplate") as DataTemplate;
                    }
                }
            }
            return dtReturn;
        }
    }
}

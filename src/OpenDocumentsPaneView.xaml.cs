/*
 * Code-behind for a user control that shows open documents in a tree. Its view model comes from
 * DataContext, and the close button is forwarded to it. When the tree selection moves to an item
 * wrapping a DataGridDocumentViewModel, that document becomes the ActiveDocument of the item's
 * tree view model.
 */
using SampleApp.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SampleApp
{
    /// <summary>
    /// OpenDocumentsPaneView.xaml 的交互逻辑
    /// </summary>
    public partial class OpenDocumentsPaneView : UserControl
    {
        public OpenDocumentsPaneView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OpenDocumentsPaneView_DataContextChanged);
        }

        /// <summary>
        /// The view model is cast from DataContext on each access, so a DataContext of another type
        /// throws InvalidCastException.
        /// </summary>
        private OpenDocumentsPaneViewModel ViewModel
        {
            get { return (OpenDocumentsPaneViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        private void CloseSelected_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CloseSelected();
        }

        private void HierarchyTreeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OpenDocumentsPaneView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Documents_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView treeView = sender as TreeView;
            TreeViewItemModel treeViewItem = treeView.SelectedItem as TreeViewItemModel;
            // Selections that are not a TreeViewItemModel, or whose DataItem is not a
            // DataGridDocumentViewModel, leave the active document unchanged.
            if (treeViewItem!=null)
            {
                DataGridDocumentViewModel document = treeViewItem.DataItem as DataGridDocumentViewModel;
                if (document != null)
                {
                    treeViewItem.CurrentTreeViewModel.ActiveDocument = document;
                }
            }
        }
    }
}

/*
 * Keeps the open-documents tree: each open report is a top node, with a child node for each of its
 * report tables. The tree reads and sets the active report on the main view model rather than
 * storing its own copy. Reports enter the tree through AddDocument and leave it through
 * RemoveDocument, which finds them by their node's DataItem.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SampleApp.ViewModels
{
    /// <summary>
    /// The open-documents tree: a node for each report with a node for each of its tables.
    /// </summary>
    public class TreeViewModel
    {
        private readonly MainWindowViewModel mainViewModel;

        public TreeViewModel(MainWindowViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
            Items = new ObservableCollection<TreeViewItemModel>();
        }

        public ObservableCollection<TreeViewItemModel> Items { get; private set; }

        public event EventHandler TaskStarting = delegate { };
        public event ProgressChangedEventHandler ProgressChanged = delegate { };
        public event RunWorkerCompletedEventHandler TaskCompleted = delegate { };

        /// <summary>The report chosen in the tree; setting it makes it the active report.</summary>
        public DataGridDocumentViewModel ActiveDocument
        {
            get { return mainViewModel.ActiveDocument; }
            set { mainViewModel.ActiveDocument = value; }
        }

        internal void AddDocument(DataGridDocumentViewModel document)
        {
            TreeViewItemModel item = new TreeViewItemModel(this, document);
            // The child nodes are built once, when the report is added, so tables added to the
            // report later do not appear in the tree.
            foreach (var table in document.ReportTables)
                item.Children.Add(new TreeViewItemModel(this, table));
            Items.Add(item);
        }

        internal void RemoveDocument(DataGridDocumentViewModel document)
        {
            // The nodes are matched by reference, so the document passed in must be the one that
            // was added; First throws if no node matches.
            Items.Remove(Items.First(i => i.DataItem == document));
        }
    }

    public class TreeViewItemModel
    {
        public TreeViewItemModel(TreeViewModel currentTreeViewModel, object dataItem)
        {
            CurrentTreeViewModel = currentTreeViewModel;
            DataItem = dataItem;
            Children = new ObservableCollection<TreeViewItemModel>();
        }

        public TreeViewModel CurrentTreeViewModel { get; private set; }

        /// <summary>A DataGridDocumentViewModel, or a ReportTable under it.</summary>
        public object DataItem { get; private set; }

        public ObservableCollection<TreeViewItemModel> Children { get; private set; }
    }
}

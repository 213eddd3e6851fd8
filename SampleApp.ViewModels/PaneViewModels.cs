/*
 * Two pane view models that hold no report data of their own and pass everything through to the
 * shared MainWindowViewModel. The open-documents pane shows the main model's tree and asks it to
 * close a report. The overview pane repeats the main model's ActiveDocument change as its own
 * event, so views bound to the pane refresh when the active report changes.
 */
using System.ComponentModel;

namespace SampleApp.ViewModels
{
    /// <summary>The pane that lists the open reports and their tables.</summary>
    public class OpenDocumentsPaneViewModel
    {
        private readonly MainWindowViewModel mainViewModel;

        public OpenDocumentsPaneViewModel(MainWindowViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public string Title { get { return "Atidarytos ataskaitos"; } }

        public TreeViewModel TreeViewModel { get { return mainViewModel.TreeViewModel; } }

        /// <summary>Closes the report selected in the tree.</summary>
        public void CloseSelected()
        {
            // CloseFile takes no argument, so the main view model decides which report closes.
            mainViewModel.CloseFile();
        }
    }

    /// <summary>The pane that shows the details of the active report.</summary>
    public class DocumentOverviewPaneViewModel : INotifyPropertyChanged
    {
        private readonly MainWindowViewModel mainViewModel;

        public DocumentOverviewPaneViewModel(MainWindowViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
            mainViewModel.PropertyChanged += (s, e) =>
            {
                // Only ActiveDocument changes pass through; every other property change of the
                // main model is ignored.
                if (e.PropertyName == "ActiveDocument" && PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ActiveDocument"));
            };
        }

        public string Title { get { return "Ataskaitos duomenys"; } }

        public DataGridDocumentViewModel ActiveDocument { get { return mainViewModel.ActiveDocument; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Code-behind for a user control that loads its XAML markup and reads or replaces its DataContext
 * as an overview pane view model, casting on each read.
 */
using System.Windows;
using System.Windows.Controls;

using SampleApp.ViewModels;

namespace SampleApp
{
    /// <summary>
    /// Interaction logic for DocumentOverviewPaneView.xaml
    /// </summary>
    public partial class DocumentOverviewPaneView : UserControl
    {
        public DocumentOverviewPaneView()
        {
            InitializeComponent();
        }

        private DocumentOverviewPaneViewModel ViewModel
        {
            get { return (DocumentOverviewPaneViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

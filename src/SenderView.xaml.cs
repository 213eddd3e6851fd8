/*
 * Dialog window driven by a SenderViewModel taken from DataContext. OK validates first and returns
 * early while ErrorCounter has entries. Otherwise it sets a true result and notifies the view
 * model. Cancel sets a false result and notifies the view model.
 */
using SampleApp.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace SampleApp
{
    /// <summary>
    /// SenderView.xaml 的交互逻辑
    /// </summary>
    public partial class SenderView : Window
    {
        SenderViewModel senderViewModel;


        public SenderView()
        {
            InitializeComponent();
            // This is null unless XAML has already set DataContext, so the Closing handler checks
            // for null.
            senderViewModel = (SenderViewModel)this.DataContext;
            this.Closing += SenderView_Closing;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        void SenderView_Closing(object sender, CancelEventArgs e)
        {
            if (senderViewModel != null)
            {
                if (senderViewModel.ErrorCounter.Count() > 0)
                    e.Cancel = true;
            }
        }
        private void OkCommand(object sender, RoutedEventArgs e)
        {
            senderViewModel = (SenderViewModel)this.DataContext;
            senderViewModel.ValidateData();
            
            if (senderViewModel.ErrorCounter.Count() > 0)
                return;

            // Setting DialogResult closes the window. The ?? operator keeps a result that was
            // already set.
            this.DialogResult = this.DialogResult ?? true;

            if (senderViewModel != null)
            {
                senderViewModel.OnCommandChangeOK(sender, e);
            }
            
        }

        private void CancelCommand(object sender, RoutedEventArgs e)
        {
            // This starts the close, so if ErrorCounter still has entries, the Closing handler
            // cancels it and the window stays open.
            this.DialogResult = this.DialogResult ?? false;

            senderViewModel = (SenderViewModel)this.DataContext;
            senderViewModel.OnCommandChangeCancel(sender, e);

        }

    }
}

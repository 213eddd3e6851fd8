/*
 * Lets the user pick a template name from templateCombo in a dialog and returns it through
 * SelectedTemplate. The OK and Cancel handlers set DialogResult, which closes the window. The
 * Closing handler then decides whether the choice is kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace SampleApp
{
    /// <summary>
    /// Interaction logic for ChangeTemplateView.xaml
    /// </summary>
    public partial class ChangeTemplateView : Window
    {
        private String _selectedTemplate = String.Empty;
        public ChangeTemplateView()
        {
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(ChangeTemplateView_Closing);
        }
        private void CancelCommand(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void OkCommand(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        public String SelectedTemplate { get { return _selectedTemplate; } set { _selectedTemplate = value; } }

        private void ChangeTemplateView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == true && templateCombo.SelectedItem == null)
                e.Cancel = true;
            else if (DialogResult != false && templateCombo.SelectedValue != null)
            {
                // The cast takes SelectedValue to be a ComboBoxItem; its Content text is stored.
                _selectedTemplate = ((ComboBoxItem)this.templateCombo.SelectedValue).Content.ToString();
            }
        }
    }
}

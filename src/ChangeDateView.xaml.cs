/*
 * Lets the user pick a date in a dialog and returns it through SelectedDate. OkCommand and
 * CancelCommand set DialogResult, which closes the window. The Closing handler then keeps the
 * dialog open on an OK with no date, and otherwise copies any picked date into _selectedDate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SampleApp
{
    /// <summary>
    /// Interaction logic for ChangeDateView.xaml
    /// </summary>
    public partial class ChangeDateView : Window
    {
        private DateTime _selectedDate = DateTime.Now;
        public ChangeDateView()
        {
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(ChangeDateView_Closing);
            // Fills the picker from the starting value of _selectedDate, which is the current
            // time.
            datePicker1.SelectedDate = _selectedDate;
        }
        public DateTime SelectedDate { get { return _selectedDate; } set { _selectedDate = value; } }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void OkCommand(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void CancelCommand(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ChangeDateView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An OK with an empty picker cancels the close. Any other close copies a picked date,
            // if there is one.
            if (DialogResult == true && datePicker1.SelectedDate == null)
                e.Cancel = true;
            else if (datePicker1.SelectedDate != null)
                this._selectedDate = (DateTime)datePicker1.SelectedDate;
        }
    }
}

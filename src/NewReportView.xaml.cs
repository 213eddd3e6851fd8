using System;
using System.Windows;
using System.Windows.Controls;
using SampleApp.Helper;
using SampleApp.ViewModels;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using SampleApp.ViewModels.Commands.Lib;
using System.Windows.Controls.Primitives;

namespace SampleApp
{
    /// <summary>
    /// Interaction logic for NewReportView.xaml
    /// </summary>
    public partial class NewReportView : UserControl
    {
        private decimal taxonomyID;

        public NewReportView()
        {
            InitializeComponent();
            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            // Shares the new-report view model held by the main window's current window model, so
            // this view reads the same lists.
            this.DataContext = mw.mainWindow.currentWindowModel.NewReportViewModel;
            reportings.SelectedIndex = 0;
        }
        /// <summary>
        /// The button is enabled by the code length alone, so a framework, template, period, date
        /// or type left unchosen is asked for here.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Window wind = Window.GetWindow(this);
            MainWindow mainWindow = (MainWindow)wind;
            ReportingFramework rf = (ReportingFramework)reportings.SelectedItem;
            Template temp = (Template)templates.SelectedItem;
            Period per = (Period)Periods.SelectedItem;
            if (rf == null || temp == null || per == null || datePicker1.SelectedDate == null || atType.SelectedValue == null)
            {
                MessageBox.Show("Laukas turi būti užpildytas");
                return;
            }
            String dates = datePicker1.SelectedDate.Value.ToString("yyyy-MM-dd");
            String st = atType.SelectedValue.ToString();
            String licode = LEICode.Text;
            mainWindow.CreateNewReport(rf.Code, temp.TemplateName, per , dates , st, licode);
        }

        private void Grid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ComboBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ComboBox_DataContextChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Enables the button while the code is longer than six characters.
        /// </summary>
        private void LEICode_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)sender;
            FormAtask.IsEnabled = c.Text.Length > 6;
        }

        /// <summary>
        /// Forces the first day of the month. Setting the date raises this handler again, and the
        /// second pass stops because Day is then 1.
        /// </summary>
        private void datePicker1_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker dp = (DatePicker)sender;
            if (dp.SelectedDate == null)
                return;
            DateTime d = (DateTime)dp.SelectedDate;
            if (d.Day != 1)
            {
                this.datePicker1.SelectedDate = new DateTime(d.Year, d.Month, 1);
            }
            
        }
    }
}

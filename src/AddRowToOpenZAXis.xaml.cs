/*
 * Shows a one-field dialog: a caption taken from labelName and a single text box, plus Save and
 * Cancel buttons, built when the grid loads. The constructor only stores the label, and
 * Grid_Loaded calls CreateControls to build the grid. Save pushes the text box's binding, records
 * validation errors in ErrorCount, copies the entered text into CurrentName and sets DialogResult
 * to true.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using SampleApp.ViewModels.Dialogs;

namespace SampleApp
{
    public partial class AddRowToOpenZAXis : Window
    {
        /// <summary>
        /// Holds 1, 2, … n for the n text boxes left with errors after Save; it is null before the
        /// first Save.
        /// </summary>
        public List<int> ErrorCount { get; set; }
        /// <summary>
        /// After Save, holds the Text of the last text box that FindChildren visited;
        /// CreateControls adds one.
        /// </summary>
        public String CurrentName { get; set; }

        private String _labelName = String.Empty;

        public AddRowToOpenZAXis(string labelName, ref string newElement)
        {
            InitializeComponent();
            _labelName = labelName;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            CreateControls();
        }

        /// <summary>
        /// The binding has no Source, so the Value path resolves against whatever DataContext the
        /// box inherits. No validation rule is attached, so only errors the binding itself reports,
        /// such as IDataErrorInfo errors from that source, can mark the box invalid.
        /// </summary>
        TextBox CreateTextBox(int row, int column, int index)
        {
            System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
            textBox.Height = 22;
            textBox.Width = 180;
            Binding binding = new Binding("Value");
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.ValidatesOnDataErrors = true;
            Validation.SetErrorTemplate(textBox, Resources["validationErrorTemplate"] as ControlTemplate);
            textBox.SetBinding(TextBox.TextProperty, binding);
            Grid.SetColumn(textBox, column);
            Grid.SetRow(textBox, row);
            return textBox;

        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            int i = 1;
            ErrorCount = new List<int>();
            foreach (var txtBoxItem in LayoutRoot.FindChildren<System.Windows.Controls.TextBox>())
            {
                // Forces a write-back so that errors are current before they are read.
                txtBoxItem.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();

                if (Validation.GetErrors(txtBoxItem).Count > 0)
                {
                    ErrorCount.Add(i);
                    i++;
                }

                // Overwritten on every pass, so the value kept is that of the last box found.
                CurrentName = txtBoxItem.Text;
            }
            // Set even when ErrorCount is non-empty.
            DialogResult = true;
        }

        /// <summary>
        /// Builds a four-column grid (100, 200, 100, 200 px). The caption sits in column 0 and the
        /// text box in column 1 on row 1, and Save and Cancel sit in columns 0 and 1 on row 2. Five
        /// Auto rows (0–4) are defined; rows 0, 3 and 4 hold nothing and so take no height.
        /// </summary>
        private void CreateControls()
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(2);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            int row = 1;


            grid.RowDefinitions.Add(CreateRowDefinition());
            TextBlock t = CreateTextBlock(_labelName, row, 0);
            grid.Children.Add(t);
            TextBox tb = CreateTextBox(row, 1, 0);
            grid.Children.Add(tb);

            grid.RowDefinitions.Add(CreateRowDefinition());
            grid.RowDefinitions.Add(CreateRowDefinition());
            grid.RowDefinitions.Add(CreateRowDefinition());
            grid.RowDefinitions.Add(CreateRowDefinition());
            Button saveBtn = CreateButton("Save", row + 1, 0);
            saveBtn.Click += new RoutedEventHandler(button_Click);
            saveBtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Button cancel = CreateButton("Cancel", row + 1, 1);
            // Esc activates Cancel, and clicking it closes a modal window with a false
            // DialogResult.
            cancel.IsCancel = true;
            cancel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            grid.Children.Add(saveBtn);
            grid.Children.Add(cancel);


            LayoutRoot.Children.Add(grid);
            grid.UpdateLayout();
        }

        private TextBlock CreateTextBlock(String text, int row, int column)
        {
            // Shows only the text after the last ';', or the whole text when there is none; a null
            // labelName would throw here.
            string newLabel = text.Substring(text.LastIndexOf(";") + 1);
            System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock { Text = newLabel, Margin = new Thickness(5, 8, 0, 5) };
            textBlock.Width = 250;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Margin = new Thickness(1);
            var bc = new System.Windows.Media.BrushConverter();
            textBlock.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#FF2D72BC");
            Grid.SetColumn(textBlock, column);
            Grid.SetRow(textBlock, row);
            return textBlock;
        }

        private Button CreateButton(String text, int row, int column)
        {
            Button button = new Button() { Content = text, VerticalAlignment = System.Windows.VerticalAlignment.Top, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(5, 2, 0, 2) };
            button.Width = 90;
            button.Height = 25;
            button.Margin = new Thickness(5);
            Grid.SetColumn(button, column);
            Grid.SetRow(button, row);
            return button;
        }

        private RowDefinition CreateRowDefinition()
        {
            return new RowDefinition() { Height = GridLength.Auto };
        }
    }

}

/*
 * Builds, at load time, an edit form for one DataRow. Each column that holds a ReportTableCell
 * with a non-empty label gets a bold caption and either a combo box or a text box bound two-way to
 * that cell's Value. The DataRow constructor stores the row, and Grid_Loaded later builds the
 * controls and makes the row the DataContext. Text boxes carry a TypedNameValidator and a key
 * filter driven by the cell's DomainMemberList, which is kept in Tag. Save pushes every text box's
 * value, records the ones left with validation errors in ErrorCount and sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using System.Data;
using SampleApp.ViewModels.Dialogs;
using System.ComponentModel;
using System.Windows.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Input;

namespace SampleApp
{
    public partial class AddRowToOpenAxisView : Window
    {
        /// <summary>
        /// Filled by button_Click with 1, 2, … n for n text boxes with errors, so only its Count
        /// carries information; it is null until Save is first clicked.
        /// </summary>
        public List<int> ErrorCount { get; set; }


        /// <summary>
        /// Set only by the DataRow constructor, which is the constructor Grid_Loaded needs, because
        /// CreateControls reads this row's ItemArray.
        /// </summary>
        private DataRow _dataRow { get; set; }
        public AddRowToOpenAxisView()
        {
            InitializeComponent();
            // With this handler attached, every close request on this instance is cancelled; the
            // DataRow constructor does not attach it.
            Closing += AddRowToOpenAxisView_Closing;
        }

        void AddRowToOpenAxisView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Builds the editor for a free-text cell. The ReportTableCell at ItemArray[index] is both
        /// the binding source and the validator's subject, and its DomainMemberList goes into Tag
        /// for tb_PreviewTextInput to read.
        /// </summary>
        TextBox CreateTextBox(int row, int column, DataRow currentrow, int index)
        {
            System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
            textBox.Margin = new Thickness(5);
            textBox.Height = 22;
            textBox.Width = 180;
            textBox.PreviewTextInput += tb_PreviewTextInput;
            Binding binding = new Binding("Value");
            binding.Source = currentrow.ItemArray[index];
            binding.Mode = BindingMode.TwoWay;
            // Writes back on every keystroke, so validation runs per keystroke as well as on the
            // explicit UpdateSource in button_Click; if the cell implements IDataErrorInfo, its
            // errors are shown too.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.ValidatesOnDataErrors = true;
            // The template is looked up in the window's resources; if the key is missing or the
            // entry is not a ControlTemplate, the as-cast yields null.
            Validation.SetErrorTemplate(textBox, Resources["validationErrorTemplate"] as ControlTemplate);
            textBox.SetBinding(TextBox.TextProperty, binding);
            TypedNameValidator validationRule = new TypedNameValidator((ReportTableCell)currentrow.ItemArray[index]);
            // A failing rule keeps the typed text from being written to the cell and marks the box
            // with a validation error, which button_Click counts.
            binding.ValidationRules.Add(validationRule);
            textBox.Tag = ((ReportTableCell)currentrow.ItemArray[index]).DomainMemberList;
            Grid.SetColumn(textBox, column);
            Grid.SetRow(textBox, row);
            return textBox;

        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            CreateControls(_dataRow);
            DataContext = _dataRow;
        }

        public AddRowToOpenAxisView(DataRow dataRow)
        {
            InitializeComponent();        
            // Insert code required on object creation below this point.
            _dataRow = dataRow;
        }

        private RowDefinition CreateRowDefinition()
        {
            return new RowDefinition() { Height = GridLength.Auto };
        }

        /// <summary>
        /// Splits sInput before every uppercase A–Z letter except the first character. For example,
        /// "NetProfitLoss" gives ["Net", "Profit", "Loss"] and "ABc" gives ["A", "Bc"]. Input with
        /// no later capital, including an empty string, returns a one-element array holding the
        /// input.
        /// </summary>
        public string[] BreakUpperCB(string sInput)
        {
            StringBuilder[] sbBreakValues = new System.Text.StringBuilder[1];

            sbBreakValues[0] = new System.Text.StringBuilder(sInput.Length);
            int j = 0;

            for (int i = 0; i < sInput.Length; i++)
            {
                string s = sInput.Substring(i, 1);

                if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(s) && i > 0)
                {
                    j++;
                    StringBuilder[] newValues = new StringBuilder[j + 1];
                    System.Array.Copy(sbBreakValues, 0, newValues, 0, j);
                    newValues[j] = new StringBuilder(sInput.Length);
                    sbBreakValues = newValues;
                }
                sbBreakValues[j].Append(s);
            }
            // Both arrays have j + 1 entries, one per segment.
            string[] ret = new string[j + 1];
            for (int i = 0; i < sbBreakValues.Length; i++)
            {
                ret[i] = sbBreakValues[i].ToString();
            }
            return ret;
        }


        /// <summary>
        /// Builds the editor for a cell flagged IsComboBoxCell. Options come from the cell's
        /// ComboBoxItems, each shown by its Text, and the chosen item's Value is written two-way to
        /// the cell's Value.
        /// </summary>
        ComboBox CreateComboBox(int row, int column, DataRow currentrow, int index)
        {
            System.Windows.Controls.ComboBox comboBox = new System.Windows.Controls.ComboBox();
            comboBox.Margin = new Thickness(5);
            comboBox.Height = 22;
            comboBox.Width = 180;
            Binding itemsBinding = new Binding("ComboBoxItems");
            itemsBinding.Source = currentrow.ItemArray[index];
            itemsBinding.Mode = BindingMode.TwoWay;
            itemsBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, itemsBinding);
            comboBox.DisplayMemberPath = "Text";
            comboBox.SelectedValuePath = "Value";

            Binding binding = new Binding("Value");
            binding.Source = currentrow.ItemArray[index];
            binding.Mode = BindingMode.TwoWay;
            // No validator or key filter is attached here, and button_Click walks only text boxes,
            // so combo boxes never add to ErrorCount.
            comboBox.SetBinding(Selector.SelectedValueProperty, binding);
            comboBox.Tag = ((ReportTableCell)currentrow.ItemArray[index]).DomainMemberList;
            Grid.SetColumn(comboBox, column);
            Grid.SetRow(comboBox, row);
            return comboBox;

        }

        /// <summary>
        /// The caption is the part of Label after its last ';', so "Group;Sub;Amount" shows
        /// "Amount"; with no ';', LastIndexOf returns -1 and the whole label is used.
        /// </summary>
        private TextBlock CreateTextBlock(ReportTableCell property, int row, int column)
        {
            string label = property.Label;
            string newLabel = label.Substring(label.LastIndexOf(";") + 1);

            System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock { Text = newLabel, Margin = new Thickness(5, 8, 0, 5) };
            textBlock.Width = 250;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Margin = new Thickness(5);
            var bc = new BrushConverter();
            textBlock.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#FF2D72BC");
            Grid.SetColumn(textBlock, column);
            Grid.SetRow(textBlock, row);
            return textBlock;
        }

        private Button CreateButton(String text, int row, int column)
        {

            Button button = new Button() { Content = text, VerticalAlignment = System.Windows.VerticalAlignment.Top, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(5, 8, 0, 5) };
            button.Width = 90;
            button.Height = 25;
            button.Margin = new Thickness(5);
            Grid.SetColumn(button, column);
            Grid.SetRow(button, row);
            return button;
        }

        /// <summary>
        /// True only for a non-empty string made entirely of ASCII letters; digits, punctuation,
        /// spaces and accented letters all fail.
        /// </summary>
        private bool IsAlphabetic(string s)
        {
            var regex = new Regex("^[a-zA-Z]+$");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// Blocks letter keystrokes for metric cells whose data type code, compared
        /// case-insensitively, is not "s", "e" or "b".
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txtBoxItem = (TextBox)sender;
            if (txtBoxItem.Tag != null)
            {
                Dictionary<string, ExplicitMember[]> metricValues = (Dictionary<string, ExplicitMember[]>)txtBoxItem.Tag;
                // Takes the first member flagged IsMetric across all of the dictionary's arrays,
                // in enumeration order; with no such member, or no Tag, input is not filtered.
                var vVal = metricValues.SelectMany(m => m.Value).Where(d => d.IsMetric == true).FirstOrDefault();
                if (vVal != null)
                {
                    MetricDataType mDataType = vVal.MetricDataType;
                    // A null type code leaves input unrestricted.
                    if (mDataType.TypeCode == null)
                    {
                        return;
                    }
                    if (mDataType.TypeCode.ToLower() != "s" && mDataType.TypeCode.ToLower() != "e" && mDataType.TypeCode.ToLower() != "b")
                    {
                        // Only text made entirely of ASCII letters is rejected, so digits, signs
                        // and separators still get through, and pasted text does not raise this
                        // event.
                        if (IsAlphabetic(e.Text))
                            e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a four-column grid (255, 200, 100, 100 px) with one auto-height row per labelled
        /// cell, the caption in column 0 and the editor in column 1, then adds the grid to
        /// LayoutRoot.
        /// </summary>
        private void CreateControls(DataRow dataRow)
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(5);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(255) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            // Placement starts at row 1, so row 0 stays empty; empty Auto rows take no height.
            int row = 1;
            for (int iItemCnt = 0; iItemCnt < dataRow.ItemArray.Count(); iItemCnt++)
            {
                // Columns whose value is not a ReportTableCell, and cells with a null or empty
                // Label, get no row and no control; row advances only for placed cells.
                if (dataRow[iItemCnt] is ReportTableCell)
                {
                    ReportTableCell th = (ReportTableCell)dataRow[iItemCnt];

                    if (string.IsNullOrEmpty(th.Label))
                        continue;

                    grid.RowDefinitions.Add(CreateRowDefinition());
                    TextBlock t = CreateTextBlock(th, row, 0);
                    grid.Children.Add(t);

                    if (th.IsComboBoxCell)
                    {
                        ComboBox c = CreateComboBox(row, 1, dataRow, iItemCnt);
                        grid.Children.Add(c);
                    }
                    else
                    {
                        TextBox tb = CreateTextBox(row, 1, dataRow, iItemCnt);
                        grid.Children.Add(tb);
                    }

                    row++;
                }
            }

            // With 2 placed cells, the loop defines rows 0–1 and leaves row = 3; these four extra
            // rows make 0–5, which covers the buttons at row + 1 = 4, while row 3 stays empty.
            grid.RowDefinitions.Add(CreateRowDefinition());
            grid.RowDefinitions.Add(CreateRowDefinition());
            grid.RowDefinitions.Add(CreateRowDefinition());
            grid.RowDefinitions.Add(CreateRowDefinition());
            Button saveBtn = CreateButton("Save", row + 1, 1);
            saveBtn.Click += new RoutedEventHandler(button_Click);
            Button cancel = CreateButton("Cancel", row + 1, 2);
            // IsCancel lets Esc activate this button, and in a window shown as a dialog, clicking
            // it closes the window with a false DialogResult.
            cancel.IsCancel = true;
            cancel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            grid.Children.Add(saveBtn);
            grid.Children.Add(cancel);


            LayoutRoot.Children.Add(grid);
            // Forces a measure and arrange pass now instead of waiting for the next layout cycle.
            grid.UpdateLayout();
        }

        /// <summary>
        /// Searches LayoutRoot's visual tree, so it finds only the text boxes CreateControls has
        /// already added.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            int i = 1;
            ErrorCount = new List<int>();
            foreach (var txtBoxItem in LayoutRoot.FindChildren<System.Windows.Controls.TextBox>())
            {
                // Pushes each box's current text through its binding and validation rules before
                // its errors are read.
                txtBoxItem.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
                // i grows only when an error is recorded, so with three boxes where the second and
                // third are invalid, ErrorCount becomes [1, 2].
                if (Validation.GetErrors(txtBoxItem).Count > 0)
                {
                    ErrorCount.Add(i);
                    i++;
                }
            }

            // Set whether or not errors were found; the Count of ErrorCount is what tells the two
            // cases apart.
            DialogResult = true;
        }
    }
}

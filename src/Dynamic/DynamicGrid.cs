  /*
   * A WPF Grid that holds a report DataTable, an ordinate tree and a column count as dependency
   * properties, all three sharing one change callback. When the callback finds all three filled,
   * it walks the ordinates depth first to build a label string and then forces a layout pass.
   * Separately, initialization gives the grid one star-sized row and one star-sized column.
   */
  using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

using SampleApp.ViewModels;

namespace SampleApp.Dynamic
{
    public class DynamicGrid : Grid, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ReportTableProperty;
        DataTable _dataTable;
        public static readonly DependencyProperty OrdinatesProperty;
        ObservableCollection<Ordinate> _ordinates;

        /// <summary>
        /// Each registration is flagged AffectsRender, so a new value also invalidates rendering;
        /// ReportTable and Ordinates are attached properties, NumColumns an ordinary one.
        /// </summary>
        static DynamicGrid()
        {
            ReportTableProperty = DependencyProperty.RegisterAttached("ReportTable", typeof(DataTable), typeof(DynamicGrid), new FrameworkPropertyMetadata(new DataTable(), FrameworkPropertyMetadataOptions.AffectsRender, OnOrdinatePropertyChanged));
            OrdinatesProperty = DependencyProperty.RegisterAttached("Ordinates", typeof(ObservableCollection<Ordinate>), typeof(DynamicGrid), new FrameworkPropertyMetadata(new ObservableCollection<Ordinate>(), FrameworkPropertyMetadataOptions.AffectsRender, OnOrdinatePropertyChanged));
            NumColumnsProperty = DependencyProperty.Register("NumColumns", typeof(int), typeof(DynamicGrid), new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnOrdinatePropertyChanged)));
            // Tells WPF to look up a default style keyed by the DynamicGrid type instead of the
            // Grid style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DynamicGrid), new FrameworkPropertyMetadata(typeof(DynamicGrid)));
        }
        public DataTable ReportTable
        {
            get
            {
                return (DataTable)GetValue(ReportTableProperty);
            }
            set
            {
                SetValue(ReportTableProperty, value);
            }
        }
        public ObservableCollection<Ordinate> Ordinates
        {
            get
            {
                return (ObservableCollection<Ordinate>)GetValue(OrdinatesProperty);
            }
            set
            {
                SetValue(OrdinatesProperty, value);
            }
        }
        public DynamicGrid()
        {
        }
        public int NumColumns
        {
            get { return (int)GetValue(NumColumnsProperty); }
            set { SetValue(NumColumnsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NumColumns.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NumColumnsProperty;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }



        /// <summary>
        /// Keeps only the text after the last semicolon, for example "group;Total" becomes "Total";
        /// a label without a semicolon is returned unchanged, and a null label throws.
        /// </summary>
        static string formatlabel(string label)
        {
            if (label.LastIndexOf(";") > -1)
            {
                label = label.Substring(label.LastIndexOf(";") + 1);
            }
            return label;
        }
        /// <summary>
        /// Appends each child's subtree to the label, prefixing every descendant with a bar. For a
        /// child "p;A" that has a child "q;B", the text "|A|B" is appended. Only the children's
        /// labels go through formatlabel.
        /// </summary>
        static string printChild(Ordinate childOrdinate, string label)
        {
            string ret = string.Empty;
            foreach (Ordinate c in childOrdinate.Children)
            {
                ret = printChild(c, "|" + formatlabel(c.OrdinateLabel));
                label += ret;
            }
            return label;
        }

        /// <summary>
        /// Runs after a change to any of the three properties, but does nothing until Ordinates and
        /// ReportTable are non-null and non-empty and NumColumns is positive. With one root "R"
        /// whose children are "x;C1" and "x;C2", the string becomes "R|C1|C2,". Root labels are
        /// added raw, with no trimming at a semicolon.
        /// </summary>
        private static void OnOrdinatePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            UIElement element = dependencyObject as UIElement;

            DynamicGrid that = (DynamicGrid)element;
            if (that.Ordinates != null && that.ReportTable != null && that.Ordinates.Count > 0 && that.NumColumns > 0 && that.ReportTable.Columns.Count > 0)
            {
                string ordinateLabels = string.Empty;
                foreach (Ordinate item in that.Ordinates)
                {
                    ordinateLabels+=item.OrdinateLabel;

                    ordinateLabels = printChild(item, ordinateLabels);
                    ordinateLabels += ",";
                }

                    // Runs any pending measure and arrange passes at once instead of waiting for
                    // the dispatcher.
                    element.UpdateLayout();

            }
        }

        /// <summary>
        /// Appends a row and a column without clearing the existing definitions, so each call adds
        /// another star-sized pair that shares the space equally.
        /// </summary>
        private void RecreateGridCells()
        {
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });

            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });

            this.UpdateLayout();

        }



        private void ordinate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// The base call raises the Initialized event first; the row and column are added
        /// afterwards, once the XAML-set properties are already applied.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RecreateGridCells();
        }

        public override void EndInit()
        {
            base.EndInit();
        }

        public override void OnApplyTemplate()
        {
            // This method is called once the template is available.
            // The template will not be available if a derived element
            // overrides this method and doesn't invoke the base implementation.
            base.OnApplyTemplate();
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
        }

        protected override void ParentLayoutInvalidated(UIElement child)
        {
            base.ParentLayoutInvalidated(child);
        }

        #region Events

        /// <summary>
        /// This CLR notification is separate from the dependency property callbacks and is raised
        /// only through the string overload below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Skips raising when there are no subscribers, which avoids a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// WPF calls this overload for every dependency property change on the grid, including the
        /// inherited Grid properties.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        #endregion
    }
}

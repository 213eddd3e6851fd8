// Stand-in for the AvalonDockMVVM docking control, which no package registry here serves. It
// holds only what the program uses: panes docked at the sides that a layout file gives them,
// documents in tabs, both shown through the DataTemplates of their types; closing a document
// raises DocumentClosing and removes it unless the handler cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Linq;

namespace AvalonDockMVVM
{
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(object document)
        {
            Document = document;
        }

        public object Document { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Reads the layout file: a Pane element for each pane type, with the side it docks at
    /// (Dock: Left, Right, Top or Bottom) and its Width or Height.
    /// </summary>
    public class DockingManager
    {
        private readonly AvalonDockHost host;
        internal readonly Dictionary<string, XElement> Layout = new Dictionary<string, XElement>();

        internal DockingManager(AvalonDockHost host)
        {
            this.host = host;
        }

        public void RestoreLayout(string fileName)
        {
            using (Stream stream = File.OpenRead(fileName))
                RestoreLayout(stream);
        }

        public void RestoreLayout(Stream stream)
        {
            Layout.Clear();
            foreach (XElement pane in XElement.Load(stream).Elements("Pane"))
                Layout[(string)pane.Attribute("Type")] = pane;
            host.ShowPanes();
        }
    }

    public class AvalonDockHost : ContentControl
    {
        public static readonly DependencyProperty PanesProperty = DependencyProperty.Register("Panes", typeof(IList), typeof(AvalonDockHost),
            new FrameworkPropertyMetadata(null, (d, e) => ((AvalonDockHost)d).OnPanesChanged(e)));
        public static readonly DependencyProperty DocumentsProperty = DependencyProperty.Register("Documents", typeof(IList), typeof(AvalonDockHost));
        public static readonly DependencyProperty ActiveDocumentProperty = DependencyProperty.Register("ActiveDocument", typeof(object), typeof(AvalonDockHost),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ActivePaneProperty = DependencyProperty.Register("ActivePane", typeof(object), typeof(AvalonDockHost),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly DockPanel panel = new DockPanel();
        private readonly TabControl documents = new TabControl();

        public AvalonDockHost()
        {
            DockingManager = new DockingManager(this);
            documents.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Documents") { Source = this });
            documents.SetBinding(Selector.SelectedItemProperty, new Binding("ActiveDocument") { Source = this, Mode = BindingMode.TwoWay });
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(StackPanel));
            header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            header.AppendChild(title);
            FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentProperty, "×");
            close.SetValue(MarginProperty, new Thickness(6, 0, 0, 0));
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Close_Click));
            header.AppendChild(close);
            documents.ItemTemplate = new DataTemplate { VisualTree = header };
            panel.Children.Add(documents);
            Content = panel;
            Loaded += (s, e) => AvalonDockLoaded(this, EventArgs.Empty);
        }

        public DockingManager DockingManager { get; private set; }

        public IList Panes
        {
            get { return (IList)GetValue(PanesProperty); }
            set { SetValue(PanesProperty, value); }
        }

        public IList Documents
        {
            get { return (IList)GetValue(DocumentsProperty); }
            set { SetValue(DocumentsProperty, value); }
        }

        public object ActiveDocument
        {
            get { return GetValue(ActiveDocumentProperty); }
            set { SetValue(ActiveDocumentProperty, value); }
        }

        public object ActivePane
        {
            get { return GetValue(ActivePaneProperty); }
            set { SetValue(ActivePaneProperty, value); }
        }

        public event EventHandler AvalonDockLoaded = delegate { };
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing = delegate { };

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            object document = ((FrameworkElement)sender).DataContext;
            DocumentClosingEventArgs args = new DocumentClosingEventArgs(document);
            DocumentClosing(this, args);
            if (!args.Cancel)
                Documents.Remove(document);
        }

        private void OnPanesChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= Panes_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += Panes_CollectionChanged;
            ShowPanes();
        }

        private void Panes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowPanes();
        }

        /// <summary>Docks each pane at the side its layout gives its type; the document tabs fill the rest.</summary>
        internal void ShowPanes()
        {
            panel.Children.Clear();
            foreach (object pane in (IEnumerable)Panes ?? new object[0])
            {
                XElement layout;
                DockingManager.Layout.TryGetValue(pane.GetType().Name, out layout);
                GroupBox box = new GroupBox { Content = pane };
                box.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Title") { Source = pane });
                Dock dock = layout == null ? Dock.Left : (Dock)Enum.Parse(typeof(Dock), (string)layout.Attribute("Dock"));
                DockPanel.SetDock(box, dock);
                if (layout != null && layout.Attribute("Width") != null)
                    box.Width = (double)layout.Attribute("Width");
                if (layout != null && layout.Attribute("Height") != null)
                    box.Height = (double)layout.Attribute("Height");
                box.GotKeyboardFocus += (s, e) => ActivePane = pane;
                panel.Children.Add(box);
            }
            panel.Children.Add(documents);
        }
    }
}

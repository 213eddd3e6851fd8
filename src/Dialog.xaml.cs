/*
 * Shows a text as one paragraph per line in the rtb_errors box and keeps the whole text in
 * Message. The message must not be null, because Split is called on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SampleApp
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : Window
    {
        public Dialog() 
        {
            InitializeComponent();
        }
        public Dialog(string message){
            InitializeComponent();
            Message = message;
            // Empty entries are dropped, so "a\r\n\r\nb" gives two paragraphs, a and b, and blank
            // lines vanish.
            string[] st = message.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            FlowDocument d = new FlowDocument();
            foreach (string s in st)
            {
                Paragraph p = new Paragraph();
                p.Inlines.Add(new Run(s));
                d.Blocks.Add(p);
            }
            rtb_errors.Document = d;
        }

		public string Message { get; set; }
    }
}

/*
 * Holds the sender's details for a sent report and checks them through IDataErrorInfo.
 * ValidateData walks the fixed field list through the indexer, records the fields that fail, and
 * raises a change for each field so bound views show the errors. The OK and Cancel handlers only
 * pass their calls on to the dialog's own events. ToSender copies the fields into the service's
 * Sender data contract.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.ViewModels
{
    /// <summary>
    /// The sender's details that go with a sent report. Every field is required; the e-mail
    /// address and the phone number must have their form.
    /// </summary>
    public class SenderViewModel : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// The names must match the property names exactly, because the indexer reads each value by
        /// name through reflection.
        /// </summary>
        private static readonly string[] Fields = { "LEICode", "Accountant", "AccountantPosition", "ChiefName",
            "ChiefPosition", "ExecName", "ExecPosition", "ExecPhone", "ExecEmail" };

        public SenderViewModel()
        {
            ErrorCounter = new List<string>();
        }

        public string LEICode { get; set; }
        public string Accountant { get; set; }
        public string AccountantPosition { get; set; }
        public string ChiefName { get; set; }
        public string ChiefPosition { get; set; }
        public string ExecName { get; set; }
        public string ExecPosition { get; set; }
        public string ExecPhone { get; set; }
        public string ExecEmail { get; set; }

        /// <summary>The fields that failed the last ValidateData.</summary>
        public List<string> ErrorCounter { get; private set; }

        public event EventHandler DialogResultOK;
        public event EventHandler DialogResultCancel;
        public event PropertyChangedEventHandler PropertyChanged;

        public string Error { get { return null; } }

        public string this[string columnName]
        {
            get
            {
                // The cast and lookup only work when columnName names one of this class's string
                // properties.
                string value = (string)GetType().GetProperty(columnName).GetValue(this, null);
                // This check comes first, so an empty or blank e-mail or phone gets the
                // required-field message rather than a format message.
                if (string.IsNullOrWhiteSpace(value))
                    return "Laukas turi būti užpildytas!";
                if (columnName == "ExecEmail" && !Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    return "Neteisingas el. pašto adresas";
                // Allows an optional leading plus and then at least six digits or spaces: "+370
                // 600" passes, while "12345" (too short) and "12-34-56" (hyphens) fail.
                if (columnName == "ExecPhone" && !Regex.IsMatch(value, @"^\+?[0-9 ]{6,}$"))
                    return "Neteisingas telefono numeris";
                return null;
            }
        }

        /// <summary>Checks every field, so untouched ones count too, and shows their errors.</summary>
        public void ValidateData()
        {
            // The list is cleared first, so it holds only the fields that fail this run.
            ErrorCounter.Clear();
            foreach (string field in Fields)
            {
                if (this[field] != null)
                    ErrorCounter.Add(field);
                // Raising the change makes bound views query the indexer again, so fields the user
                // never touched also show their errors.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(field));
            }
        }

        public void OnCommandChangeOK(object sender, EventArgs e)
        {
            if (DialogResultOK != null)
                DialogResultOK(sender, e);
        }

        public void OnCommandChangeCancel(object sender, EventArgs e)
        {
            if (DialogResultCancel != null)
                DialogResultCancel(sender, e);
        }

        internal Sender ToSender()
        {
            return new Sender { LEICode = LEICode, Accountant = Accountant, AccountantPosition = AccountantPosition,
                ChiefName = ChiefName, ChiefPosition = ChiefPosition, ExecName = ExecName, ExecPosition = ExecPosition,
                ExecPhone = ExecPhone, ExecEmail = ExecEmail };
        }
    }
}

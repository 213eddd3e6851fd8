using System.ComponentModel;

namespace SampleApp.ViewModels.Dialogs
{
    /// <summary>
    /// The name of a new member of an open Z axis, which the add-Z-member dialog edits; it may
    /// not be blank.
    /// </summary>
    public class OpenZAxisMemberViewModel : IDataErrorInfo
    {
        public string Value { get; set; }

        public string Error { get { return null; } }

        public string this[string columnName]
        {
            get { return string.IsNullOrWhiteSpace(Value) ? "Laukas turi būti užpildytas!" : null; }
        }
    }
}

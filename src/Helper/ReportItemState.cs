using System;

namespace SampleApp.Helper
{
    /// <summary>
    /// Class represents additional information to be injected into parsing results
    /// </summary>
    public class ReportItemState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="date"></param>
        /// <param name="state"></param>
        /// <param name="aproved"></param>
        /// <param name="trn_www"></param>
        /// <param name="warnings"></param>
        public ReportItemState(string code, string date, string state, string aproved, string trn_www, string warnings)
        {
            Code = code;
            Date = date;
            State = state;
            Aproved = aproved;
            // The warnings argument lands in Warnigs and trn_www in Trn_WWW; keep the mapping if
            // parameters are reordered.
            Warnigs = warnings;
            Trn_WWW = trn_www;
        }

        /// <summary>
        ///  Reports code
        /// </summary>
        public String Code { get; set; }

        /// <summary>
        /// Reports date
        /// </summary>
        public String Date { get; set; }

        /// <summary>
        /// Reports state
        /// </summary>
        public String State { get; set; }

        /// <summary>
        /// Reports approval status
        /// </summary>
        public String Aproved { get; set; }

        public String Trn_WWW { get; set; }

        /// <summary>
        /// Reports warnigns
        /// </summary>
        public String Warnigs { get; set; }
    }
}

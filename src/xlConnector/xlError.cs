using System;

namespace xlConnector
{
    /// <summary>
    /// Describes a workbook failure. It is serializable so that it can cross from the AppDomain
    /// that holds a FileWrapper back to the caller.
    /// </summary>
    [Serializable]
    public class xlError
    {
        public enum ErrorTypes { FileNotFound, FileOpen, HeaderCache }

        /// <summary>Text fit to show the user.</summary>
        public string UIText { get; set; }
        public ErrorTypes eType { get; set; }
        /// <summary>The exception behind the error, or null.</summary>
        public Exception Ex { get; set; }

        public xlError(ErrorTypes type, string text, Exception ex = null)
        {
            eType = type;
            UIText = text;
            Ex = ex;
        }
    }
}

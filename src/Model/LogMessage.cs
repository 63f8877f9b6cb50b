/*
 * One entry of a Summary's log: the file, a status, an optional exception and text.
 * FinalizeSummary adds a Success entry.
 */
using System;

namespace Brimeto.Ag.FarmModel
{
    public class LogMessage
    {
        public string FileName { get; set; }
        public StatusCode StatusCode { get; set; }
        public Exception Exception { get; set; }
        public string Message { get; set; }
    }

    public enum StatusCode
    {
        Success,
        Error,
        UnknownError
    }
}

using System;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// A failure that stops the batch, with the step that failed, the item it was working on and
    /// where.
    /// </summary>
    public class ProcessingException : Exception
    {
        public ProcessingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public string Component { get; set; }

        public string FailedItem { get; set; }

        public string Context { get; set; }
    }
}

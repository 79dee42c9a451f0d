namespace Brimerel.Xcalibur.Common.Models.Action
{
    using System;

    /// <summary>
    /// The data of an action's Error event.
    /// </summary>
    public class ActionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the exception that caused the error.
        /// </summary>
        public Exception Exception { get; set; }
    }
}

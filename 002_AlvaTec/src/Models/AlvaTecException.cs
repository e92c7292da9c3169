namespace AlvaTec.Models {
    using System;

    /// <summary>
    ///     Exception class for this NuGet.
    /// </summary>
    public class AlvaTecException : Exception {
        /// <summary>
        ///     Exception with custom message.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AlvaTecException(string message) : base(message) {
        }

        /// <summary>
        ///     Exception with custom message.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner exception.</param>
        public AlvaTecException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}

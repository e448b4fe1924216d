namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Object of type <see cref="DiagHistoryColumnEnum"/> represents enum for diag history header name
    /// </summary>
    public class DiagHistoryColumnEnum
    {
        /// <summary>
        /// Holds the result key for time stamp
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// Holds the result key for error code
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Holds the result key for alarm description
        /// </summary>
        public string AlarmDescription { get; set; }

        /// <summary>
        /// Holds the result key for possible cause
        /// </summary>
        public string PossibleCause { get; set; }

        /// <summary>
        /// Holds the result key for suggested action
        /// </summary>
        public string SuggestedAction { get; set; }

        /// <summary>
        /// Holds the result key for totalizer
        /// </summary>
        public string Totalizer { get; set; }

        /// <summary>
        /// Holds the result key for alarm duration
        /// </summary>
        public string AlarmDuration { get; set; }
    }
}

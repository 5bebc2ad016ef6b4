namespace Communications
{
    /// <summary>
    /// State of the operator interface series that PDCommunication talks to.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Whether the target is a Linux-series operator interface.
        /// </summary>
        public static bool IsLinuxSeries { get; set; }

        /// <summary>
        /// Whether the target has an inner PLC.
        /// </summary>
        public static bool IsInnerPLCSeries { get; set; }
    }
}

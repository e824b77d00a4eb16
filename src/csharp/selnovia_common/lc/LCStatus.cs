namespace selnovia.common.lc
{
    /// <summary>
    /// Status of a Location Corrector result, as kept in LCResult.m_status.
    /// </summary>
    public class LCStatus
    {
        public const int OUTPUT_LC_OK = 0;
        public const int OUTPUT_LC_NO_UPDATE = 1;
        public const int OUTPUT_LC_MOTION_PREDICTION = 2;
        public const int OUTPUT_LC_OFFROUTE = 3;
        public const int OUTPUT_LC_OUTOFCORRIDOR = 4;
        public const int OUTPUT_LC_WARNING = 5;
        public const int OUTPUT_LC_ERROR = 6;
    }
}

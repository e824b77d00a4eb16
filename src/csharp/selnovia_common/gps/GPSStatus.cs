namespace selnovia.common.gps
{
    /// <summary>
    /// Status of a GPS fix, as kept in GPSPacket.m_status.
    /// </summary>
    public class GPSStatus
    {
        public const int GPS_NONE = 0;
        public const int GPS_VALID = 1;
        public const int GPS_INVALIDE = 2;
        public const int GPS_DELAY = 3;
        public const int GPS_NO_UPDATE = 4;
        public const int GPS_ALTERNATIVE = 5;
        public const int GPS_UNAVAILABLE = 6;
    }
}

namespace selnovia.common.gps
{
    /// <summary>
    /// One GPS fix: position in microdegrees, velocity in 0.1 m/s, heading in degrees (negative: not valid), times in ms.
    /// </summary>
    public class GPSPacket
    {
        public int m_lat;
        public int m_lon;
        public int m_status;
        public int m_posAccuracy;
        public int m_numberOfSatellites;
        public int m_velocity;
        public int m_heading;
        public int m_time;
        public long m_creationTime;

        public GPSPacket()
        {
            reset();
        }

        /// <summary>
        /// Copies every field of the given packet into this one.
        /// </summary>
        public void fillData(GPSPacket packet)
        {
            m_lat = packet.m_lat;
            m_lon = packet.m_lon;
            m_status = packet.m_status;
            m_posAccuracy = packet.m_posAccuracy;
            m_numberOfSatellites = packet.m_numberOfSatellites;
            m_velocity = packet.m_velocity;
            m_heading = packet.m_heading;
            m_time = packet.m_time;
            m_creationTime = packet.m_creationTime;
        }

        /// <summary>
        /// Makes this an empty packet: no fix, unknown time and heading.
        /// </summary>
        public void reset()
        {
            m_lat = 0;
            m_lon = 0;
            m_status = GPSStatus.GPS_NONE;
            m_posAccuracy = 0;
            m_numberOfSatellites = 0;
            m_velocity = 0;
            m_heading = -1;
            m_time = -1;
            m_creationTime = 0;
        }
    }
}

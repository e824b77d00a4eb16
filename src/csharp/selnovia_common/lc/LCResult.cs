namespace selnovia.common.lc
{
    /// <summary>
    /// Result of the Location Corrector for one GPS fix: positions in metres, heading in degrees,
    /// velocity in 0.1 m/s, time to destination in seconds.
    /// </summary>
    public class LCResult
    {
        public int m_status;
        public int m_linkID;
        public int m_xPosition;
        public int m_yPosition;
        public int m_heading;
        public int m_velocity;
        public int m_distanceOnLink;
        public bool m_isOnCurrentRoute;
        public int m_distanceToDestination;
        public int m_timeToDestination;
        public int m_distanceToCorridor;
        public int m_headingToCorridor;
        public int m_entryLinkID;
        public int m_closestRouteSegID;
        public bool m_pedIsOnRoad;
        public int m_GPSlat;
        public int m_GPSlon;
        public int m_GPSaccuracy;

        /// <summary>
        /// Copies every field of the given result into this one.
        /// </summary>
        public void copy(LCResult result)
        {
            m_status = result.m_status;
            m_linkID = result.m_linkID;
            m_xPosition = result.m_xPosition;
            m_yPosition = result.m_yPosition;
            m_heading = result.m_heading;
            m_velocity = result.m_velocity;
            m_distanceOnLink = result.m_distanceOnLink;
            m_isOnCurrentRoute = result.m_isOnCurrentRoute;
            m_distanceToDestination = result.m_distanceToDestination;
            m_timeToDestination = result.m_timeToDestination;
            m_distanceToCorridor = result.m_distanceToCorridor;
            m_headingToCorridor = result.m_headingToCorridor;
            m_entryLinkID = result.m_entryLinkID;
            m_closestRouteSegID = result.m_closestRouteSegID;
            m_pedIsOnRoad = result.m_pedIsOnRoad;
            m_GPSlat = result.m_GPSlat;
            m_GPSlon = result.m_GPSlon;
            m_GPSaccuracy = result.m_GPSaccuracy;
        }
    }
}

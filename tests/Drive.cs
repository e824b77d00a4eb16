using System;
using System.IO;
using selnovia.common.gps;
using selnovia.common.lc;
using selnovia.common.util;
using selnovia.lc;
using selnovia.stubs;

namespace selnovia.tests
{
    /// <summary>
    /// Joins a LocationCorrector to the stub repository as the example does, and feeds it fixes given in metres,
    /// one a second.
    /// </summary>
    internal class Drive
    {
        internal LocationCorrector m_corrector = new LocationCorrector();
        internal TopologyUtil m_topoUtil;
        internal GPSPacket m_outPacket = new GPSPacket();
        internal LCResult m_result = new LCResult();
        private int m_time;

        internal Drive(bool isPedestrian = false, string[] map = null)
        {
            // With no map given, sample.map is read from the folder of the test binaries.
            StubRepository repository = new StubRepository(map ?? File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "sample.map")));
            m_topoUtil = new TopologyUtil(repository.m_originLat, repository.m_originLon);
            m_corrector.init(repository, m_topoUtil);
            // the corrector's state is static: stop whatever route an earlier test left running
            m_corrector.cancelRoute();
            m_corrector.initRoute(repository.m_originLat, repository.m_originLon, 100, 100, 100, false, isPedestrian);
        }

        /// <summary>
        /// x and y are metres from the map origin, turned into the latitude and longitude the
        /// corrector reads.
        /// </summary>
        internal int fix(int x, int y, int heading, int velocity, int accuracy = 10, int satellites = 8)
        {
            GPSPacket packet = packetAtNextSecond(GPSStatus.GPS_VALID);
            int[] latLon = new int[2];
            m_topoUtil.projectMetersToGeo(x, y, latLon);
            packet.m_lat = latLon[0];
            packet.m_lon = latLon[1];
            packet.m_heading = heading;
            packet.m_velocity = velocity;
            packet.m_posAccuracy = accuracy;
            packet.m_numberOfSatellites = satellites;
            return m_corrector.filter(packet, m_outPacket, m_result);
        }

        internal int lost(int status = GPSStatus.GPS_NONE)
        {
            return m_corrector.filter(packetAtNextSecond(status), m_outPacket, m_result);
        }

        /// <summary>
        /// The point at the distance along the sample route: x, y, heading and the index of its link.
        /// </summary>
        internal static int[] routePoint(int distance)
        {
            // The route runs in 400 m legs: north from (0,0), east along y 400, then north along x
            // 400 to its end at 1400 m. Distance 500 gives (100, 400), heading 90, leg 1. Legs 2
            // and 3 share one formula and differ only in the index.
            int leg = distance < 400 ? 0 : distance < 800 ? 1 : distance < 1200 ? 2 : 3;
            return new int[] { leg == 0 ? 0 : leg == 1 ? distance - 400 : 400, leg == 0 ? distance : leg == 1 ? 400 : distance - 400, leg == 1 ? 90 : 0, leg };
        }

        /// <summary>
        /// Fixes at 15 m/s along the sample route, from 22 m up to the distance.
        /// </summary>
        internal void driveRoute(int toDistance)
        {
            // Each fix comes a second after the last, so 15 m steps match the 15 m/s.
            for (int distance = 22; distance <= toDistance; distance += 15)
            {
                int[] point = routePoint(distance);
                fix(point[0], point[1], point[2], 150);
            }
        }

        private GPSPacket packetAtNextSecond(int status)
        {
            // Times start at 1000 and rise by exactly one second, the same for time and creation
            // time.
            m_time += 1000;
            GPSPacket packet = new GPSPacket();
            packet.m_status = status;
            packet.m_time = m_time;
            packet.m_creationTime = m_time;
            return packet;
        }
    }
}

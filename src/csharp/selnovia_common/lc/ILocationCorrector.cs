/*
 * Declares the calls made on a Location Corrector: setup with a repository and a TopologyUtil,
 * route setup and cancel, and filter, which takes each new GPS packet along with two objects named
 * as its outputs.
 */
using selnovia.common.gps;
using selnovia.common.repository;
using selnovia.common.util;

namespace selnovia.common.lc
{
    /// <summary>
    /// The calls a navigation program makes on a Location Corrector.
    /// </summary>
    public interface ILocationCorrector
    {
        void init(IRepository repository, TopologyUtil topoUtil);

        void initRoute(int originGPSLat, int originGPSLon, int corridorRadius, int originRadius, int destinationRadius, bool isReroute, bool isPedestrian);

        void cancelRoute();

        int filter(GPSPacket newGPSPacket, GPSPacket outLCResultGPSPacket, LCResult outLCResult);

        void UseDiffCorrection(bool useDiffCorrection);

        void resetGPSdata();
    }
}

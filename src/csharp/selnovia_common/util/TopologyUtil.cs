using System;
using selnovia.common.repository;

namespace selnovia.common.util
{
    /// <summary>
    /// Projects microdegrees to metres in a local plane about an origin (x east, y north) and back,
    /// and measures positions along links.
    /// </summary>
    public class TopologyUtil
    {
        private int m_originLat;
        private int m_originLon;
        private double m_metersPerMicrodegreeLon;

        public TopologyUtil(int originLat, int originLon)
        {
            m_originLat = originLat;
            m_originLon = originLon;
            m_metersPerMicrodegreeLon = GeomUtils.METERS_PER_MICRODEGREE * Math.Cos(originLat / 1000000.0 * Math.PI / 180.0);
        }

        public void projectGeoToMeters(int lat, int lon, int[] xy)
        {
            xy[0] = (int)Math.Round(((double)lon - m_originLon) * m_metersPerMicrodegreeLon);
            xy[1] = (int)Math.Round(((double)lat - m_originLat) * GeomUtils.METERS_PER_MICRODEGREE);
        }

        public void projectMetersToGeo(int x, int y, int[] latLon)
        {
            latLon[0] = m_originLat + (int)Math.Round(y / GeomUtils.METERS_PER_MICRODEGREE);
            latLon[1] = m_originLon + (int)Math.Round(x / m_metersPerMicrodegreeLon);
        }

        /// <summary>
        /// Projects the point onto the piece lineIndex..lineIndex+1 of the segment. Gives in result the
        /// projected x and y and the distance from the link's start in its direction of travel
        /// (from the last point when not forward).
        /// </summary>
        public static void projectPointOntoLink(int x, int y, Segment segment, int lineIndex, bool isForward, int[] result)
        {
            int x1 = segment.m_xPoints[lineIndex];
            int y1 = segment.m_yPoints[lineIndex];
            int x2 = segment.m_xPoints[lineIndex + 1];
            int y2 = segment.m_yPoints[lineIndex + 1];
            double ratio = GeomUtils.projectionRatio(x, y, x1, y1, x2, y2);
            result[0] = (int)Math.Round(x1 + ratio * ((double)x2 - x1));
            result[1] = (int)Math.Round(y1 + ratio * ((double)y2 - y1));
            int distance = 0;
            if (isForward)
            {
                for (int i = 0; i < lineIndex; i++)
                {
                    distance += pieceLength(segment, i);
                }
                distance += GeomUtils.pointToPointDistance(x1, y1, result[0], result[1]);
            }
            else
            {
                for (int i = lineIndex + 1; i < segment.m_nPoints - 1; i++)
                {
                    distance += pieceLength(segment, i);
                }
                distance += GeomUtils.pointToPointDistance(x2, y2, result[0], result[1]);
            }
            result[2] = distance;
        }

        /// <summary>
        /// Projects the point onto the nearest piece of the segment, as the overload with a line index does.
        /// </summary>
        public static void projectPointOntoLink(int x, int y, Segment segment, bool isForward, int[] result)
        {
            int nearestIndex = 0;
            int nearestSqrDistance = int.MaxValue;
            for (int i = 0; i < segment.m_nPoints - 1; i++)
            {
                int sqrDistance = GeomUtils.pointToLineSqrDistance(x, y, segment.m_xPoints[i], segment.m_yPoints[i],
                        segment.m_xPoints[i + 1], segment.m_yPoints[i + 1]);
                if (sqrDistance < nearestSqrDistance)
                {
                    nearestSqrDistance = sqrDistance;
                    nearestIndex = i;
                }
            }
            projectPointOntoLink(x, y, segment, nearestIndex, isForward, result);
        }

        /// <summary>
        /// The point at the given distance from the link's start in its direction of travel, clamped to the link.
        /// </summary>
        public static int[] getPositionFromLinkDistance(Segment segment, bool isForward, int distance)
        {
            int last = segment.m_nPoints - 1;
            for (int step = 0; step < last; step++)
            {
                int from = isForward ? step : last - step;
                int to = isForward ? step + 1 : last - step - 1;
                int length = pieceLength(segment, Math.Min(from, to));
                if (distance <= length)
                {
                    double ratio = length == 0 ? 0 : Math.Max(distance, 0) / (double)length;
                    return new int[] {
                        (int)Math.Round(segment.m_xPoints[from] + ratio * ((double)segment.m_xPoints[to] - segment.m_xPoints[from])),
                        (int)Math.Round(segment.m_yPoints[from] + ratio * ((double)segment.m_yPoints[to] - segment.m_yPoints[from])) };
                }
                distance -= length;
            }
            int end = isForward ? last : 0;
            return new int[] { segment.m_xPoints[end], segment.m_yPoints[end] };
        }

        private static int pieceLength(Segment segment, int index)
        {
            return GeomUtils.pointToPointDistance(segment.m_xPoints[index], segment.m_yPoints[index],
                    segment.m_xPoints[index + 1], segment.m_yPoints[index + 1]);
        }
    }
}

using System;

namespace selnovia.common.util
{
    /// <summary>
    /// Plane geometry in metres (x east, y north) and angles in degrees clockwise from north.
    /// </summary>
    public class GeomUtils
    {
        // metres of one microdegree of latitude on a sphere of the earth's mean radius
        internal const double METERS_PER_MICRODEGREE = 6371000.0 * Math.PI / 180.0 / 1000000.0;

        /// <summary>
        /// Approximate distance in metres between two points given in microdegrees.
        /// </summary>
        public static int getApproxDistanceMeters(int lat1, int lon1, int lat2, int lon2)
        {
            double cosLat = Math.Cos(((double)lat1 + lat2) / 2 / 1000000.0 * Math.PI / 180.0);
            double dx = ((double)lon2 - lon1) * METERS_PER_MICRODEGREE * cosLat;
            double dy = ((double)lat2 - lat1) * METERS_PER_MICRODEGREE;
            return (int)Math.Round(Math.Sqrt(dx * dx + dy * dy));
        }

        /// <summary>
        /// Position of the point's projection on the piece from (x1, y1) to (x2, y2), 0 at its start, 1 at its end.
        /// </summary>
        internal static double projectionRatio(int px, int py, int x1, int y1, int x2, int y2)
        {
            double dx = (double)x2 - x1;
            double dy = (double)y2 - y1;
            double sqrLength = dx * dx + dy * dy;
            if (sqrLength == 0)
            {
                return 0;
            }
            return Math.Clamp((((double)px - x1) * dx + ((double)py - y1) * dy) / sqrLength, 0, 1);
        }

        /// <summary>
        /// Squared distance from the point to the piece from (x1, y1) to (x2, y2), at most int.MaxValue.
        /// </summary>
        public static int pointToLineSqrDistance(int px, int py, int x1, int y1, int x2, int y2)
        {
            double ratio = projectionRatio(px, py, x1, y1, x2, y2);
            double ex = px - (x1 + ratio * ((double)x2 - x1));
            double ey = py - (y1 + ratio * ((double)y2 - y1));
            return (int)Math.Min(Math.Round(ex * ex + ey * ey), int.MaxValue);
        }

        public static long pointToPointSqrDistance(int x1, int y1, int x2, int y2)
        {
            long dx = (long)x2 - x1;
            long dy = (long)y2 - y1;
            return dx * dx + dy * dy;
        }

        public static int pointToPointDistance(int x1, int y1, int x2, int y2)
        {
            return (int)Math.Round(Math.Sqrt(pointToPointSqrDistance(x1, y1, x2, y2)));
        }

        /// <summary>
        /// Direction from the first point to the second, degrees 0..359 clockwise from north (+y).
        /// </summary>
        public static int calculateAzimuth(int x1, int y1, int x2, int y2)
        {
            int azimuth = (int)Math.Round(Math.Atan2((double)x2 - x1, (double)y2 - y1) * 180.0 / Math.PI);
            return (azimuth + 360) % 360;
        }

        /// <summary>
        /// The smaller angle between two directions, 0..180.
        /// </summary>
        public static int absAngleDiff(int a, int b)
        {
            int diff = angleDiff(a, b);
            return diff > 180 ? 360 - diff : diff;
        }

        /// <summary>
        /// The turn from direction a to direction b, clockwise: (b - a) mod 360.
        /// </summary>
        public static int angleDiff(int a, int b)
        {
            return ((b - a) % 360 + 360) % 360;
        }
    }
}

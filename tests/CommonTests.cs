/*
 * Checks the shared geometry helpers against hand-worked numbers. It covers the metre projection
 * about an origin and back, azimuths, angle differences, squared and plain distances, and placing
 * points on a three-point corner segment. The tests share no state: corner() builds a new segment
 * each time it is called.
 */
using selnovia.common.repository;
using selnovia.common.util;
using Xunit;

namespace selnovia.tests
{
    public class CommonTests
    {
        [Theory]
        [InlineData(47500000, 19050000, 0, 0)]
        [InlineData(47508993, 19050000, 0, 1000)]
        [InlineData(47491007, 19036688, -1000, -1000)]
        public void projectionAboutTheOriginGoesThereAndBack(int lat, int lon, int x, int y)
        {
            // x grows east and y north of the origin. The second row puts 8993 lat units north at
            // y 1000, and the trip back to geo may miss by up to 5 lat or 8 lon units.
            TopologyUtil topoUtil = new TopologyUtil(47500000, 19050000);
            int[] xy = new int[2];
            topoUtil.projectGeoToMeters(lat, lon, xy);
            Assert.Equal(new int[] { x, y }, xy);
            int[] latLon = new int[2];
            topoUtil.projectMetersToGeo(xy[0], xy[1], latLon);
            Assert.InRange(latLon[0] - lat, -5, 5);
            Assert.InRange(latLon[1] - lon, -8, 8);
        }

        [Theory]
        [InlineData(0, 10, 0)]
        [InlineData(10, 0, 90)]
        [InlineData(0, -10, 180)]
        [InlineData(-10, 10, 315)]
        public void azimuthIsClockwiseFromNorth(int x, int y, int azimuth)
        {
            // Measured from (0,0) to (x,y), so (10,0) due east gives 90 and (-10,10) to the
            // north-west gives 315.
            Assert.Equal(azimuth, GeomUtils.calculateAzimuth(0, 0, x, y));
        }

        [Theory]
        [InlineData(350, 10, 20, 20)]
        [InlineData(10, 350, 340, 20)]
        [InlineData(0, 180, 180, 180)]
        [InlineData(90, 90, 0, 0)]
        public void angleDifferencesTurnClockwiseAndTakeTheSmallerAngle(int a, int b, int turn, int smaller)
        {
            // angleDiff is the clockwise turn from a to b, so going from 10 to 350 gives 340,
            // while absAngleDiff takes the smaller side, 20.
            Assert.Equal(turn, GeomUtils.angleDiff(a, b));
            Assert.Equal(smaller, GeomUtils.absAngleDiff(a, b));
        }

        [Fact]
        public void distancesMeasureToThePieceEndsAndDoNotOverflow()
        {
            // The point of the piece (3,4)-(6,8) nearest the origin is its end (3,4), giving 25,
            // even though the extended line passes through the origin.
            Assert.Equal(25, GeomUtils.pointToLineSqrDistance(0, 0, 3, 4, 6, 8));
            Assert.Equal(4, GeomUtils.pointToLineSqrDistance(5, 2, 0, 0, 10, 0));
            // 10^10 does not fit in an int, so the squared line distance comes back as
            // int.MaxValue, while the point-to-point version returns it as a long. sqrt(99) comes
            // back as 9, not 10.
            Assert.Equal(int.MaxValue, GeomUtils.pointToLineSqrDistance(0, 0, 100000, 0, 100000, 10));
            Assert.Equal(10000000000L, GeomUtils.pointToPointSqrDistance(0, 0, 100000, 0));
            Assert.Equal(5, GeomUtils.pointToPointDistance(0, 0, 3, 4));
            Assert.Equal(9, MathUtil.sqrt(99));
            Assert.Equal(1112, GeomUtils.getApproxDistanceMeters(47500000, 19050000, 47510000, 19050000));
        }

        private static Segment corner()
        {
            Segment segment = new Segment();
            segment.m_nPoints = 3;
            segment.m_xPoints = new int[] { 0, 0, 100 };
            segment.m_yPoints = new int[] { 0, 100, 100 };
            return segment;
        }

        [Theory]
        [InlineData(true, 150)]
        [InlineData(false, 50)]
        public void projectionOntoALinkMeasuresFromItsStartInTheDirectionOfTravel(bool isForward, int distance)
        {
            int[] result = new int[3];
            // (50,110) drops onto the second piece at (50,100). Going forward that is 100 + 50 =
            // 150 from the start; going backward it is 50 from the (100,100) end. Both overloads
            // must agree.
            TopologyUtil.projectPointOntoLink(50, 110, corner(), 1, isForward, result);
            Assert.Equal(new int[] { 50, 100, distance }, result);
            result = new int[3];
            TopologyUtil.projectPointOntoLink(50, 110, corner(), isForward, result);
            Assert.Equal(new int[] { 50, 100, distance }, result);
        }

        [Theory]
        [InlineData(true, 150, 50, 100)]
        [InlineData(false, 150, 0, 50)]
        [InlineData(true, 500, 100, 100)]
        [InlineData(false, 500, 0, 0)]
        [InlineData(true, -20, 0, 0)]
        public void positionFromLinkDistanceIsClampedToTheLink(bool isForward, int distance, int x, int y)
        {
            // The corner is 200 long, so 150 backward lands at (0,50). Distances of 500 or -20
            // clamp to the end or the start of the direction travelled.
            Assert.Equal(new int[] { x, y }, TopologyUtil.getPositionFromLinkDistance(corner(), isForward, distance));
        }
    }
}

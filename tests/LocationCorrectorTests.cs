/*
 * Feeds a LocationCorrector one fix a second through Drive and checks the status and the LCResult
 * fields it reports. The tests cover matching along the route, rejecting poor fixes, predicting
 * over lost fixes, reporting off-route and out-of-corridor positions, pedestrian on-road handling,
 * cancel, reroute and reset, and the candidate dump. Each new Drive cancels any route left in the
 * corrector's static state and starts the sample route again. That is why a test that writes drive
 * = new Drive() part-way through starts over from the origin.
 */
using System.Linq;
using selnovia.common.gps;
using selnovia.common.lc;
using selnovia.lc;
using Xunit;

namespace selnovia.tests
{
    /// <summary>
    /// The corrector driven over the sample map: route 1, 2, -3 (a tunnel), 4 from (0,0) north to (0,400),
    /// east to (400,400), north to (400,1000); one-way side street 5 west from (0,400).
    /// </summary>
    public class LocationCorrectorTests
    {
        [Fact]
        public void initHandsInTheProjectionThatCorrectsTheOutputPacket()
        {
            Drive drive = new Drive();
            drive.driveRoute(37);
            // The fix lies 3 m east of link 1, yet the packet must carry exactly the geo point of
            // (0,52). That point is computed with the drive's own TopologyUtil, the one init
            // received.
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(3, 52, 0, 150));
            int[] latLon = new int[2];
            drive.m_topoUtil.projectMetersToGeo(0, 52, latLon);
            Assert.Equal(latLon, new int[] { drive.m_outPacket.m_lat, drive.m_outPacket.m_lon });
        }

        [Fact]
        public void carFollowsTheRouteThroughItsJunctions()
        {
            Drive drive = new Drive();
            int[] links = { 1, 2, -3, 4 };
            bool[] matched = new bool[4];
            int previousTime = int.MaxValue;
            // Distances run from 22 to 1397 in 15 m steps. Only fixes reported OK are checked, and
            // matched records which of the four legs got at least one such fix.
            for (int distance = 22; distance < 1400; distance += 15)
            {
                int[] point = Drive.routePoint(distance);
                if (drive.fix(point[0], point[1], point[2], 150) == LCStatus.OUTPUT_LC_OK)
                {
                    matched[point[3]] = true;
                    Assert.Equal(links[point[3]], drive.m_result.m_linkID);
                    Assert.Equal(new int[] { point[0], point[1] }, new int[] { drive.m_result.m_xPosition, drive.m_result.m_yPosition });
                    Assert.Equal(point[2], drive.m_result.m_heading);
                    // The first three legs are 400 long, so at distance 427 the car is 27 m along
                    // link 2. The route totals 1400 and ends at (400,1000).
                    Assert.Equal(distance - point[3] * 400, drive.m_result.m_distanceOnLink);
                    Assert.Equal(1400 - distance, drive.m_result.m_distanceToDestination);
                    // previousTime starts at int.MaxValue, so the first match passes. After that,
                    // the time may stay level but must never rise.
                    Assert.True(drive.m_result.m_timeToDestination <= previousTime);
                    previousTime = drive.m_result.m_timeToDestination;
                }
            }
            Assert.All(matched, Assert.True);
        }

        [Fact]
        public void unusableFixesArePredictedOverAndAStoppedCarHoldsItsPosition()
        {
            Drive drive = new Drive();
            drive.driveRoute(52);
            // Each rejected fix still lies on link 1, 15 m on. Accuracy 52 or only 4 satellites
            // gets NO_UPDATE, and the good fix after each is matched again.
            Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.fix(0, 67, 0, 150, accuracy: 52));
            Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.fix(0, 82, 0, 150, satellites: 4));
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(0, 97, 0, 150));
            // A heading of 90 across a road that runs north gets NO_UPDATE as well.
            Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.fix(0, 112, 90, 150));
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(0, 127, 0, 150));
            // Speed falling straight from 150 to 50 is rejected, while falling through 100 to 50
            // on the next fixes is accepted.
            Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.fix(0, 142, 0, 50));
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(0, 152, 0, 100));
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(0, 157, 0, 50));
            // With velocity 0, fixes at y 159 and then 157, 1 m off the road, leave the result at
            // y 157 on link 1 with velocity 0.
            for (int y = 159; y > 155; y -= 2)
            {
                Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(1, y, 0, 0));
                Assert.Equal(new int[] { 1, 157, 0 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_yPosition, drive.m_result.m_velocity });
            }
        }

        [Fact]
        public void lostFixesAdvanceAlongTheRouteWaitAtJunctionsAndStopAtTheTunnelEnd()
        {
            Drive drive = new Drive();
            // Driving to 352 leaves the car 48 m short of the junction at (0,400). Each of the
            // three lost statuses then moves the prediction 15 m: to 367, 382 and 397.
            drive.driveRoute(352);
            int[] statuses = { GPSStatus.GPS_NONE, GPSStatus.GPS_DELAY, GPSStatus.GPS_NO_UPDATE };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost(statuses[i]));
                Assert.Equal(new int[] { 1, 0, 367 + 15 * i }, new int[] { drive.m_result.m_linkID, drive.m_result.m_xPosition, drive.m_result.m_yPosition });
            }
            // At 397 the prediction halts for two lost fixes with velocity 0 instead of crossing
            // the junction.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost());
                Assert.Equal(new int[] { 1, 397, 0 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_yPosition, drive.m_result.m_velocity });
            }
            // The next lost fix resumes on link 2, 42 m east of the junction, at 150 again.
            Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost());
            Assert.Equal(new int[] { 2, 42, 400, 150 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_xPosition, drive.m_result.m_yPosition, drive.m_result.m_velocity });

            drive = new Drive();
            // From 1012 the car is at y 612 on tunnel link -3. Lost fixes step 627, 642 and so on,
            // reaching 792 at i = 11 and holding there through i = 13; the last four fixes sit at
            // y 800, the tunnel end, with velocity 0.
            drive.driveRoute(1012);
            for (int i = 0; i < 18; i++)
            {
                Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost());
                Assert.Equal(-3, drive.m_result.m_linkID);
                Assert.Equal(i < 14 ? System.Math.Min(627 + 15 * i, 792) : 800, drive.m_result.m_yPosition);
            }
            Assert.Equal(new int[] { 400, 800, 0 }, new int[] { drive.m_result.m_xPosition, drive.m_result.m_yPosition, drive.m_result.m_velocity });
        }

        [Fact]
        public void leavingTheRouteOrTheRoadsIsReportedWithTheWayBackToTheCorridor()
        {
            Drive drive = new Drive();
            drive.driveRoute(367);
            // The fixes veer west before the junction. At (-20,401) the car is on side street 5,
            // 20 m from the corridor, with heading 90 back towards it and route segment 1 closest.
            drive.fix(1, 385, 330, 150);
            drive.fix(-5, 398, 300, 150);
            Assert.Equal(LCStatus.OUTPUT_LC_OUTOFCORRIDOR, drive.fix(-20, 401, 270, 150));
            Assert.Equal(new int[] { 5, -20, 400, 20, 90, 1 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_xPosition, drive.m_result.m_yPosition,
                    drive.m_result.m_distanceToCorridor, drive.m_result.m_headingToCorridor, drive.m_result.m_closestRouteSegID });

            drive = new Drive();
            drive.driveRoute(52);
            // A fix 80 m east of link 1 gives OFFROUTE with link ID 0, and one 300 m east gives
            // OUTOFCORRIDOR. The way back, 94 then 304 m at 302 and 279, points north of due west.
            Assert.Equal(LCStatus.OUTPUT_LC_OFFROUTE, drive.fix(80, 67, 0, 150));
            Assert.Equal(new int[] { 0, 94, 302, 1 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_distanceToCorridor, drive.m_result.m_headingToCorridor, drive.m_result.m_closestRouteSegID });
            Assert.Equal(LCStatus.OUTPUT_LC_OUTOFCORRIDOR, drive.fix(300, 82, 0, 150));
            Assert.Equal(new int[] { 0, 304, 279, 1 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_distanceToCorridor, drive.m_result.m_headingToCorridor, drive.m_result.m_closestRouteSegID });

            // after the road is lost, the candidates are found afresh: the side street east of the second junction
            drive = new Drive();
            drive.driveRoute(772);
            Assert.Equal(LCStatus.OUTPUT_LC_OFFROUTE, drive.fix(387, 320, 90, 150));
            Assert.Equal(LCStatus.OUTPUT_LC_OUTOFCORRIDOR, drive.fix(432, 335, 90, 150));
            // The position is placed on link 6 at y 400, even though the fix lies 65 m south of
            // it.
            Assert.Equal(new int[] { 6, 432, 400 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_xPosition, drive.m_result.m_yPosition });
        }

        [Fact]
        public void pedestrianIsAttachedNearTheRoadAndStaysOnTheSideTowardsTheDestination()
        {
            Drive drive = new Drive(isPedestrian: true);
            // Each row holds x, y, heading and whether the walker is expected on the road. The
            // road is link 1 along x 0, and the reported y always equals the fix's y.
            int[][] fixes = { new int[] { 5, 100, 0, 1 }, new int[] { 25, 103, 0, 0 }, new int[] { 21, 105, 0, 0 }, new int[] { 5, 105, 180, 1 }, new int[] { 6, 103, 180, 1 } };
            foreach (int[] fix in fixes)
            {
                Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(fix[0], fix[1], fix[2], 15));
                Assert.Equal(new int[] { 1, fix[1], fix[3] }, new int[] { drive.m_result.m_linkID, drive.m_result.m_yPosition, drive.m_result.m_pedIsOnRoad ? 1 : 0 });
            }
            // A lost fix does not move the walker: it stays at y 103 with velocity 0.
            Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost());
            Assert.Equal(new int[] { 1, 103, 0 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_yPosition, drive.m_result.m_velocity });
        }

        [Fact]
        public void pedestrianNearAJunctionIsAttachedFromFurtherAway()
        {
            // Close to the junction at (0,400), a walker 25 m west of the road still counts as on
            // it; at y 200 the same offset does not.
            Drive drive = new Drive(isPedestrian: true);
            drive.fix(-5, 380, 0, 15);
            drive.fix(-25, 384, 0, 15);
            Assert.True(drive.m_result.m_pedIsOnRoad);
            drive.fix(-25, 200, 180, 15);
            Assert.False(drive.m_result.m_pedIsOnRoad);
        }

        [Fact]
        public void cancelledRouteAnswersErrorUntilARerouteStartsMatchingAnew()
        {
            Drive drive = new Drive();
            drive.driveRoute(52);
            drive.m_corrector.cancelRoute();
            // Once the route is cancelled, fixes get ERROR until initRoute is called again.
            Assert.Equal(LCStatus.OUTPUT_LC_ERROR, drive.fix(0, 67, 0, 150));
            drive.m_corrector.initRoute(0, 0, 100, 100, 100, true, false);
            // The first fix after the new route goes unchecked. By the second, the car is matched
            // at y 97 with 1400 - 97 = 1303 m left.
            drive.fix(0, 82, 0, 150);
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(0, 97, 0, 150));
            Assert.Equal(new int[] { 1, 97, 1303 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_yPosition, drive.m_result.m_distanceToDestination });
        }

        [Fact]
        public void diffCorrectionPullsLaterFixesByTheSmoothedOffset()
        {
            Drive drive = new Drive(isPedestrian: true);
            // Correction is switched on at y 110. The walker, 22 m from the road, counts as on it
            // only from y 114, two fixes later.
            for (int y = 100; y < 140; y += 2)
            {
                if (y == 110)
                {
                    drive.m_corrector.UseDiffCorrection(true);
                }
                Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(22, y, 0, 15));
                Assert.Equal(y > 112, drive.m_result.m_pedIsOnRoad);
            }
        }

        [Fact]
        public void predictionGivesUpAfterTwentyLostFixes()
        {
            Drive drive = new Drive();
            drive.driveRoute(52);
            // Twenty lost fixes still give NO_UPDATE; the twenty-first gives MOTION_PREDICTION.
            for (int i = 0; i < 20; i++)
            {
                Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost());
            }
            Assert.Equal(LCStatus.OUTPUT_LC_MOTION_PREDICTION, drive.lost());
        }

        [Fact]
        public void candidatesHoldTheMatchedLinkAndItsSuccessorsAndAreDumped()
        {
            Drive drive = new Drive();
            drive.driveRoute(382);
            // At 382, 18 m before the junction, the roots are link 1 and its reverse -1. The
            // candidate links are the next ones on, 2 on the route and side street 5; null slots
            // are skipped.
            Assert.Equal(new int[] { 1, -1 }, drive.m_corrector.getCandidateRoots().Where(c => c != null).Select(c => c.m_link.m_linkID).ToArray());
            Assert.Equal(new int[] { 2, 5 }, drive.m_corrector.getCandidateLinks().Where(c => c != null).Select(c => c.m_link.m_linkID).ToArray());
            System.IO.StringWriter output = new System.IO.StringWriter();
            System.IO.TextWriter console = System.Console.Out;
            // dumpCandidates writes to Console and takes no corrector. Its output is captured
            // here, and Console.Out is restored in finally even if the call throws.
            System.Console.SetOut(output);
            try
            {
                LCRepository.dumpCandidates("near the junction");
            }
            finally
            {
                System.Console.SetOut(console);
            }
            // The last element is empty because the dump ends with a newline.
            Assert.Equal(new string[] { "near the junction", "root 1(10000 ROUTE)", "root -1(3000)", "link 2(5801 ROUTE)", "link 5(3801)", "" },
                    output.ToString().Split(System.Environment.NewLine));
        }

        [Fact]
        public void resetForgetsTheHistoryAndTheNextFixesReacquireTheRoute()
        {
            Drive drive = new Drive();
            drive.driveRoute(82);
            // After resetGPSdata and one lost fix, the very next good fix, at y 112, is matched OK
            // on link 1. Driving on to 697 then ends OK on link 2 at x 297.
            drive.m_corrector.resetGPSdata();
            drive.lost();
            Assert.Equal(LCStatus.OUTPUT_LC_OK, drive.fix(0, 112, 0, 150));
            Assert.Equal(new int[] { 1, 112 }, new int[] { drive.m_result.m_linkID, drive.m_result.m_yPosition });
            for (int distance = 127; distance < 700; distance += 15)
            {
                int[] point = Drive.routePoint(distance);
                drive.fix(point[0], point[1], point[2], 150);
            }
            Assert.Equal(new int[] { LCStatus.OUTPUT_LC_OK, 2, 297 }, new int[] { drive.m_result.m_status, drive.m_result.m_linkID, drive.m_result.m_xPosition });
        }

        [Fact]
        public void predictionStopsAtTheDestinationAndHoldsThere()
        {
            // A null map makes Drive load sample.map. The inline map's route is link 1 alone, with
            // its destination at y 400.
            string[][] maps = { null, new string[] { "origin 47500000 19050000", "segment 1 3 t 0 0 0 400", "route 1" } };
            int[] driveTo = { 1367, 352 };
            int[] destinationY = { 1000, 400 };
            for (int map = 0; map < 2; map++)
            {
                Drive drive = new Drive(map: maps[map]);
                drive.driveRoute(driveTo[map]);
                // The drives stop at y 967 and y 352, 33 and 48 m before their destinations.
                // Fifteen lost fixes must never move back or past the destination, and must end
                // exactly on it.
                int y = drive.m_result.m_yPosition;
                for (int i = 0; i < 15; i++)
                {
                    Assert.Equal(LCStatus.OUTPUT_LC_NO_UPDATE, drive.lost());
                    Assert.InRange(drive.m_result.m_yPosition, y, destinationY[map]);
                    y = drive.m_result.m_yPosition;
                }
                Assert.Equal(destinationY[map], y);
            }
        }
    }
}

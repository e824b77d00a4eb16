/*
 * Map-matches a stream of GPS packets onto the links of a route held in a repository and returns a
 * corrected position for each packet. filter is the per-packet entry point: filterGPS cleans and
 * validates the packet, then a valid fix goes through doLClogicForValidGPS, which grows a graph of
 * CandidateLink objects around the fix, scores them, picks a winner and applies junction, off-road
 * and corridor rules. A missing or rejected fix goes through motion prediction along the previous
 * winner's successors instead. init must run before initRoute, and initRoute before filter returns
 * anything but OUTPUT_LC_ERROR. Most shared state lives in static LCRepository fields; this
 * instance keeps the winners, the previous result and a smoothed X/Y offset between raw and
 * matched positions.
 */
using System;
using System.Text;
using selnovia.common.gps;
using selnovia.common.lc;
using selnovia.common.repository;
using selnovia.common.util;

namespace selnovia.lc
{
	// In-process instance of WinnerPath Location Corrector
	public class LocationCorrector : ILocationCorrector
	{
		/// <summary>
		/// Set to the m_time of the GPS packet behind m_prevResult at the end of each full filter
		/// pass, and back to -1 by cancelRoute; within this class it is only assigned.
		/// </summary>
		private int m_prevResultCreationTime = -1;
		
		// Maximum limit for correcting GPS point to match to base map.
		private const int MAX_CORRECTION = 105;
		// Value for heading if heading is not valid
		private const int HEADING_NOT_VALID = int.MinValue;
		//  Max number of segments close to GPS to use when resetting
		private const int MAX_NUM_OF_CLOSEST_SEGS_TO_GPS_TO_USE_AFTER_RESET = 5;
		// minimum validation probability
		private const int MIN_VALID_PROBABILITY = 1000;
		// maximum value of m_lastReliableVelocity to delay motion prediction when passing connecting link of junctions
		private const int MAX_VELOCITY_TO_DELAY_MOTION_PREDICTION_IN_JUNCTION = 100;

		// candidate link with highest probability
		private CandidateLink m_winnerCandidate;
		// candidate link with highest probability, used for route persistency (this is needed if there are somewhat parallel 
		// links and in the middle, the navigation can jump to the wrong link and realize correct later)
		private CandidateLink m_secondaryWinnerCandidate;
		// previously selected winner candidate used when creating new winner candidate (i.e. for a new gps point)
		private CandidateLink m_prevWinnerCandidate;
		// used for calculating the X and Y differences between new result and old result.
		private LCResult m_prevResult = null;
		// work variables
		private Link m_workLink = null;
		/// <summary>
		/// Scratch segment filled by repository calls in isOutOfCorridor,
		/// shouldCountJunctionInMotionPredict and findClosestPointOnRoute; its contents are only
		/// meaningful until the next fill.
		/// </summary>
		private Segment m_workSegment = null;
		// used to invalidate candidate after each cycle
		private int m_cycleCount = 0;
		// flag indicating if navigation is on or
		private bool m_haveEnoughData = true;
		/// <summary>
		/// Set by initRoute and cleared by cancelRoute. While false, filter still cleans the packet
		/// and updates the reliable heading and velocity, but returns OUTPUT_LC_ERROR without
		/// matching.
		/// </summary>
		private bool m_isNavigationOn = false;
		/// <summary>
		/// Raw segment ID (m_rID) of the last winner. reset compares the repository's last segment
		/// ID with this value plus 50 before it rebuilds candidates on a partial route.
		/// </summary>
		private int m_lastKnownSegment = 0;
		// X difference used to keep syncing good.
		private int m_xDiff = 0;
		// Y difference used to keep syncing good.
		private int m_yDiff = 0;
		// new X difference
		private int newxDiff;
		// new Y difference
		private int newyDiff;
		/// <summary>
		/// Buffer for the projected raw GPS point used by calcDiff; cancelRoute sets it to null and
		/// initRoute creates a new one.
		/// </summary>
		private int[] m_projectedGPSPoint1 = new int[2];
		private System.Text.StringBuilder m_gpsLogBuffer = new StringBuilder( 80 );

		/// <summary>
		/// Initializes the Location Corrector engine
		/// NOTE: Native: LcInitialize
		/// </summary>
		/// <param name="repository">reference to data repository</param>
		/// <param name="topoUtil">reference to topology utilities</param>
		public virtual void  init( IRepository repository, TopologyUtil topoUtil )
		{
			// LCRepository fields are reached through the type name, so they are static and every
			// LocationCorrector in the process shares this repository, clip object and topology
			// helper.
			LCRepository.m_repository = repository;

			// One clip object is created here and reused by every findSegments query in reset and
			// findClosestSegmentOnRoute, so those queries overwrite each other's m_obj and m_flags
			// results.
			LCRepository.m_clip = LCRepository.m_repository.createClipData();
			LCRepository.m_topoUtil = topoUtil;
		}


		/// <summary>
		/// Initializes routhe information
		/// NOTE: Native: LcIntiailzeRouteInformation
		/// </summary>
		/// <param name="originGPSLat">origin GPS latitude</param>
		/// <param name="originGPSLon">origin GPS longitude</param>
		/// <param name="corridorRadius">radius of corridor around the route</param>
		/// <param name="originRadius">origin radius</param>
		/// <param name="destinationRadius">destination radius</param>
		/// <param name="isReroute">is reroute</param>
		public virtual void  initRoute( int originGPSLat, int originGPSLon, int corridorRadius, int originRadius, int destinationRadius, bool isReroute, bool isPedestrian )
		{
			// Starting a route while one is active first runs cancelRoute, so candidate state from
			// the old route is cleared under the repository lock before new state is built.
			if (m_isNavigationOn)
				cancelRoute();
			
			// cancelRoute sets these work objects to null, so they are recreated here before any
			// filter call can use them.
			m_workLink = new Link();
			m_workSegment = new Segment();
			m_projectedGPSPoint1 = new int[2];
			
			LCRepository.init();
			LCRepository.initMode(isPedestrian);
			LCRepository.m_corridorRadius = corridorRadius;
			LCRepository.m_originRadius = originRadius;
			LCRepository.m_destinationRadius = destinationRadius;
			// Either coordinate equal to the int.MinValue sentinel, or a reroute, turns
			// start-of-route detection off; otherwise the origin fix is projected to metres for
			// detectStartOfRoute to compare against.
			if (originGPSLat == HEADING_NOT_VALID || originGPSLon == HEADING_NOT_VALID || isReroute)
				LCRepository.m_isStartOfRoute = false;
			else
			{
				LCRepository.m_isStartOfRoute = true;
				// A projection failure is swallowed, leaving m_originGPSPoint with whatever it
				// already held while start-of-route detection stays on.
				try
				{
					LCRepository.m_topoUtil.projectGeoToMeters(originGPSLat, originGPSLon, LCRepository.m_originGPSPoint);
				}
				catch (System.Exception )
				{
				}
			}
			
			// Nulling these makes isOutOfCorridor look the origin and destination positions up
			// again from the repository the next time it needs them.
			LCRepository.m_originPoint = null;
			LCRepository.m_destinationPoint = null;
			
			resetDiff();
			
			m_isNavigationOn = true;
		}
		

		/// <summary>
		/// Cancels the current route
		/// NOTE: Native: LcStopRoute
		/// </summary>
		public virtual void  cancelRoute()
		{
			// Held on the shared repository object while the route and candidate state is torn
			// down, so other code locking the same object does not see a half-cleared state.
			lock( LCRepository.m_repository )
			{
				m_isNavigationOn = false;
				
				LCRepository.stopRoute();
				
				m_prevWinnerCandidate = null;
				m_projectedGPSPoint1 = null;
				m_secondaryWinnerCandidate = null;
				m_winnerCandidate = null;
				m_workLink = null;
				m_workSegment = null;
				
				m_lastKnownSegment = 0;
				if (m_prevResult != null)
				{
					// Marking the previous result as an error stops both the stopped-vehicle hold
					// in filter and the pedestrian hold in predictNextPosition from reusing it.
					m_prevResult.m_status = LCStatus.OUTPUT_LC_ERROR;
				}
				m_prevResultCreationTime = -1;
				resetDiff();
			}
		}


		/// <summary>
		/// Calculates X and Y differences used for syncing GPS output with map rendering.
		/// NOTE: Native: calcDiff
		/// </summary>
		/// <param name="lres">Location Corrector result</param>
		private void calcDiff( LCResult lres )
		{
			// When diff correction is off, m_xDiff and m_yDiff keep their current values rather
			// than being zeroed.
			if (!LCRepository.m_useDiffCorrection)
				return ;
			
			try
			{
				// The raw (uncorrected) GPS fix is projected so the offset compares the raw fix
				// with the matched output position; a projection failure leaves the previous
				// buffer contents in place.
				LCRepository.m_topoUtil.projectGeoToMeters(LCRepository.m_lcGpsPacket.m_lat, LCRepository.m_lcGpsPacket.m_lon, m_projectedGPSPoint1);
			}
			catch (System.Exception )
			{
			}
			
			newxDiff = m_projectedGPSPoint1[0] - lres.m_xPosition;
			newyDiff = m_projectedGPSPoint1[1] - lres.m_yPosition;
			// Exponential smoothing with weight 1/8 on the new sample and truncating integer
			// division: with m_xDiff 0 and two samples of 80, the offset becomes 10, then (70 +
			// 80) / 8 = 18.
			m_xDiff = (7 * m_xDiff + newxDiff) / 8;
			m_yDiff = (7 * m_yDiff + newyDiff) / 8;

			// An offset beyond 105 in either axis and either direction drops both axes back to 0
			// rather than clamping them.
			if (m_xDiff > MAX_CORRECTION || m_yDiff > MAX_CORRECTION || m_xDiff < - MAX_CORRECTION || m_yDiff < - MAX_CORRECTION)
				resetDiff();
		}
		

		/// <summary>
		/// Resets X and Y differences
		/// NOTE: Native: resetDiff
		/// </summary>
		private void  resetDiff()
		{
			m_xDiff = 0;
			m_yDiff = 0;
		}
		

		/// <summary>
		/// Adds to the passed X and Y coordinate the X and Y diffferences
		/// </summary>
		/// <param name="xy">X and Y coordiante positions (this is in/out parameter)</param>
		private void  addDiff( int[] xy )
		{
			
			// Subtracts the smoothed offset from a raw projected point, moving it toward where
			// earlier fixes were matched; performProjection applies it to each new fix.
			if (LCRepository.m_useDiffCorrection)
			{
				xy[0] -= m_xDiff;
				xy[1] -= m_yDiff;
			}
		}
		

		/// <summary>
		/// Sets flag indicating use X and Y differences upon output.
		/// </summary>
		/// <param name="useDiffCorrection">flag if use diff correction</param>
		public virtual void  UseDiffCorrection( bool useDiffCorrection )
		{
			LCRepository.m_useDiffCorrection = useDiffCorrection;
		}


		/// <summary>
		/// This function will calculate the speed of the device between two GPS packets
		/// NOTE: Native: calcSpeedBetweenTwoPackets
		/// </summary>
		/// <param name="gps1">the GPS of the first location</param>
		/// <param name="gps2">the GPS of the second location</param>
		/// <returns>the speed in mm per sec!!!</returns>
		private int calcSpeedBetweenTwoPackets( GPSPacket gps1, GPSPacket gps2 )
		{
			int result = 0;
			
			
			// A negative distance from GeomUtils, or a non-positive time gap, leaves the result at
			// 0.
			int dist = GeomUtils.getApproxDistanceMeters(gps1.m_lat, gps1.m_lon, gps2.m_lat, gps2.m_lon);
			if (dist >= 0)
			{
				// The creation times are differenced before the cast to int, so the gap is in the
				// creationTime unit (used as milliseconds here).
				int dTimeMili = (int) (gps2.m_creationTime - gps1.m_creationTime);
				if (dTimeMili > 0)
				{
					// The value is ten times metres per second: 20 m over 1000 ms gives 20 * 10 *
					// 1000 / 1000 = 200. The velocity checks and the travelled-distance formulas
					// in this class work in this unit.
					result = (dist * 10 * 1000) / dTimeMili;
				}
			}
			return result;
		}
		

		/// <summary>
		/// NOTE: Native: filterGPS
		/// </summary>
		/// <param name="newGPSPacket">the new GPS packet for comparison</param>
		private void  filterGPS( GPSPacket newGPSPacket )
		{
			// NONE and DELAY packets count as null packets; predictNextPosition stops predicting
			// once this streak exceeds MAX_CONSECUTIVE_NULL_PACKETS, and any other status ends the
			// streak.
			if (newGPSPacket.m_status == GPSStatus.GPS_NONE || newGPSPacket.m_status == GPSStatus.GPS_DELAY)
				LCRepository.m_numConsecutiveNullPackets++;
			else
				LCRepository.m_numConsecutiveNullPackets = 0;
			
			//check data validity
			
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID)
			{
				// A satellite count of 0 is not treated as too few; only a positive count below
				// GPS_MIN_VALID_SAT_NUM, or an accuracy radius above GPS_MAX_VALID_ERROR_RADIUS,
				// demotes the packet to GPS_INVALIDE.
				if (newGPSPacket.m_posAccuracy > LCRepository.GPS_MAX_VALID_ERROR_RADIUS || (newGPSPacket.m_numberOfSatellites > 0 && newGPSPacket.m_numberOfSatellites < LCRepository.GPS_MIN_VALID_SAT_NUM))
					newGPSPacket.m_status = GPSStatus.GPS_INVALIDE;
			}
			
			//
			//  NOTE: Need to check this logic for INVALID velocity, as it might not be true
			//   to be considered jumping upon INVALID velocity as all 3 devices have that problem
			//    and should still consider valid even if they have big jumps. Currently I avoid
			//     INVALID velocity.
			//
			if (newGPSPacket.m_velocity > LCRepository.GPS_MAX_VALID_SPEED && newGPSPacket.m_status == GPSStatus.GPS_VALID)
			{
				// An implausibly high reported speed is replaced: by the speed derived from the
				// previous valid fix, by that speed if it is itself under the limit when the
				// previous fix was invalid, or by 0 when there is no usable previous fix.
				if (LCRepository.m_prevGpsPacket.m_status == GPSStatus.GPS_VALID)
				{
					newGPSPacket.m_velocity = calcSpeedBetweenTwoPackets(LCRepository.m_prevGpsPacket, newGPSPacket);
				}
				else if (LCRepository.m_prevGpsPacket.m_status != GPSStatus.GPS_NONE && LCRepository.m_prevGpsPacket.m_status != GPSStatus.GPS_DELAY)
				{
					int calcSpeed = calcSpeedBetweenTwoPackets(LCRepository.m_prevGpsPacket, newGPSPacket);
					if (calcSpeed > LCRepository.GPS_MAX_VALID_SPEED)
						calcSpeed = 0;
					newGPSPacket.m_velocity = calcSpeed;
				}
				else
				{
					newGPSPacket.m_velocity = 0;
				}
			}
			
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID && LCRepository.m_prevGpsPacket.m_status == GPSStatus.GPS_VALID && newGPSPacket.m_velocity > 0)
			{
				int prevCalSpeed = calcSpeedBetweenTwoPackets(LCRepository.m_prevGpsPacket, newGPSPacket);
				// A reported speed more than 1.5 times the speed derived from the two positions
				// rejects the fix: reported 300 against derived 150 gives 600 > 450, so the packet
				// becomes GPS_INVALIDE.
				if (prevCalSpeed > 0 && newGPSPacket.m_velocity * 2 > prevCalSpeed * 3)
					newGPSPacket.m_status = GPSStatus.GPS_INVALIDE;
			}
			
			// A negative heading, including the HEADING_NOT_VALID sentinel, forces speed 0 so
			// later steps treat the device as stopped.
			if (newGPSPacket.m_heading < 0)
				newGPSPacket.m_velocity = 0;
			
			// Alternative-source and unavailable fixes are folded into GPS_INVALIDE, so later
			// steps only distinguish valid, invalid, none, delay and no-update.
			if (newGPSPacket.m_status == GPSStatus.GPS_ALTERNATIVE || newGPSPacket.m_status == GPSStatus.GPS_UNAVAILABLE)
				newGPSPacket.m_status = GPSStatus.GPS_INVALIDE;
			
			// Two consecutive valid fixes must also pass the heading-rate and acceleration limits
			// in isCurrentGpsPacketUsable.
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID && LCRepository.m_prevGpsPacket.m_status == GPSStatus.GPS_VALID)
			{
				if (!isCurrentGpsPacketUsable(LCRepository.m_prevGpsPacket, newGPSPacket))
				{
					newGPSPacket.m_status = GPSStatus.GPS_INVALIDE;
				}
			}
			
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID)
			{
				// Stop detection uses hysteresis in hasCarStoppedBySpeed; while stopped, filter
				// replays the previous result instead of matching again.
				bool hasStopped = hasCarStoppedBySpeed(newGPSPacket);
				if (hasStopped)
				{
					LCRepository.m_lastReliableVelocity = 0;
					if (LCRepository.m_lcGpsPacket.m_status == GPSStatus.GPS_VALID || LCRepository.m_lcGpsPacket.m_status == GPSStatus.GPS_NO_UPDATE)
					{
						// Detects a frozen receiver: the fix equals the previous fix with a new
						// timestamp, yet differs from the position behind the last output.
						bool movedSinceLastResult = m_prevResult != null && (newGPSPacket.m_lat != m_prevResult.m_GPSlat || newGPSPacket.m_lon != m_prevResult.m_GPSlon);
						bool gpsRepeated = newGPSPacket.m_lat == LCRepository.m_prevGpsPacket.m_lat && newGPSPacket.m_lon == LCRepository.m_prevGpsPacket.m_lon && newGPSPacket.m_creationTime != LCRepository.m_prevGpsPacket.m_creationTime;
						// Each repeated frozen fix while in stop raises the counter; any other fix
						// restarts it at 1.
						if (LCRepository.m_isInStop && movedSinceLastResult && gpsRepeated)
						{
							LCRepository.m_ignoredStoppedGpsPacketCounter++;
						}
						else
						{
							LCRepository.m_ignoredStoppedGpsPacketCounter = 1;
						}
						
						// After GPS_STOP_DETECTION_BREAK_COUNTER frozen fixes the stop is broken
						// and speed is derived from the last processed and previous fixes instead
						// of the reported value.
						if (LCRepository.m_ignoredStoppedGpsPacketCounter >= LCRepository.GPS_STOP_DETECTION_BREAK_COUNTER)
						{
							LCRepository.m_isInStop = false;
							
							//can't trust speed... calculate speed manually
							newGPSPacket.m_velocity = calcSpeedBetweenTwoPackets(LCRepository.m_lcGpsPacket, LCRepository.m_prevGpsPacket);
							//cap the speed
							if (newGPSPacket.m_velocity > LCRepository.MAX_SPEED_CHANGE_PER_SEC)
								newGPSPacket.m_velocity = LCRepository.MAX_SPEED_CHANGE_PER_SEC;
						}
						else
						{
							LCRepository.m_isInStop = true;
						}
					}
					else
					{
						// When the previous processed packet was neither valid nor a no-update, a
						// slow fix has its heading marked invalid instead of entering stop.
						newGPSPacket.m_heading = HEADING_NOT_VALID;
					}
				}
				else
				{
					LCRepository.m_isInStop = false;
				}
			}
			
			// Only valid and invalid fixes become the reference for the next packet's comparisons;
			// NONE and DELAY packets leave m_prevGpsPacket unchanged.
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID || newGPSPacket.m_status == GPSStatus.GPS_INVALIDE)
			{
				LCRepository.m_prevGpsPacket.fillData(newGPSPacket);
			}
			
			// The time delta must be taken before m_lcGpsPacket is overwritten, because it
			// measures from the previously processed packet to this one.
			LCRepository.m_deltaTime = calculateDeltaTime(LCRepository.m_lcGpsPacket, newGPSPacket);
			LCRepository.m_lcGpsPacket.fillData(newGPSPacket);
		}
		

		/// <summary>
		/// NOTE: Native: LcFilter
		/// </summary>
		/// <param name="newGPSPacket">new GPS packet</param>
		/// <param name="outLCResultGPSPacket">(GPS packet)</param>
		/// <param name="outLCResult">(Location Corrector result)</param>
		/// <returns>error code</returns>
		public virtual int filter( GPSPacket newGPSPacket, GPSPacket outLCResultGPSPacket, LCResult outLCResult )
		{
			// filterGPS may change the packet's status and velocity in place, so the status tests
			// below see the filtered values.
			filterGPS(newGPSPacket);

			// The output GPS packet starts as a copy of a valid input and is later overwritten
			// with the matched position when the result is OK or NO_UPDATE.
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID)
			{
				outLCResultGPSPacket.fillData(newGPSPacket);
			}
			
			// Reliable heading and velocity are updated even while navigation is off, so they are
			// current when a route starts.
			updateReliableHeadingAndVelocity();

			// check if Navigation is set
			if (!m_isNavigationOn)
			{
				outLCResult.m_status = LCStatus.OUTPUT_LC_ERROR;
				return LCStatus.OUTPUT_LC_ERROR;
			}
			
			// Each pass starts optimistic with no winner; later steps clear m_haveEnoughData when
			// the repository cannot supply the links they need.
			m_haveEnoughData = true;
			m_winnerCandidate = null;
			
			// The fix is projected to metres and shifted by the smoothed offset before matching or
			// prediction uses m_projectedGPSPoint.
			performProjection();
			
			if (LCRepository.m_lcGpsPacket.m_status != GPSStatus.GPS_VALID)
			{
				// && binds tighter than ||, so the junction delay is requested for a NO_UPDATE
				// packet only below speed 100, but for NONE and DELAY packets at any speed.
				bool delayMotionPredictionInJunc = LCRepository.m_lcGpsPacket.m_status == GPSStatus.GPS_NO_UPDATE && LCRepository.m_lastReliableVelocity < MAX_VELOCITY_TO_DELAY_MOTION_PREDICTION_IN_JUNCTION || LCRepository.m_lcGpsPacket.m_status == GPSStatus.GPS_NONE || LCRepository.m_lcGpsPacket.m_status == GPSStatus.GPS_DELAY;
				doMotionPrediction(outLCResult, delayMotionPredictionInJunc);
			}
			else
			{
				// While stopped, the previous result is replayed with speed 0 unless it came from
				// prediction, an error, out-of-corridor or a warning, in which case normal
				// matching runs.
				if (LCRepository.m_isInStop && m_prevResult != null && m_prevResult.m_status != LCStatus.OUTPUT_LC_MOTION_PREDICTION && m_prevResult.m_status != LCStatus.OUTPUT_LC_ERROR && m_prevResult.m_status != LCStatus.OUTPUT_LC_OUTOFCORRIDOR && m_prevResult.m_status != LCStatus.OUTPUT_LC_WARNING)
				{
					// This path returns early, so the previous result, winner and creation time
					// are not refreshed while the vehicle stays stopped.
					outLCResult.copy(m_prevResult);
					outLCResult.m_velocity = 0;
					// calcDiff still runs so the offset keeps tracking the raw fix against the
					// held position.
					calcDiff(outLCResult);
					if (newGPSPacket.m_status == GPSStatus.GPS_VALID)
					{
						if (outLCResult.m_status == LCStatus.OUTPUT_LC_OK || outLCResult.m_status == LCStatus.OUTPUT_LC_NO_UPDATE)
						{
							LCRepository.m_topoUtil.projectMetersToGeo(outLCResult.m_xPosition, outLCResult.m_yPosition, LCRepository.m_tmpResult);
							outLCResultGPSPacket.m_lat = LCRepository.m_tmpResult[0];
							outLCResultGPSPacket.m_lon = LCRepository.m_tmpResult[1];
							outLCResultGPSPacket.m_heading = outLCResult.m_heading;
							outLCResultGPSPacket.m_velocity = outLCResult.m_velocity;
						}
					}
					return outLCResult.m_status;
				}
				else
				{
					doLClogicForValidGPS(outLCResult);
				}
			}
			
			// Distance and time to destination, or distance and heading back to the corridor, are
			// derived from the final status and winner.
			calculateExtraInformation(outLCResult);
			
			// copy the previous candidate
			m_prevWinnerCandidate = m_winnerCandidate;
			if (m_winnerCandidate != null)
				m_lastKnownSegment = m_winnerCandidate.m_segment.m_rID;
			
			// create a deep copy of the result from this round for future reference
			if (m_prevResult == null)
				m_prevResult = new LCResult();
			m_prevResult.copy(outLCResult);
			m_prevResultCreationTime = LCRepository.m_lcGpsPacket.m_time;
			
			// The offset is updated after the result is stored so it compares the raw fix with
			// this pass's matched position.
			calcDiff(outLCResult);

			// Only a valid input fix gets a geo position from the matched result; for other inputs
			// the output GPS packet is left as it was.
			if (newGPSPacket.m_status == GPSStatus.GPS_VALID)
			{
				if (outLCResult.m_status == LCStatus.OUTPUT_LC_OK || outLCResult.m_status == LCStatus.OUTPUT_LC_NO_UPDATE)
				{
					LCRepository.m_topoUtil.projectMetersToGeo(outLCResult.m_xPosition, outLCResult.m_yPosition, LCRepository.m_tmpResult);
					outLCResultGPSPacket.m_lat = LCRepository.m_tmpResult[0];
					outLCResultGPSPacket.m_lon = LCRepository.m_tmpResult[1];
					outLCResultGPSPacket.m_heading = outLCResult.m_heading;
					outLCResultGPSPacket.m_velocity = outLCResult.m_velocity;
				}
			}
			
			return outLCResult.m_status;
		}
		

		/// <summary>
		/// NOTE: Native: do_lc_logic_for_valid_gps
		/// </summary>
		private void  doLClogicForValidGPS(LCResult lcResult)
		{
			// The squared error range is recomputed from MAX_ERROR_RANGE on every valid fix.
			determineErrorRange();
			
			detectStartOfRoute();
			
			// Maximum distance expandRoot may walk through links outside the cover radius; speed
			// 200 (20 m/s) allows 20.
			LCRepository.m_maxTravelOutOfCover = LCRepository.m_lcGpsPacket.m_velocity / 10;
			
			// Without a previous winner the candidate graph is rebuilt from the nearest segments;
			// the offset is zeroed and the fix reprojected without it.
			if (m_prevWinnerCandidate == null)
			{
				resetDiff();
				LCRepository.m_topoUtil.projectGeoToMeters(LCRepository.m_lcGpsPacket.m_lat, LCRepository.m_lcGpsPacket.m_lon, LCRepository.m_projectedGPSPoint);
				// reset returns false when nearby data is not yet loaded, which skips matching and
				// yields OUTPUT_LC_WARNING.
				m_haveEnoughData = reset();
			}
			
			if (m_haveEnoughData)
			{
				// Bumping the cycle counter lets expandRoot visit each candidate at most once in
				// this pass.
				m_cycleCount++;
				// Path flags and distances are cleared on every candidate first, so only links
				// reachable from the previous winner are marked below.
				resetWinnerPathFlag();
				
				if (m_prevWinnerCandidate != null)
				{
					m_prevWinnerCandidate.m_isOnWinnerPath = true;
					m_prevWinnerCandidate.m_isOnWinnerRoute = true;
					// Distances are measured from the previous matched point, so the previous
					// winner starts at minus the distance already travelled on it; a successor
					// then gets its length minus that distance.
					m_prevWinnerCandidate.m_distanceFromPrevPosition = - m_prevResult.m_distanceOnLink;
				}
				
				// Expansion may clear m_haveEnoughData when a successor link cannot be loaded,
				// which skips scoring for this pass.
				expandCandidates();
				if (m_haveEnoughData)
				{
					// The order matters: scoring picks a winner, then off-road detection may drop
					// it, junction handling may swap it, and the persistence bonus is updated from
					// the final choice.
					chooseBestPosition();
					
					detectOffRoad();
					
					detectAndHandleJunction();
					
					if (LCRepository.m_isPedestrian)
					{
						checkOppositeDirection();
					}

					updatePathPersistenceBonus();
				}
			}
			
			if (m_haveEnoughData)
			{
				// Out-of-corridor, no winner and a winner on a border link all trigger an
				// entry-link search for guidance back to the route; otherwise the cached entry
				// link is invalidated.
				LCRepository.m_isOutOfCorridor = isOutOfCorridor();
				if (m_winnerCandidate == null || (m_winnerCandidate != null && m_winnerCandidate.m_link.m_isBorder) || LCRepository.m_isOutOfCorridor)
				{
					m_haveEnoughData = calculateEntryLink();
				}
				else
					LCRepository.m_isClosestEntryLinkCalculated = false;
			}
			
			// Status priority: missing data gives a warning, then out-of-corridor, then OK with a
			// winner, and OFFROUTE when the fix matched nothing.
			if (!m_haveEnoughData)
				lcResult.m_status = LCStatus.OUTPUT_LC_WARNING;
			else if (LCRepository.m_isOutOfCorridor)
				lcResult.m_status = LCStatus.OUTPUT_LC_OUTOFCORRIDOR;
			else if (m_winnerCandidate != null)
				lcResult.m_status = LCStatus.OUTPUT_LC_OK;
			else
				lcResult.m_status = LCStatus.OUTPUT_LC_OFFROUTE;
			
			if (m_winnerCandidate != null)
			{
				lcResult.m_linkID = m_winnerCandidate.m_link.m_linkID;
				lcResult.m_heading = m_winnerCandidate.m_winnerAzimuth;
				lcResult.m_isOnCurrentRoute = m_winnerCandidate.m_isOnWinnerRoute;
				
				// The offset-corrected fix is projected onto the winner's line at
				// m_winnerLineIndex; the result holds x, y and the distance along the link in
				// travel direction.
				TopologyUtil.projectPointOntoLink(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], m_winnerCandidate.m_segment, m_winnerCandidate.m_winnerLineIndex, m_winnerCandidate.m_link.m_linkID > 0, LCRepository.m_tmpResult);
				lcResult.m_xPosition = LCRepository.m_tmpResult[0];
				lcResult.m_yPosition = LCRepository.m_tmpResult[1];
				lcResult.m_distanceOnLink = LCRepository.m_tmpResult[2];
				
				lcResult.m_GPSlon = LCRepository.m_lcGpsPacket.m_lon;
				lcResult.m_GPSlat = LCRepository.m_lcGpsPacket.m_lat;
				lcResult.m_GPSaccuracy = LCRepository.m_lcGpsPacket.m_posAccuracy;
				
				if (LCRepository.m_isPedestrian)
				{
					// Pedestrian mode treats the walker as on the road when within
					// s_PED_ATTACH_DISTANCE of the road edge, half the estimated road width being
					// taken off the centre-line distance.
					int roadType = LCRepository.m_repository.getSegmentRoadType(lcResult.m_linkID);
					int halfStreetWidthM = Segment.calculateRoadEstimateWidth(roadType) >> 1;
					int xDistToRoad = LCRepository.m_projectedGPSPoint[0] - lcResult.m_xPosition;
					int yDistToRoad = LCRepository.m_projectedGPSPoint[1] - lcResult.m_yPosition;
					int distToRoad = MathUtil.sqrt(xDistToRoad * xDistToRoad + yDistToRoad * yDistToRoad) - halfStreetWidthM;
					lcResult.m_pedIsOnRoad = false;
					if (distToRoad < LCRepository.s_PED_ATTACH_DISTANCE)
					{
						lcResult.m_pedIsOnRoad = true;
					}
					else if (distToRoad < LCRepository.s_PED_ATTACH_DISTANCE + LCRepository.s_PED_DETACH_BUFFER && m_prevResult != null)
					{
						lcResult.m_pedIsOnRoad = m_prevResult.m_pedIsOnRoad;
					}
					if (!lcResult.m_pedIsOnRoad)
					{
						// Off the road but near a link end at a junction with more than two
						// successors, a looser s_PED_ATTACH_DISTANCE_JUNCTION still attaches; the
						// negated link ID checks the start of the link.
						if (lcResult.m_distanceOnLink + LCRepository.s_PED_ATTACH_DISTANCE_JUNCTION > LCRepository.m_repository.getRouteLinkLength(lcResult.m_linkID))
						{
							if (LCRepository.m_repository.fillLink(lcResult.m_linkID, m_workLink) == 1 && m_workLink.m_numSuccessors > 2 && distToRoad < LCRepository.s_PED_ATTACH_DISTANCE_JUNCTION)
							{
								lcResult.m_pedIsOnRoad = true;
							}
						}
						else if (lcResult.m_distanceOnLink < LCRepository.s_PED_ATTACH_DISTANCE_JUNCTION && LCRepository.m_repository.fillLink(-lcResult.m_linkID, m_workLink) == 1 && m_workLink.m_numSuccessors > 2 && distToRoad < LCRepository.s_PED_ATTACH_DISTANCE_JUNCTION)
						{
							lcResult.m_pedIsOnRoad = true;
						}
					}
				}
				
				// The output speed is the last reliable GPS speed, not a value derived from the
				// matched path.
				lcResult.m_velocity = LCRepository.m_lastReliableVelocity;
			}
			else
			{
				// Without a winner the result carries link 0, distance -1 and the corrected raw
				// position with the last reliable heading.
				lcResult.m_linkID = 0;
				lcResult.m_heading = LCRepository.m_lastReliableHeading;
				lcResult.m_velocity = LCRepository.m_lastReliableVelocity;
				lcResult.m_xPosition = LCRepository.m_projectedGPSPoint[0];
				lcResult.m_yPosition = LCRepository.m_projectedGPSPoint[1];
				lcResult.m_distanceOnLink = - 1;
			}
		}
		

		/// <summary>
		/// NOTE: Native: do_motion_prediction
		/// </summary>
		/// <param name="lcResult">Location Corrector result</param>
		/// <param name="delayMotionPredictionInJunc">if delaymotionprediction</param>
		private void  doMotionPrediction(LCResult lcResult, bool delayMotionPredictionInJunc)
		{
			// When prediction is not possible the status falls back to plain MOTION_PREDICTION, or
			// WARNING if prediction ran out of link data; a successful prediction sets its own
			// status.
			if (!predictNextPosition(lcResult, delayMotionPredictionInJunc))
			{
				if (m_haveEnoughData)
					lcResult.m_status = LCStatus.OUTPUT_LC_MOTION_PREDICTION;
				else
					lcResult.m_status = LCStatus.OUTPUT_LC_WARNING;
			}
		}
		

		/// <summary>
		/// NOTE: Native: perform_projection
		/// </summary>
		private void  performProjection()
		{
			try
			{
				LCRepository.m_topoUtil.projectGeoToMeters(LCRepository.m_lcGpsPacket.m_lat, LCRepository.m_lcGpsPacket.m_lon, LCRepository.m_projectedGPSPoint);
				// A projection failure is swallowed, leaving the previous projected point in
				// place, and the offset is then not applied to it.
				addDiff(LCRepository.m_projectedGPSPoint);
			}
			catch (System.Exception )
			{
			}
		}
		

		/// <summary>
		/// NOTE: Native: update_reliable_heading_and_velocity
		/// </summary>
		private void  updateReliableHeadingAndVelocity()
		{
			// Only valid fixes update these values, so during outages prediction keeps using the
			// last valid speed and heading.
			if (LCRepository.m_lcGpsPacket.m_status == GPSStatus.GPS_VALID)
			{
				LCRepository.m_isHeadingReliable = isHeadingReliable(LCRepository.m_lcGpsPacket);
				// In pedestrian mode an unreliable heading is replaced by -1, which detectOffRoad
				// reads as no heading; vehicle mode keeps the older heading.
				if (LCRepository.m_isHeadingReliable && LCRepository.m_lcGpsPacket.m_heading != HEADING_NOT_VALID)
					LCRepository.m_lastReliableHeading = LCRepository.m_lcGpsPacket.m_heading;
				else if (LCRepository.m_isPedestrian)
					LCRepository.m_lastReliableHeading = - 1;
				LCRepository.m_lastReliableVelocity = LCRepository.m_lcGpsPacket.m_velocity;
			}
		}
		

		/// <summary>
		/// NOTE: Native: lc_calculate_delta_time
		/// </summary>
		/// <param name="prevPacket">the 1st GPS packet</param>
		/// <param name="currPacket">the 2nd GPS packet</param>
		/// <returns>delta time (milliseconds)</returns>
		private int calculateDeltaTime( GPSPacket prevPacket, GPSPacket currPacket )
		{
			// The packet m_time values are used when both are non-negative and the packet is not
			// NONE; otherwise creationTime is used. Any result under 1000 ms, including a null
			// previous packet, becomes 1000, so a 400 ms gap counts as 1000.
			int dt = 0;
			if (prevPacket != null)
			{
				if (currPacket.m_status != GPSStatus.GPS_NONE && prevPacket.m_time >= 0 && currPacket.m_time >= 0)
					dt = currPacket.m_time - prevPacket.m_time;
				else
					dt = (int) (currPacket.m_creationTime - prevPacket.m_creationTime);
			}
			else
				dt = 1000;
			
			// assure minimum delata time given by LC_MIN_POSSIBLE_TIMEDIFFERENCE_BETWEEN_PACKETS
			if (dt < 1000)
				dt = 1000;
			
			return dt;
		}
		

		/// <summary>
		/// NOTE: Native: lc_is_heading_reliable
		/// </summary>
		/// <param name="packet">GPS packet</param>
		/// <returns>validation status</returns>
		private bool isHeadingReliable( GPSPacket packet )
		{
			// Below VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING the GPS heading is treated as noise.
			return packet.m_velocity >= LCRepository.VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING;
		}
		

		/// <summary>
		/// NOTE: Native: is_current_gps_packet_usable
		/// </summary>
		/// <param name="prevGpsPacket">the previous GPS packet</param>
		/// <param name="currGpsPacket">the current GPS packet</param>
		/// <returns>validation status</returns>
		private bool isCurrentGpsPacketUsable( GPSPacket prevGpsPacket, GPSPacket currGpsPacket )
		{
			bool result = true;
			// A fix without heading is unusable; a previous fix without heading skips the rate
			// checks and lets the fix pass.
			if (currGpsPacket.m_heading == HEADING_NOT_VALID)
			{
				result = false;
			}
			else if (prevGpsPacket.m_heading != HEADING_NOT_VALID && prevGpsPacket.m_velocity >= 0)
			{
				// calculateDeltaTime never returns less than 1000, so the zero check below never
				// triggers.
				int deltaTimeMiliSec = calculateDeltaTime(prevGpsPacket, currGpsPacket);
				if (deltaTimeMiliSec != 0)
				{
					int prevCurrgpsHeadingChangePerSec = calculateHeadingChangePerSec(deltaTimeMiliSec, prevGpsPacket.m_heading, currGpsPacket.m_heading);
					if (prevCurrgpsHeadingChangePerSec > LCRepository.MAX_HEADING_CHANGE_PER_SEC)
					{
						result = false;
					}
					else
					{
						int prevCurrgpsSpeedChange = calculateSpeedChange(deltaTimeMiliSec, prevGpsPacket.m_velocity, currGpsPacket.m_velocity);
						if (prevCurrgpsSpeedChange > LCRepository.MAX_SPEED_CHANGE_PER_SEC)
						{
							result = false;
						}
					}
				}
			}
			
			return result;
		}
		

		/// <summary>
		/// NOTE: Native: calculateSpeedChange
		/// </summary>
		/// <param name="deltaTimeMiliSec">Delta time in miliseconds</param>
		/// <param name="prevGpsPacketVelocity">previous GPS velocity</param>
		/// <param name="currGpsPacketVelocity">current GPS velocity</param>
		/// <returns>the change of speed (in mm/s^2)</returns>
		private int calculateSpeedChange( int deltaTimeMiliSec, int prevGpsPacketVelocity, int currGpsPacketVelocity )
		{
			// Absolute speed change scaled to per second: 100 to 200 over 2000 ms gives 100 * 1000
			// / 2000 = 50.
			int acceleration = (currGpsPacketVelocity - prevGpsPacketVelocity) * 1000;
			int speedChangePerSec = acceleration / deltaTimeMiliSec;
			if (speedChangePerSec < 0)
				return - speedChangePerSec;
			return speedChangePerSec;
		}
		

		/// <summary>
		/// NOTE: Native: calculateHeadingChangePerSec
		/// </summary>
		/// <param name="deltaTimeMiliSec">Delta time in miliseconds</param>
		/// <param name="prevGpsPacketHeading">previous GPS heading</param>
		/// <param name="currGpsPacketHeading">current GPS heading</param>
		/// <returns>the change of direction (in mdegrees/s)</returns>
		private int calculateHeadingChangePerSec( int deltaTimeMiliSec, int prevGpsPacketHeading, int currGpsPacketHeading )
		{
			// Headings are in whole degrees; the difference is wrapped into 0..359 and folded to
			// the shorter arc. From 350 to 10 gives -340, then 20, so over 1000 ms the rate is 20
			// * 1000 / 1000 = 20.
			int directionChange = currGpsPacketHeading - prevGpsPacketHeading;
			
			while (directionChange < 0)
				directionChange += 360;
			
			int directionChange180 = (directionChange > 180) ? 360 - directionChange : directionChange;
			int directionChangePerSec = directionChange180 * 1000;
			return directionChangePerSec / deltaTimeMiliSec;
		}
		

		/// <summary>
		/// NOTE: Native: has_car_stopped_by_speed
		/// </summary>
		/// <param name="gpsPacket">GPS packet</param>
		/// <returns>validation status</returns>
		private bool hasCarStoppedBySpeed( GPSPacket gpsPacket )
		{
			// Entering stop needs speed at or under MIN_SPEED_TO_STOP_DETECTION, while leaving it
			// needs speed above MAX_SPEED_TO_STOP_DETECTION, so speeds between the two keep the
			// current state.
			if (LCRepository.m_isInStop)
			{
				if (gpsPacket.m_velocity > LCRepository.MAX_SPEED_TO_STOP_DETECTION)
					return false;
				//if output is stopped then do NOT change the previous result data
				return true;
			}
			
			if (gpsPacket.m_velocity <= LCRepository.MIN_SPEED_TO_STOP_DETECTION)
				return true;
			return false;
		}
		

		/// <summary>
		/// NOTE: Native: reset
		/// </summary>
		/// <returns>validation status</returns>
		private bool reset()
		{
			bool hasEnoughData = false;
			
			// On a partial route, a last segment ID below m_lastKnownSegment + 50 returns false
			// before any candidate is cleared, so the rebuild waits for more route data.
			if (!LCRepository.m_repository.hasFullRoute() && LCRepository.m_repository.getLastSegmentID() < m_lastKnownSegment + 50)
				return false;
			
			LCRepository.clearAllCandidates();

			m_winnerCandidate = null;
			m_prevWinnerCandidate = null;
			// Candidates come from a square 140 units wide centred on the projected fix.
			int clippingRadius = 70;
			int minX = LCRepository.m_projectedGPSPoint[0] - clippingRadius;
			int minY = LCRepository.m_projectedGPSPoint[1] - clippingRadius;
			int maxX = minX + 2 * clippingRadius;
			int maxY = minY + 2 * clippingRadius;
			LCRepository.m_clip.setClipLimits(minX, minY, maxX, maxY);
			
			LCRepository.m_clip.setParameters(1, 2);
			LCRepository.m_repository.findSegments(LCRepository.m_clip);
			// m_flags holds a distance per found segment; this selection pass picks up to five of
			// the smallest and overwrites each chosen entry with Int32.MaxValue so it is not
			// picked again.
			if (LCRepository.m_clip.m_objCount > 0)
			{
				int numMin = MAX_NUM_OF_CLOSEST_SEGS_TO_GPS_TO_USE_AFTER_RESET;
				if (numMin > LCRepository.m_clip.m_objCount)
					numMin = LCRepository.m_clip.m_objCount;
				int[] closestSegments = new int[numMin];
				
				//find the n closest segments to the gps
				for (int n = 0; n < numMin; n++)
				{
					int minDistFound = System.Int32.MaxValue;
					int minIndex = - 1;
					
					for (int i = 0; i < LCRepository.m_clip.m_objCount; i++)
					{
						if (minDistFound > LCRepository.m_clip.m_flags[i])
						{
							minDistFound = LCRepository.m_clip.m_flags[i];
							minIndex = i;
						}
					}
					
					if (minIndex != - 1)
					{
						closestSegments[n] = LCRepository.m_clip.m_obj[minIndex];
						LCRepository.m_clip.m_flags[minIndex] = System.Int32.MaxValue;
					}
				}
				
				for (int i = 0; i < closestSegments.Length; i++)
				{
					// Each segment is tried in both directions (positive and negated ID), and only
					// navigable links become roots.
					CandidateLink cl = CandidateLink.newInstance(closestSegments[i]);
					if (cl != null && cl.m_link.m_isNavigable)
					{
						addRoot(cl);
						hasEnoughData = true;
					}
					
					cl = CandidateLink.newInstance(- closestSegments[i]);
					if (cl != null && cl.m_link.m_isNavigable)
					{
						addRoot(cl);
						hasEnoughData = true;
					}
				}
			}
			// A full route counts as enough data even when no root was added, so matching proceeds
			// and may yield OFFROUTE instead of a warning.
			return hasEnoughData || LCRepository.m_repository.hasFullRoute();
		}
		

		/// <summary>
		/// NOTE: Native: expand_candidates
		/// </summary>
		private void  expandCandidates()
		{
			// The loop bound is reread on every pass, because removeRoot shrinks the list.
			for (int counter = 0; counter <= LCRepository.m_lastCandidateRoot; counter++)
			{
				if (LCRepository.m_candidateRoots[counter] != null)
				{
					if (isSegmentInCoverRadius(LCRepository.m_candidateRoots[counter].m_segment))
					{
						expandRoot(LCRepository.m_candidateRoots[counter], true, 0);
					}
					else
					{
						expandRoot(LCRepository.m_candidateRoots[counter], false, 0);
						// removeRoot moves the last root into this slot, so the index is stepped
						// back to examine the moved root.
						removeRoot(counter);
						counter--;
					}
				}
			}
		}
		

		/// <summary>
		/// http://en.wikipedia.org/wiki/Recursion
		/// NOTE: Native: expand_root
		/// </summary>
		/// <param name="root">the root segment</param>
		/// <param name="isRootInCoverRadius">is the root in the cover radius</param>
		/// <param name="travelDistance">the distance traveled</param>
		private void  expandRoot( CandidateLink root, bool isRootInCoverRadius, int travelDistance )
		{
			// Candidates can be reached along several paths, and the cycle stamp stops a second
			// visit in the same pass, including around loops in the link graph.
			if (root.m_cycleCount == m_cycleCount)
				return ;
			root.m_cycleCount = m_cycleCount;
			
			// Inside the cover radius, successors are only explored when the link's end point is
			// also inside it; otherwise previously found successors are rechecked and pruned.
			if (isRootInCoverRadius)
			{
				// then check if the end point is in the radius
				if (isEndPointInCoverRadius(root))
				{
					// then expand ALL accessible successors
					for (int counter = 0; counter < root.m_link.m_numSuccessors; counter++)
					{
						// Only successors marked accessible on this link are followed.
						if (root.m_link.m_isAccessible[counter])
						{
							// check if the candidate is already expanded or not
							CandidateLink candidate = null;
							// An already expanded root looks the successor up among its own
							// children first, before the shared candidate lists.
							if (root.m_isExpanded)
								candidate = root.getAccessibleSuccessor(root.m_link.m_successors[counter]);
							
							if (candidate == null)
							{
								// A candidate already in the shared lists but not a child of this
								// root is linked in with false instead of being created.
								candidate = LCRepository.getCandidate(root.m_link.m_successors[counter]);
								if (candidate == null)
								{
									candidate = CandidateLink.newInstance(root.m_link.m_successors[counter]);
									if (candidate == null)
									{
										// A successor that cannot be created means the repository
										// lacks data; expansion stops and the pass ends with a
										// warning.
										m_haveEnoughData = false;
										return ;
									}
									
									root.addAccessibleSuccessor(candidate, true);
									
									candidate.m_isOnWinnerPath = root.m_isOnWinnerPath;
									// A new candidate inherits the winner-path flag, and stays on
									// the winner route only when it is the root's m_nextLink.
									candidate.m_isOnWinnerRoute = (root.m_isOnWinnerRoute) ? candidate.m_link.m_linkID == root.m_link.m_nextLink : false;
									// Distance from the previous position grows by the root's full
									// length when the route passes through the root.
									if (root.m_isOnWinnerPath)
										candidate.m_distanceFromPrevPosition = root.m_distanceFromPrevPosition + root.m_length;
									
									expandRoot(candidate, true, 0);
								}
								else
								{
									root.addAccessibleSuccessor(candidate, false);
									
									int candidateDistance = root.m_distanceFromPrevPosition + root.m_length;
									// A shorter way to the route's next link renews the winner
									// flags and distances down that chain through
									// setWinnerPathFlag.
									if (root.m_isOnWinnerRoute && candidate.m_link.m_linkID == root.m_link.m_nextLink && candidateDistance < candidate.m_distanceFromPrevPosition)
									{
										// the root is winner and the route also takes it, re-set win route flags
										setWinnerPathFlag(candidate, candidateDistance);
									}
								}
							}
							else
							{
								// Flags are ORed so a candidate reached from several roots keeps
								// any winner marking it already had.
								candidate.m_isOnWinnerPath = (candidate.m_isOnWinnerPath || root.m_isOnWinnerPath);
								candidate.m_isOnWinnerRoute = (candidate.m_isOnWinnerRoute || (root.m_isOnWinnerRoute && candidate.m_link.m_linkID == root.m_link.m_nextLink));
								int candidateDistance = root.m_distanceFromPrevPosition + root.m_length;
								if (root.m_isOnWinnerPath && candidateDistance < candidate.m_distanceFromPrevPosition)
								{
									candidate.m_distanceFromPrevPosition = candidateDistance;
								}
								
								expandRoot(candidate, true, 0);
							}
						}
					}
					
					root.m_isExpanded = true;
				}
				else
				{
					// Children whose segment left the cover radius are still expanded once more,
					// then detached from this root.
					if (root.m_isExpanded)
					{
						for (int i = 0; i < root.m_accessibleSuccessors.Length; i++)
						{
							CandidateLink cl = root.m_accessibleSuccessors[i];
							if (cl != null)
							{
								if (isSegmentInCoverRadius(cl.m_segment))
								{
									expandRoot(cl, true, 0);
								}
								else
								{
									expandRoot(cl, false, 0);
									root.removeAccessibleSuccessor(i);
								}
							}
						}
					}
				}
			}
			else // root NOT in cover radius
			{
				// A root outside the cover radius hands over any child back inside it as a new
				// root; other children are followed with their lengths added to the travel
				// distance and then detached.
				if (root.m_isExpanded)
				{
					for (int i = 0; i < root.m_accessibleSuccessors.Length; i++)
					{
						CandidateLink cl = root.m_accessibleSuccessors[i];
						if (cl != null)
						{
							cl.m_isOnWinnerPath = (cl.m_isOnWinnerPath || root.m_isOnWinnerPath);
							cl.m_isOnWinnerRoute = (cl.m_isOnWinnerRoute || (root.m_isOnWinnerRoute && cl.m_link.m_linkID == root.m_link.m_nextLink));
							if (isSegmentInCoverRadius(cl.m_segment))
							{
								addRoot(cl);
								expandRoot(cl, true, 0);
							}
							else
							{
								int dist = travelDistance + cl.m_length;
								expandRoot(cl, false, dist);
								root.removeAccessibleSuccessor(i);
							}
						}
					}
				}
				else
				{
					// expand ALL accessible successors
					for (int counter = 0; counter < root.m_link.m_numSuccessors; counter++)
					{
						if (root.m_link.m_isAccessible[counter])
						{
							// Successors of an unexpanded root outside the cover radius are looked
							// up or created, but not attached as children.
							CandidateLink candidate = LCRepository.getCandidate(root.m_link.m_successors[counter]);
							if (candidate == null)
							{
								candidate = CandidateLink.newInstance(root.m_link.m_successors[counter]);
							}
							
							if (candidate != null)
							{
								// A successor inside the cover radius becomes a root and is
								// expanded normally.
								if (isSegmentInCoverRadius(candidate.m_segment))
								{
									addRoot(candidate);
									candidate.m_isOnWinnerPath = root.m_isOnWinnerPath;
									candidate.m_isOnWinnerRoute = (root.m_isOnWinnerRoute) ? candidate.m_link.m_linkID == root.m_link.m_nextLink : false;
									
									int candidateDistance = root.m_distanceFromPrevPosition + root.m_length;
									if (root.m_isOnWinnerPath && candidateDistance < candidate.m_distanceFromPrevPosition)
									{
										candidate.m_distanceFromPrevPosition = candidateDistance;
									}
									
									expandRoot(candidate, true, 0);
								}
								else if (travelDistance < LCRepository.m_maxTravelOutOfCover)
								{
									// Outside the cover, the walk continues only while the
									// travelled distance is under m_maxTravelOutOfCover, so high
									// speeds search further ahead.
									int dist = travelDistance + candidate.m_length;
									
									candidate.m_isOnWinnerPath = root.m_isOnWinnerPath;
									candidate.m_isOnWinnerRoute = (root.m_isOnWinnerRoute) ? candidate.m_link.m_linkID == root.m_link.m_nextLink : false;
									
									int candidateDistance = root.m_distanceFromPrevPosition + root.m_length;
									if (root.m_isOnWinnerPath && candidateDistance < candidate.m_distanceFromPrevPosition)
									{
										candidate.m_distanceFromPrevPosition = candidateDistance;
									}
									
									expandRoot(candidate, false, dist);
								}

								// The candidate reference taken in this step is released once its
								// expansion is finished.
								candidate.Dispose();
							}
						}
					}
				}
			}
		}
		

		/// <summary>
		/// NOTE: Native: check_opposite_direction
		/// </summary>
		private void  checkOppositeDirection()
		{
			// Pedestrian mode can flip the winner to the reverse-direction link when that
			// direction has a shorter remaining distance to the destination.
			if (m_winnerCandidate != null)
			{
				int linkId = m_winnerCandidate.m_link.m_linkID;
				int nrDistToDestA = LCRepository.m_repository.getLinkDistToDest(linkId);
				int nrDistToDestB = LCRepository.m_repository.getLinkDistToDest(- linkId);
				// Both directions must report a positive distance to the destination to be
				// compared.
				if (nrDistToDestA > 0 && nrDistToDestB > 0)
				{
					TopologyUtil.projectPointOntoLink(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], m_winnerCandidate.m_segment, m_winnerCandidate.m_winnerLineIndex, m_winnerCandidate.m_link.m_linkID > 0, LCRepository.m_tmpResult);
					int projDistAlongWinnerLink1 = LCRepository.m_tmpResult[2];
					int projDistAlongWinnerLink2 = m_winnerCandidate.m_length - projDistAlongWinnerLink1;
					
					// Each direction's distance to destination is reduced by the distance already
					// covered on that direction of the link; the reverse link wins when its
					// remainder is smaller.
					if (nrDistToDestA - projDistAlongWinnerLink1 > nrDistToDestB - projDistAlongWinnerLink2)
					{
						CandidateLink cl = LCRepository.getCandidate(- linkId);
						if (cl == null)
						{
							cl = CandidateLink.newInstance(- linkId);
							if (cl != null)
								addRoot(cl);
						}
						
						if (cl != null)
						{
							// The reverse candidate takes the winner's line index and a
							// probability one higher, so it outranks the original winner.
							cl.m_probability = m_winnerCandidate.m_probability + 1;
							cl.m_winnerLineIndex = m_winnerCandidate.m_winnerLineIndex;
							// The azimuth is turned by 180 degrees and wrapped, so 270 becomes 90.
							cl.m_winnerAzimuth = (m_winnerCandidate.m_winnerAzimuth + 180) % 360;
							
							// When the secondary winner was the same object, it follows the swap
							// so the persistence logic still sees them as equal.
							if (m_secondaryWinnerCandidate == m_winnerCandidate)
							{
								m_secondaryWinnerCandidate = cl;
								m_winnerCandidate = cl;
							}
							else
								m_winnerCandidate = cl;
						}
					}
				}
			}
		}
		

		/// <summary>
		/// NOTE: Native: choose_best_position
		/// </summary>
		private void  chooseBestPosition()
		{
			// Expected travel since the last fix plus 10; speed 200 over 1000 ms gives 200 * 1000
			// / 10000 + 10 = 30.
			LCRepository.m_traveledDistance = LCRepository.m_lastReliableVelocity * LCRepository.m_deltaTime / 10000 + 10;
			
			m_winnerCandidate = null;
			// Candidates must score strictly above 1000 to win; if none does, m_winnerCandidate
			// stays null and the fix is off route.
			int maxProbability = MIN_VALID_PROBABILITY;
			int maxProbabilityWithoutPersitency = MIN_VALID_PROBABILITY;
			CandidateLink cl = null;
			int probability = 0;
			
			// check the roots first
			for (int i = 0; i <= LCRepository.m_lastCandidateRoot; i++)
			{
				cl = LCRepository.m_candidateRoots[i];
				cl.calculateProbability();
				
				if (cl.m_probability > maxProbability)
				{
					maxProbability = cl.m_probability;
					m_winnerCandidate = cl;
				}
				
				// The secondary winner is ranked without the route-persistence bonus. It is not
				// cleared at the start, so it keeps its old value when no candidate beats 1000
				// here.
				probability = cl.m_probability - (cl.m_isOnWinnerRoute?LCRepository.m_routePersistenceBonus:0);
				
				if (probability > maxProbabilityWithoutPersitency)
				{
					maxProbabilityWithoutPersitency = probability;
					m_secondaryWinnerCandidate = cl;
				}
			}
			
			// then check intermediate links
			for (int i = 0; i <= LCRepository.m_lastCandidateLink; i++)
			{
				cl = LCRepository.m_candidateLinks[i];
				cl.calculateProbability();
				
				if (cl.m_probability > maxProbability)
				{
					maxProbability = cl.m_probability;
					m_winnerCandidate = cl;
				}
				
				probability = cl.m_probability - (cl.m_isOnWinnerRoute?LCRepository.m_routePersistenceBonus:0);
				
				if (probability > maxProbabilityWithoutPersitency)
				{
					maxProbabilityWithoutPersitency = probability;
					m_secondaryWinnerCandidate = cl;
				}
			}
		}
		

		/// <summary>
		/// NOTE: Native: add_root
		/// </summary>
		/// <param name="root">the root to be added</param>
		private void  addRoot( CandidateLink root )
		{
			// check if it already in the array
			int i;
			// A link already among the roots is not added twice.
			for (i = 0; i <= LCRepository.m_lastCandidateRoot; i++)
			{
				if (LCRepository.m_candidateRoots[i] != null && LCRepository.m_candidateRoots[i].m_link.m_linkID == root.m_link.m_linkID)
				{
					return ;
				}
			}
			
			// A link held as an intermediate candidate is moved out of that list by swapping the
			// last entry into its slot, so each link sits in at most one list.
			for (i = 0; i <= LCRepository.m_lastCandidateLink; i++)
			{
				if (LCRepository.m_candidateLinks[i] != null && LCRepository.m_candidateLinks[i].m_link.m_linkID == root.m_link.m_linkID)
				{
					LCRepository.m_candidateLinks[i] = LCRepository.m_candidateLinks[LCRepository.m_lastCandidateLink];
					LCRepository.m_candidateLinks[LCRepository.m_lastCandidateLink] = null;
					LCRepository.m_lastCandidateLink--;
					break;
				}
			}
			
			// add the new segment
			LCRepository.m_lastCandidateRoot++;
			LCRepository.m_candidateRoots[LCRepository.m_lastCandidateRoot] = root;
			// The reference count is decremented again by removeRoot.
			root.m_refCount++;
		}
		

		/// <summary>
		/// NOTE: Native: remove_root
		/// </summary>
		/// <param name="index">the index</param>
		/// <returns>the candidate root removed</returns>
		private CandidateLink removeRoot( int index )
		{
			// An index outside the array returns null without changing the list.
			if (index < 0 || index >= LCRepository.m_candidateRoots.Length)
				return null;
			
			// Removal swaps the last root into the freed slot, so root order is not preserved.
			CandidateLink cl = LCRepository.m_candidateRoots[index];
			
			// remove it from the list
			LCRepository.m_candidateRoots[index] = LCRepository.m_candidateRoots[LCRepository.m_lastCandidateRoot];
			LCRepository.m_candidateRoots[LCRepository.m_lastCandidateRoot] = null;
			LCRepository.m_lastCandidateRoot--;
			
			// When no reference is left, the root's children are detached before the candidate is
			// disposed.
			cl.m_refCount--;
			if (cl.m_refCount <= 0)
			{
				for (int i = 0; i < cl.m_accessibleSuccessors.Length; i++)
				{
					if (cl.m_accessibleSuccessors[i] != null)
						cl.removeAccessibleSuccessor(i);
				}
			}

			cl.Dispose();
			
			return cl;
		}
		

		/// <summary>
		/// NOTE: Native: reset_winner_path_flag
		/// </summary>
		private void  resetWinnerPathFlag()
		{
			// Every candidate starts each pass off the winner path with an infinite distance, so
			// only links reached from the previous winner get finite distances.
			for (int i = 0; i <= LCRepository.m_lastCandidateRoot; i++)
			{
				LCRepository.m_candidateRoots[i].m_isOnWinnerPath = false;
				LCRepository.m_candidateRoots[i].m_isOnWinnerRoute = false;
				LCRepository.m_candidateRoots[i].m_distanceFromPrevPosition = System.Int32.MaxValue;
			}
			
			for (int i = 0; i <= LCRepository.m_lastCandidateLink; i++)
			{
				LCRepository.m_candidateLinks[i].m_isOnWinnerPath = false;
				LCRepository.m_candidateLinks[i].m_isOnWinnerRoute = false;
				LCRepository.m_candidateLinks[i].m_distanceFromPrevPosition = System.Int32.MaxValue;
			}
		}
		

		/// <summary>
		/// NOTE: Native: set_winnner_path_flag
		/// </summary>
		private void  setWinnerPathFlag( CandidateLink root, int distanceFromPrevPosition )
		{
			// Marks a link and, recursively, its route successor chain, each one further by the
			// previous link's length, while the new distance is shorter than the one stored.
			root.m_isOnWinnerPath = true;
			root.m_distanceFromPrevPosition = distanceFromPrevPosition;
			int distToEnd = distanceFromPrevPosition + root.m_length;
			
			for (int i = 0; i < root.m_accessibleSuccessors.Length; i++)
			{
				if (root.m_accessibleSuccessors[i] != null && root.m_accessibleSuccessors[i].m_link.m_linkID == root.m_link.m_nextLink && distanceFromPrevPosition < root.m_accessibleSuccessors[i].m_distanceFromPrevPosition)
				{
					setWinnerPathFlag(root.m_accessibleSuccessors[i], distToEnd);
				}
			}
		}
		

		/// <summary>
		/// NOTE: Native: is_segment_in_cover_radius
		/// </summary>
		/// <param name="segment">the segment to check</param>
		/// <returns>validation status</returns>
		private bool isSegmentInCoverRadius( Segment segment )
		{
			bool isInCoverRadius = false;
			// Stops at the first polyline piece whose squared distance to the fix is below
			// COVER_SQR_RADIUS; a segment with fewer than two points is never in cover.
			for (int i = 0; !isInCoverRadius && i < segment.m_nPoints - 1; i++)
			{
				isInCoverRadius = GeomUtils.pointToLineSqrDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], segment.m_xPoints[i], segment.m_yPoints[i], segment.m_xPoints[i + 1], segment.m_yPoints[i + 1]) < LCRepository.COVER_SQR_RADIUS;
			}
			return isInCoverRadius;
		}
		
		/// <summary>
		/// NOTE: Native: is_segment_in_cover_radius
		/// </summary>
		/// <param name="link">the link to check</param>
		/// <returns>validation status</returns>
		private bool isEndPointInCoverRadius( CandidateLink link )
		{
			int endPointX = 0;
			int endPointY = 0;
			// A negative link ID is the segment traversed backwards, so its end point is the first
			// stored point.
			if (link.m_link.m_linkID > 0)
			{
				endPointX = link.m_segment.m_xPoints[link.m_segment.m_nPoints - 1];
				endPointY = link.m_segment.m_yPoints[link.m_segment.m_nPoints - 1];
			}
			else
			{
				endPointX = link.m_segment.m_xPoints[0];
				endPointY = link.m_segment.m_yPoints[0];
			}
			
			return GeomUtils.pointToPointSqrDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], endPointX, endPointY) < LCRepository.COVER_SQR_RADIUS;
		}
		

		/// <summary>
		/// NOTE: Native: is_close_to_main_route
		/// </summary>
		/// <param name="pX">center X point</param>
		/// <param name="pY">center Y point</param>
		/// <param name="maxDist">cover radius distance</param>
		/// <returns>validation status</returns>
		private bool isCloseToMainRoute( int pX, int pY, int maxDist )
		{
			// Any route segment within maxDist of the point counts as close;
			// findClosestSegmentOnRoute returns 0 when none is found.
			int linkID = findClosestSegmentOnRoute(pX, pY, maxDist);
			return linkID != 0;
		}
		

		/// <summary>
		/// NOTE: Native: find_closest_segment_on_route
		/// </summary>
		/// <param name="centerX">the center X point</param>
		/// <param name="centerY">the center Y point</param>
		/// <param name="radius">the radius within the center</param>
		/// <returns>the segment ID</returns>
		private int findClosestSegmentOnRoute( int centerX, int centerY, int radius )
		{
			int result = 0;
			
			// The square query box has side 2 * radius; the squared distance in m_flags must also
			// be under radius squared, so segments in the box corners are ignored.
			LCRepository.m_clip.setClipLimits(centerX - radius, centerY - radius, centerX + radius, centerY + radius);
			LCRepository.m_clip.setParameters(1, 2);
			LCRepository.m_repository.findSegments(LCRepository.m_clip);
			int minDistFound = System.Int32.MaxValue;
			int radiusSqr = radius * radius;
			for (int i = 0; i < LCRepository.m_clip.m_objCount; i++)
			{
				if (LCRepository.m_clip.m_flags[i] < radiusSqr && minDistFound > LCRepository.m_clip.m_flags[i])
				{
					minDistFound = LCRepository.m_clip.m_flags[i];
					result = LCRepository.m_clip.m_obj[i];
				}
			}
			
			return result;
		}
		

		/// <summary>
		/// NOTE: Native: is_out_of_corridor
		/// </summary>
		private bool isOutOfCorridor()
		{
			if (m_winnerCandidate != null)
			{
				// A winner that is not a full route link and not the destination link puts the
				// position out of the corridor.
				if (!m_winnerCandidate.m_link.m_isFullLink && !LCRepository.m_repository.isDestinationLink(m_winnerCandidate.m_link.m_linkID))
					return true;
			}
			else
			{
				// Without a winner, an out-of-corridor state stays set until a winner is found
				// again.
				if (LCRepository.m_isOutOfCorridor)
					return true;
				if (!isCloseToMainRoute(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], LCRepository.m_corridorRadius))
				{
					// the origin and destination links may change at any time (i.e. during a save route procedure),
					// so they need to be re-evaluated every time
					int linkID;
					int[] point;
					
					// Origin and destination positions are looked up lazily and cached until
					// initRoute clears them.
					if (LCRepository.m_originPoint == null)
					{
						linkID = LCRepository.m_repository.getOriginLinkID();
						// The origin segment is filled by its absolute ID, while the sign selects
						// the direction used to place the origin position on it.
						if (LCRepository.m_repository.fillSegment(linkID > 0?linkID:- linkID, m_workSegment) == 1)
						{
							point = TopologyUtil.getPositionFromLinkDistance(m_workSegment, linkID > 0, LCRepository.m_repository.getOriginLinkPosition());
							if (point != null)
							{
								LCRepository.m_originPoint = new int[2];
								LCRepository.m_originPoint[0] = point[0];
								LCRepository.m_originPoint[1] = point[1];
							}
						}
					}
					
					if (LCRepository.m_destinationPoint == null)
					{
						linkID = LCRepository.m_repository.getDestinationLinkID1();
						if (LCRepository.m_repository.fillSegment(linkID, m_workSegment) == 1)
						{
							point = TopologyUtil.getPositionFromLinkDistance(m_workSegment, linkID > 0, LCRepository.m_repository.getDestinationPositionOnLink1());
							if (point != null)
							{
								LCRepository.m_destinationPoint = new int[2];
								LCRepository.m_destinationPoint[0] = point[0];
								LCRepository.m_destinationPoint[1] = point[1];
							}
						}
					}
					
					// A missing cached point is not used as a distance; the null checks in the
					// test below let it count as far away.
					long sqrDistToOrigin = LCRepository.m_originPoint == null?0:GeomUtils.pointToPointSqrDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], LCRepository.m_originPoint[0], LCRepository.m_originPoint[1]);
					long sqrDistToDestination = LCRepository.m_destinationPoint == null?0:GeomUtils.pointToPointSqrDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], LCRepository.m_destinationPoint[0], LCRepository.m_destinationPoint[1]);
					
					// Out of the corridor only when the fix is farther than the origin radius from
					// the origin and farther than the destination radius from the destination.
					if ((LCRepository.m_originPoint == null || sqrDistToOrigin > LCRepository.m_originRadius * LCRepository.m_originRadius) && (LCRepository.m_destinationPoint == null || sqrDistToDestination > LCRepository.m_destinationRadius * LCRepository.m_destinationRadius))
						return true;
				}
			}
			return false;
		}
		

		/// <summary>
		/// NOTE: Native: determine_error_range
		/// </summary>
		private void  determineErrorRange()
		{
			// The error range is the fixed MAX_ERROR_RANGE, stored squared for comparison with
			// squared distances.
			int errorRange = LCRepository.MAX_ERROR_RANGE;
			LCRepository.m_sqrErrorRange = errorRange * errorRange;
		}
		

		/// <summary>
		/// NOTE: Native: detect_start_of_route
		/// </summary>
		private void  detectStartOfRoute()
		{
			if (LCRepository.m_isStartOfRoute)
			{
				long distToOrigin = GeomUtils.pointToPointSqrDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], LCRepository.m_originGPSPoint[0], LCRepository.m_originGPSPoint[1]);
				// Start of route lasts only while no OK result has been produced, the fix is
				// within the start radius of the origin and speed stays under
				// START_OF_ROUTE_MAX_VELOCITY; once false it is not set again until initRoute.
				LCRepository.m_isStartOfRoute = (m_prevResult == null || m_prevResult.m_status != LCStatus.OUTPUT_LC_OK) && distToOrigin < LCRepository.SQR_START_OF_ROUTE_RADIUS && LCRepository.m_lastReliableVelocity < LCRepository.START_OF_ROUTE_MAX_VELOCITY;
			}
		}
		

		/// <summary>
		/// NOTE: Native: detect_if_off_road
		/// </summary>
		private void  detectOffRoad()
		{
			if (m_winnerCandidate == null)
				return ;
			
			if (LCRepository.m_isStartOfRoute)
			{
				// At the start of a route a weak heading match (at most 9500) or weak distance
				// match (at most 6000) drops the winner only when the distance score is also at
				// most 8000.
				int minHeadingProbForStartOfRoute = 9500;
				int minDistanceProbForStartOfRoute = 6000;
				int minCombinedProbForStartOfRoute = 8000;
				int headingProb = 0;
				// With no reliable heading (-1), the heading score stays 0, so the decision rests
				// on the distance score alone.
				if (LCRepository.m_lastReliableHeading > - 1)
				{
					int angleDiff = GeomUtils.absAngleDiff(m_winnerCandidate.m_winnerAzimuth, LCRepository.m_lastReliableHeading);
					headingProb = m_winnerCandidate.calculateHeadingProbability(angleDiff);
				}
				
				int distToMatchedPosition = GeomUtils.pointToLineSqrDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], m_winnerCandidate.m_segment.m_xPoints[m_winnerCandidate.m_winnerLineIndex], m_winnerCandidate.m_segment.m_yPoints[m_winnerCandidate.m_winnerLineIndex], m_winnerCandidate.m_segment.m_xPoints[m_winnerCandidate.m_winnerLineIndex + 1], m_winnerCandidate.m_segment.m_yPoints[m_winnerCandidate.m_winnerLineIndex + 1]);
				int distProb = m_winnerCandidate.calculateDistanceProbability(distToMatchedPosition);
				if (headingProb <= minHeadingProbForStartOfRoute || distProb <= minDistanceProbForStartOfRoute)
				{
					if (distProb <= minCombinedProbForStartOfRoute)
						m_winnerCandidate = null;
				}
			}
		}
		

		/// <summary>
		/// NOTE: Native: update_path_persistence_bonus
		/// </summary>
		private void  updatePathPersistenceBonus()
		{
			if (m_winnerCandidate == null)
				return ;
			
			// Pedestrians keep the full bonus; a vehicle winner on the route gains one step when
			// the bonus did not change the ranking and loses one when it did, and any other winner
			// resets the count to 5.
			if (LCRepository.m_isPedestrian)
			{
				LCRepository.m_routePersistenceCount = LCRepository.MAX_ROUTE_PERSISTENCE;
			}
			else if (m_winnerCandidate.m_isOnWinnerRoute)
			{
				if (m_winnerCandidate == m_secondaryWinnerCandidate)
				{
					if (LCRepository.m_routePersistenceCount < LCRepository.MAX_ROUTE_PERSISTENCE)
						LCRepository.m_routePersistenceCount++;
				}
				else if (LCRepository.m_routePersistenceCount > 0)
					LCRepository.m_routePersistenceCount--;
			}
			else
				LCRepository.m_routePersistenceCount = 5;
			
			// The count is scaled to a share of ROUTE_PERSISTENT_BONUS_WEIGHT; with count 5,
			// maximum 10 and weight 20 the bonus is 5 * 10000 / 10 * 20 / 100 = 1000.
			// chooseBestPosition subtracts it when ranking the secondary winner.
			LCRepository.m_routePersistenceBonus = (LCRepository.m_routePersistenceCount * 10000 / LCRepository.MAX_ROUTE_PERSISTENCE * LCRepository.ROUTE_PERSISTENT_BONUS_WEIGHT) / 100;
		}
		

		/// <summary>
		/// NOTE: Native: detectAndHandleJunction
		/// </summary>
		private void  detectAndHandleJunction()
		{
			// Junction handling only applies when the winner moved off a previous winner that was
			// a full route link.
			if (m_winnerCandidate == null || m_prevWinnerCandidate == null || !m_prevWinnerCandidate.m_link.m_isFullLink || m_winnerCandidate == m_prevWinnerCandidate)
				return ;
			
			int junctionThreshold = 500;
			int offsetFromEnd = 25;
			
			// Within 25 of the end of the previous link, the previous link is kept when its
			// end-point score beats the new winner.
			if (m_prevResult.m_distanceOnLink > m_prevWinnerCandidate.m_length - offsetFromEnd && m_prevWinnerCandidate.considerEndPointProbability() && m_prevWinnerCandidate.m_probability > m_winnerCandidate.m_probability)
			{
				m_winnerCandidate = m_prevWinnerCandidate;
				return ;
			}
			
			CandidateLink prevWinnerCandidateContinuedLink = null;
			bool isWinnerSuccessor = false;
			
			// Finds whether the new winner is a direct successor, and which successor continues
			// the route.
			for (int i = 0; i < m_prevWinnerCandidate.m_accessibleSuccessors.Length; i++)
			{
				if (m_prevWinnerCandidate.m_accessibleSuccessors[i] != null)
				{
					if (m_prevWinnerCandidate.m_accessibleSuccessors[i] == m_winnerCandidate)
					{
						isWinnerSuccessor = true;
					}

					if (m_prevWinnerCandidate.m_accessibleSuccessors[i].m_link.m_linkID == m_prevWinnerCandidate.m_link.m_nextLink)
					{
						prevWinnerCandidateContinuedLink = m_prevWinnerCandidate.m_accessibleSuccessors[i];
					}
				}
			}

			// found a transition
			if (prevWinnerCandidateContinuedLink != null && prevWinnerCandidateContinuedLink != m_winnerCandidate)
			{
				CandidateLink jcontLink = null;
				
				// When the winner is a side branch, the better of the previous link and its route
				// continuation wins back if it is within 500 of the branch's score.
				if (isWinnerSuccessor)
				{
					m_prevWinnerCandidate.considerEndPointProbability(prevWinnerCandidateContinuedLink);
					
					jcontLink = (m_prevWinnerCandidate.m_probability > prevWinnerCandidateContinuedLink.m_probability)?m_prevWinnerCandidate:prevWinnerCandidateContinuedLink;
					
					// For example, a continuation at 7000 keeps the route against a branch at
					// 7400, since 7000 + 500 > 7400.
					if ((jcontLink.m_probability + junctionThreshold) > m_winnerCandidate.m_probability)
						m_winnerCandidate = jcontLink;
				}
				else if (m_prevResult.m_distanceOnLink > m_prevWinnerCandidate.m_length - offsetFromEnd)
				{
					// Near the end of the previous link and with a winner that is not a direct
					// successor, the route chain ahead is walked link by link until one is within
					// 500 of the winner or beats it on end-point score.
					if (m_prevWinnerCandidate.considerEndPointProbability(prevWinnerCandidateContinuedLink) && m_prevWinnerCandidate.m_probability > m_winnerCandidate.m_probability)
					{
						m_winnerCandidate = m_prevWinnerCandidate;
						return ;
					}
					
					jcontLink = prevWinnerCandidateContinuedLink;
					CandidateLink jcontPlusOneLink = LCRepository.getCandidate(prevWinnerCandidateContinuedLink.m_link.m_nextLink);
					
					// The walk follows m_nextLink through the shared candidates and ends when a
					// link wins or the chain runs out of loaded candidates.
					while (jcontLink != null)
					{
						if (jcontLink.m_probability + junctionThreshold > m_winnerCandidate.m_probability || (jcontPlusOneLink != null && jcontLink.considerEndPointProbability(jcontPlusOneLink) && jcontLink.m_probability > m_winnerCandidate.m_probability))
						{
							m_winnerCandidate = jcontLink;
							jcontLink = null;
						}
						else
						{
							jcontLink = jcontPlusOneLink;
							if (jcontPlusOneLink != null)
								jcontPlusOneLink = LCRepository.getCandidate(jcontPlusOneLink.m_link.m_nextLink);
						}
					}
				}
			}
		}
		

		/// <summary>
		/// NOTE: Native: predict_next_position
		/// </summary>
		/// <param name="lcResult">Location Corrector result</param>
		/// <param name="delayMotionPredictionInJunc">if delay motion prediction</param>
		/// <returns>validation status</returns>
		private bool predictNextPosition( LCResult lcResult, bool delayMotionPredictionInJunc )
		{
			//workaround for pedestrian: stay attached to the road
			if (LCRepository.m_isPedestrian &&
				m_prevWinnerCandidate != null && m_prevResult != null &&
				m_prevResult.m_status != LCStatus.OUTPUT_LC_MOTION_PREDICTION && m_prevResult.m_status != LCStatus.OUTPUT_LC_ERROR &&
				m_prevResult.m_status != LCStatus.OUTPUT_LC_OUTOFCORRIDOR && m_prevResult.m_status != LCStatus.OUTPUT_LC_WARNING)
			{
				// A pedestrian holds the last good result, with status NO_UPDATE and speed 0,
				// instead of walking ahead.
				lcResult.copy(m_prevResult);
				lcResult.m_status = LCStatus.OUTPUT_LC_NO_UPDATE;
				lcResult.m_velocity = 0;
				m_winnerCandidate = m_prevWinnerCandidate;
				return true;
			}
			
			// Prediction needs a previous winner on a full route link, a non-negative speed and a
			// null-packet streak within MAX_CONSECUTIVE_NULL_PACKETS.
			if (m_prevWinnerCandidate == null || LCRepository.m_lastReliableVelocity < 0 || !m_prevWinnerCandidate.m_link.m_isFullLink || LCRepository.m_numConsecutiveNullPackets > LCRepository.MAX_CONSECUTIVE_NULL_PACKETS)
				return false;
			
			// setting the passed junction map to true if the last status is not OUTPUT_LC_MOTION_PREDICTION
			if (m_prevResult.m_status != LCStatus.OUTPUT_LC_NO_UPDATE && m_prevResult.m_status != LCStatus.OUTPUT_LC_MOTION_PREDICTION)
			{
				// A new prediction run starts when the previous result was not already predicted;
				// the junction and elapsed-time limits checked next stop it unless it began in a
				// tunnel.
				LCRepository.m_passedJunctions = 0;
				LCRepository.m_predictionTimeElapsed = 0;
				LCRepository.m_isEndOfTunnelReached = false;
				LCRepository.m_isInTunnel = m_prevWinnerCandidate.m_segment.m_visualType == Segment.VISUAL_TYPE_TUNNEL;
				LCRepository.m_junctionDelayCount = 0;
			}
			
			// do not predict if the limit has been reached
			if ((LCRepository.m_passedJunctions >= LCRepository.MAX_PREDICTION_JUNCTIONS || LCRepository.m_predictionTimeElapsed >= LCRepository.MAX_PREDICTION_TIME))
			{
				//in a tunnel then try to use it!
				if (!LCRepository.m_isInTunnel)
					return false;
			}
			
			// Once an earlier step reached the end of what can be followed, the previous result is
			// held with speed 0.
			if (LCRepository.m_isEndOfTunnelReached)
			{
				lcResult.copy(m_prevResult);
				lcResult.m_status = LCStatus.OUTPUT_LC_NO_UPDATE;
				lcResult.m_velocity = 0;
				m_winnerCandidate = m_prevWinnerCandidate;
				return true;
			}
			
			// predict next time elapsed
			LCRepository.m_predictionTimeElapsed += LCRepository.m_deltaTime;
			
			// Prediction walks forward from the previous winner's current line piece.
			CandidateLink candidateToFollow = m_prevWinnerCandidate;
			int pointIndex = m_prevWinnerCandidate.m_winnerLineIndex;
			
			int currentSegmentDistance = GeomUtils.pointToPointDistance(candidateToFollow.m_segment.m_xPoints[pointIndex], candidateToFollow.m_segment.m_yPoints[pointIndex], candidateToFollow.m_segment.m_xPoints[pointIndex + 1], candidateToFollow.m_segment.m_yPoints[pointIndex + 1]);
			
			// Speed 200 over 1000 ms predicts 20 of travel.
			int traveledDistance = (LCRepository.m_lastReliableVelocity * LCRepository.m_deltaTime) / 10000;
			
			// The travelled distance is counted from the start of the current line piece in travel
			// direction, which is its second point for a reversed link.
			int distFromMatchedToPointA;
			if (candidateToFollow.m_link.m_linkID > 0)
				distFromMatchedToPointA = GeomUtils.pointToPointDistance(m_prevResult.m_xPosition, m_prevResult.m_yPosition, candidateToFollow.m_segment.m_xPoints[pointIndex], candidateToFollow.m_segment.m_yPoints[pointIndex]);
			else
				distFromMatchedToPointA = GeomUtils.pointToPointDistance(m_prevResult.m_xPosition, m_prevResult.m_yPosition, candidateToFollow.m_segment.m_xPoints[pointIndex + 1], candidateToFollow.m_segment.m_yPoints[pointIndex + 1]);
			
			traveledDistance += distFromMatchedToPointA;
			
			// Distance on the link at the start of the current piece, to which whole pieces are
			// added as they are passed.
			int predictedDistanceOnLink = m_prevResult.m_distanceOnLink - distFromMatchedToPointA;
			bool isPredictionDone = false;
			
			// Whole pieces are consumed while the remaining distance exceeds the current piece;
			// the remainder is later interpolated inside the last piece.
			while (traveledDistance > currentSegmentDistance && !isPredictionDone)
			{
				traveledDistance -= currentSegmentDistance;
				predictedDistanceOnLink += currentSegmentDistance;
				bool isJunction = false;
				// Forward links step up through the points and reversed links step down; passing
				// the last piece means reaching a junction.
				if (candidateToFollow.m_link.m_linkID > 0)
				{
					if (pointIndex < candidateToFollow.m_segment.m_nPoints - 2)
						pointIndex++;
					else
						isJunction = true;
				}
				else
				{
					if (pointIndex > 0)
						pointIndex--;
					else
						isJunction = true;
				}

				if (isJunction)
				{
					// Junctions between two tunnel links are not counted against the limit.
					if (shouldCountJunctionInMotionPredict(lcResult))
					{
						// A requested junction delay holds the previous result for up to
						// JUNCTION_DELAY packets before the junction is passed and counted.
						if (delayMotionPredictionInJunc)
						{
							LCRepository.m_junctionDelayCount++;
							if (LCRepository.m_junctionDelayCount <= LCRepository.JUNCTION_DELAY)
							{
								lcResult.copy(m_prevResult);
								lcResult.m_status = LCStatus.OUTPUT_LC_NO_UPDATE;
								lcResult.m_velocity = 0;
								m_winnerCandidate = m_prevWinnerCandidate;
								// Rolling the packet time back makes the next calculateDeltaTime
								// span the held packets as well.
								LCRepository.m_lcGpsPacket.m_time -= LCRepository.m_deltaTime;
								LCRepository.m_lcGpsPacket.m_creationTime -= LCRepository.m_deltaTime;
								return true;
							}
							else
							{
								LCRepository.m_junctionDelayCount = 0;
								LCRepository.m_passedJunctions++;
							}
						}
					}
					
					// Past the junction limit the walk still continues inside a tunnel, because
					// m_isInTunnel overrides it.
					if (LCRepository.m_passedJunctions < LCRepository.MAX_PREDICTION_JUNCTIONS || LCRepository.m_isInTunnel)
					{
						int i;
						// The route continuation is looked up among existing children, then in the
						// shared lists, and created only as a last resort.
						for (i = 0; i < candidateToFollow.m_accessibleSuccessors.Length; i++)
						{
							if (candidateToFollow.m_accessibleSuccessors[i] != null && candidateToFollow.m_accessibleSuccessors[i].m_link.m_linkID == candidateToFollow.m_link.m_nextLink)
								break;
						}
						
						CandidateLink tempCandidate = null;
						if (i < candidateToFollow.m_accessibleSuccessors.Length)
						{
							tempCandidate = candidateToFollow.m_accessibleSuccessors[i];
						}
						else
						{
							tempCandidate = LCRepository.getCandidate(candidateToFollow.m_link.m_nextLink);
							if (tempCandidate == null)
							{
								tempCandidate = CandidateLink.newInstance(candidateToFollow.m_link.m_nextLink);
								bool isDestinationLink = LCRepository.m_repository.isDestinationLink(candidateToFollow.m_link.m_linkID);
								if (tempCandidate == null)
								{
									// At the destination link a missing successor is allowed and
									// prediction stops at the link end; elsewhere it ends
									// prediction with a warning.
									if (!isDestinationLink)
									{
										m_haveEnoughData = false;
										return false;
									}
								}
								else
								{
									candidateToFollow.addAccessibleSuccessor(tempCandidate, true);
								}
							}
							else
							{
								candidateToFollow.addAccessibleSuccessor(tempCandidate, false);
							}
						}
						
						// Inside a tunnel, prediction only follows successors that are tunnel
						// segments; otherwise it stops at the link end.
						if (tempCandidate != null && (!LCRepository.m_isInTunnel || tempCandidate.m_segment.m_visualType == Segment.VISUAL_TYPE_TUNNEL))
						{
							candidateToFollow = tempCandidate;
							if (candidateToFollow.m_link.m_linkID > 0)
							{
								pointIndex = 0;
							}
							else
							{
								// A reversed link is entered at its last piece, because it is
								// traversed from its final point backward.
								pointIndex = candidateToFollow.m_segment.m_nPoints - 2;
							}
							predictedDistanceOnLink = 0;
						}
						else
						{
							isPredictionDone = true;
							LCRepository.m_isEndOfTunnelReached = true;
						}
					}
					else
					{
						isPredictionDone = true;
						LCRepository.m_isEndOfTunnelReached = true;
					}
				}

				// The next piece length is reread, so the loop tests the remaining distance
				// against the piece it is now on.
				currentSegmentDistance = GeomUtils.pointToPointDistance(candidateToFollow.m_segment.m_xPoints[pointIndex], candidateToFollow.m_segment.m_yPoints[pointIndex], candidateToFollow.m_segment.m_xPoints[pointIndex + 1], candidateToFollow.m_segment.m_yPoints[pointIndex + 1]);
			}
			
			// The predicted link becomes the winner, so the next pass expands and predicts from
			// it.
			m_winnerCandidate = candidateToFollow;
			m_winnerCandidate.m_winnerLineIndex = pointIndex;
			lcResult.m_status = LCStatus.OUTPUT_LC_NO_UPDATE;
			lcResult.m_linkID = m_winnerCandidate.m_link.m_linkID;
			lcResult.m_isOnCurrentRoute = true;
			
			if (!isPredictionDone)
			{
				lcResult.m_distanceOnLink = traveledDistance + predictedDistanceOnLink;
				
				int prevPointX = candidateToFollow.m_segment.m_xPoints[pointIndex];
				int prevPointY = candidateToFollow.m_segment.m_yPoints[pointIndex];
				int nextPointX = candidateToFollow.m_segment.m_xPoints[pointIndex + 1];
				int nextPointY = candidateToFollow.m_segment.m_yPoints[pointIndex + 1];
				
				// The remainder becomes a fraction in ten-thousandths: 20 into a piece of 50 gives
				// 4000, placing the point 40 percent of the way along.
				int clampedTraveledDistance = (traveledDistance * 10000) / currentSegmentDistance;
				if (m_winnerCandidate.m_link.m_linkID > 0)
				{
					lcResult.m_heading = GeomUtils.calculateAzimuth(prevPointX, prevPointY, nextPointX, nextPointY);
					lcResult.m_xPosition = prevPointX + (clampedTraveledDistance * (nextPointX - prevPointX)) / 10000;
					lcResult.m_yPosition = prevPointY + (clampedTraveledDistance * (nextPointY - prevPointY)) / 10000;
				}
				else
				{
					// Reversed links interpolate from the later stored point toward the earlier
					// one and take the azimuth in that direction.
					lcResult.m_heading = GeomUtils.calculateAzimuth(nextPointX, nextPointY, prevPointX, prevPointY);
					lcResult.m_xPosition = nextPointX + (clampedTraveledDistance * (prevPointX - nextPointX)) / 10000;
					lcResult.m_yPosition = nextPointY + (clampedTraveledDistance * (prevPointY - nextPointY)) / 10000;
				}
				
				lcResult.m_velocity = LCRepository.m_lastReliableVelocity;
			}
			else
			{
				// A stopped prediction places the point at the link's travel end with speed 0, and
				// the heading of its last piece.
				lcResult.m_distanceOnLink = candidateToFollow.m_length;
				if (m_winnerCandidate.m_link.m_linkID > 0)
				{
					pointIndex = candidateToFollow.m_segment.m_nPoints - 2;
					lcResult.m_heading = GeomUtils.calculateAzimuth(candidateToFollow.m_segment.m_xPoints[pointIndex], candidateToFollow.m_segment.m_yPoints[pointIndex], candidateToFollow.m_segment.m_xPoints[pointIndex + 1], candidateToFollow.m_segment.m_yPoints[pointIndex + 1]);
					lcResult.m_xPosition = candidateToFollow.m_segment.m_xPoints[pointIndex + 1];
					lcResult.m_yPosition = candidateToFollow.m_segment.m_yPoints[pointIndex + 1];
				}
				else
				{
					lcResult.m_heading = GeomUtils.calculateAzimuth(candidateToFollow.m_segment.m_xPoints[1], candidateToFollow.m_segment.m_yPoints[1], candidateToFollow.m_segment.m_xPoints[0], candidateToFollow.m_segment.m_yPoints[0]);
					lcResult.m_xPosition = candidateToFollow.m_segment.m_xPoints[0];
					lcResult.m_yPosition = candidateToFollow.m_segment.m_yPoints[0];
				}
				
				lcResult.m_velocity = 0;
			}

			return true;
		}
		

		/// <summary>
		/// NOTE: Native: should_count_junction_in_motion_predict
		/// </summary>
		/// <param name="lcResult">Location Corrector result</param>
		/// <returns>the validation status</returns>
		private bool shouldCountJunctionInMotionPredict( LCResult lcResult )
		{
			bool shouldCount = true;
			int arrowCount = 0;
			
			// Only tunnel links are checked; a non-tunnel link, or a failed fill, counts the
			// junction.
			if (LCRepository.m_repository.fillSegment(lcResult.m_linkID, m_workSegment) == 1 && m_workSegment.m_visualType == Segment.VISUAL_TYPE_TUNNEL && LCRepository.m_repository.fillLink(lcResult.m_linkID, m_workLink) == 1)
			{
				for (int i = 0; i < m_workLink.m_numSuccessors; i++)
				{
					if (LCRepository.m_repository.fillSegment(m_workLink.m_successors[i], m_workSegment) == 1 && m_workSegment.m_visualType == Segment.VISUAL_TYPE_TUNNEL)
						arrowCount++;
				}
				// Exactly two tunnel successors counts as passing through the tunnel, so this
				// junction is not counted.
				if (arrowCount == 2)
					shouldCount = false;
			}
			
			return shouldCount;
		}
		

		/// <summary>
		/// NOTE: Native: calculate_extra_information
		/// </summary>
		private void  calculateExtraInformation( LCResult lcResult )
		{
			// Destination figures are only produced for OK and NO_UPDATE results, which both come
			// with a winner.
			if (lcResult.m_status == LCStatus.OUTPUT_LC_OK || lcResult.m_status == LCStatus.OUTPUT_LC_NO_UPDATE)
			{
				if (LCRepository.m_repository.isDestinationLink(m_winnerCandidate.m_link.m_linkID))
				{
					lcResult.m_distanceToDestination = m_winnerCandidate.m_link.m_distanceToDestination - lcResult.m_distanceOnLink;
					int linkDistanceToDestination = m_winnerCandidate.m_link.m_distanceToDestination;
					if (linkDistanceToDestination != 0)
					{
						// On the destination link, time scales with the remaining share of
						// distance: time 120 over distance 60 with 30 left gives 60.
						lcResult.m_timeToDestination = (m_winnerCandidate.m_link.m_timeToDestination * lcResult.m_distanceToDestination) / linkDistanceToDestination;
					}
				}
				else if (m_winnerCandidate.m_link.m_isFullLink)
				{
					lcResult.m_distanceToDestination = m_winnerCandidate.m_link.m_distanceToDestination - lcResult.m_distanceOnLink;
					
					if (LCRepository.m_repository.fillLink(m_winnerCandidate.m_link.m_nextLink, m_workLink) == 1)
					{
						// Time is interpolated between this link's time and the next link's: 100
						// and 80, with 25 done of 50, gives 100 - 20 * 25 / 50 = 90.
						lcResult.m_timeToDestination = m_winnerCandidate.m_link.m_timeToDestination - ((m_winnerCandidate.m_link.m_timeToDestination - m_workLink.m_timeToDestination) * lcResult.m_distanceOnLink) / m_winnerCandidate.m_length;
					}
					else
					{
						//workaround for destination detection
						lcResult.m_timeToDestination = m_winnerCandidate.m_link.m_timeToDestination;
					}
				}
			}
			else if (lcResult.m_status == LCStatus.OUTPUT_LC_OUTOFCORRIDOR || lcResult.m_status == LCStatus.OUTPUT_LC_OFFROUTE)
			{
				// Off-route results aim at the point DISTANCE_AHEAD past the closest route
				// position that calculateEntryLink found.
				LCRepository.m_repository.fillSegment(LCRepository.m_closestRouteLinkID, m_workSegment);
				int[] pointOnCorridor = TopologyUtil.getPositionFromLinkDistance(m_workSegment, LCRepository.m_closestRouteLinkID > 0, LCRepository.m_distOnClosestRouteLink + LCRepository.DISTANCE_AHEAD);
				
				// calculate the distance and heading towards the corridor
				if (m_winnerCandidate == null)
					lcResult.m_headingToCorridor = GeomUtils.calculateAzimuth(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], pointOnCorridor[0], pointOnCorridor[1]);
				else
					lcResult.m_headingToCorridor = GeomUtils.calculateAzimuth(lcResult.m_xPosition, lcResult.m_yPosition, pointOnCorridor[0], pointOnCorridor[1]);
				
				// The distance to the corridor is measured from the projected fix even when a
				// winner's position is used for the heading.
				lcResult.m_distanceToCorridor = GeomUtils.pointToPointDistance(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], pointOnCorridor[0], pointOnCorridor[1]);
				lcResult.m_entryLinkID = LCRepository.m_closestEntryLinkID;
				lcResult.m_closestRouteSegID = LCRepository.m_closestRouteLinkID > 0?LCRepository.m_closestRouteLinkID:- LCRepository.m_closestRouteLinkID;
			}
		}
		

		/// <summary>
		/// NOTE: Native: calculate_entry_link
		/// </summary>
		/// <returns>validation status</returns>
		private bool calculateEntryLink()
		{
			if (!LCRepository.m_isClosestEntryLinkCalculated)
			{
				// The first search uses the largest of the corridor, origin and destination radii;
				// later passes search within 100 of the previous closest point.
				int maxRadius = System.Math.Max(LCRepository.m_corridorRadius, System.Math.Max(LCRepository.m_originRadius, LCRepository.m_destinationRadius));
				if (!findClosestPointOnRoute(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], maxRadius))
					return false;
				LCRepository.m_isClosestEntryLinkCalculated = true;
			}
			else
			{
				if (!findClosestPointOnRoute(LCRepository.m_closestPointOnRoute[0], LCRepository.m_closestPointOnRoute[1], 100))
					return false;
			}
			return true;
		}
		

		/// <summary>
		/// NOTE: Native: find_closest_point_on_route
		/// </summary>
		/// <param name="centerX">the center X point</param>
		/// <param name="centerY">the center Y point</param>
		/// <param name="radius">the radius</param>
		/// <returns>validation status</returns>
		private bool findClosestPointOnRoute( int centerX, int centerY, int radius )
		{
			int linkID = findClosestSegmentOnRoute(centerX, centerY, radius);
			// With a full route and nothing found nearby, the origin link is used so guidance
			// still has a target.
			if (linkID == 0 && LCRepository.m_repository.hasFullRoute())
			{
				int originLinkID = LCRepository.m_repository.getOriginLinkID();
				linkID = originLinkID > 0?originLinkID:- originLinkID;
			}
			
			if (LCRepository.m_repository.fillLink(linkID, m_workLink) == 1)
			{
				// The sign records direction: positive for a full route link, negative otherwise.
				if (m_workLink.m_isFullLink)
					LCRepository.m_closestRouteLinkID = linkID;
				else
					LCRepository.m_closestRouteLinkID = - linkID;
			}
			else
			{
				return false;
			}
			
			LCRepository.m_repository.fillSegment(linkID, m_workSegment);
			// The fix is projected onto the segment in its stored direction, so for a negative ID
			// the distance is turned around using the segment length.
			TopologyUtil.projectPointOntoLink(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1], m_workSegment, true, LCRepository.m_tmpResult);
			
			LCRepository.m_closestPointOnRoute[0] = LCRepository.m_tmpResult[0];
			LCRepository.m_closestPointOnRoute[1] = LCRepository.m_tmpResult[1];
			if (LCRepository.m_closestRouteLinkID > 0)
				LCRepository.m_distOnClosestRouteLink = LCRepository.m_tmpResult[2];
			else
				LCRepository.m_distOnClosestRouteLink = LCRepository.m_repository.calcSegmentLength(m_workSegment.m_rID) - LCRepository.m_tmpResult[2];

			return true;
		}
		

		/// <summary>
		/// Returns the candidate root links in the list
		/// </summary>
		/// <returns>the list of candidate root links</returns>
		public virtual CandidateLink[] getCandidateRoots()
		{
			// The returned array is the shared LCRepository array itself; only indexes up to
			// m_lastCandidateRoot are current, and slots past it may be null.
			return LCRepository.m_candidateRoots;
		}
		

		/// <summary>
		/// Returns the candidate links in the list
		/// </summary>
		/// <returns>the list of candidate links</returns>
		public virtual CandidateLink[] getCandidateLinks()
		{
			// Returns the shared array; only indexes up to m_lastCandidateLink are current.
			return LCRepository.m_candidateLinks;
		}

		/// <summary>
		/// Drops all GPS history and candidates without stopping navigation, so the next valid fix
		/// has no previous winner and rebuilds through reset.
		/// </summary>
		public virtual void resetGPSdata()
		{
			LCRepository.resetGPSdata();
			LCRepository.clearAllCandidates();
			LCRepository.clearAll();
			m_winnerCandidate = null;
			m_prevWinnerCandidate = null;
			m_secondaryWinnerCandidate = null;
		}
	}
}

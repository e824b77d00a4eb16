/*
 * Holds the static state shared by the link-matching code: the repository and topology helpers,
 * the CandidateLink pool, the candidate root and link arrays, the current and previous GPS
 * packets, status flags and tuning constants. Each array holds entries at indexes 0 through its
 * last-index field, with -1 meaning empty. init must run before any CandidateLink is created or
 * disposed, since it allocates the pool and arrays; initMode then copies the car or pedestrian set
 * of weights into the public fields that scoring reads. clearAllCandidates returns every candidate
 * to the pool, and clearAll discards the pool and resets the remaining route state.
 */
using System;
using selnovia.common.repository;
using selnovia.common.util;
using selnovia.common.gps;

namespace selnovia.lc
{
    public class LCRepository
    {
        /// <summary>
        /// Source of links, segments, lengths, next-link and distance-to-destination lookups used
        /// by CandidateLink.
        /// </summary>
        static internal IRepository m_repository;
        static internal TopologyUtil m_topoUtil;
        static internal AClipData m_clip;
        
         public static int s_PED_ATTACH_DISTANCE = 15;
         public static int s_PED_ATTACH_DISTANCE_JUNCTION = 30;
         public static int s_PED_DETACH_BUFFER = 5;

        public const bool DEBUG = false;
        public const bool GPS_DEBUG = false;
        public const int GPS_MAX_VALID_ERROR_RADIUS = 51;
        public const int GPS_MIN_VALID_SAT_NUM = 5;
        public const bool GPS_DO_FIX_HEADING = false;
        public const int GPS_STOP_DETECTION_BREAK_COUNTER = 3;
        public const int GPS_MAX_VALID_SPEED = 700;
        public const bool IS_PARAGON = false;
        //default probability parameters
        const int CAR_DISTANCE_PROBABILITY_WEIGHT = 30;
        const int CAR_HEADING_PROBABILITY_WEIGHT = 30;
        const int CAR_DRIVING_RESTRICTION_BONUS_WEIGHT = 10;
        const int CAR_SPEED_RESTRICTION_BONUS_WEIGHT = 10;
        const int CAR_ROUTE_PERSISTENT_BONUS_WEIGHT = 20;
        const int PED_DISTANCE_PROBABILITY_WEIGHT = 20;
        const int PED_HEADING_PROBABILITY_WEIGHT = 5;
        const int PED_DRIVING_RESTRICTION_BONUS_WEIGHT = 10;
        const int PED_SPEED_RESTRICTION_BONUS_WEIGHT = 0;
        const int PED_ROUTE_PERSISTENT_BONUS_WEIGHT = 50;
        /// <summary>
        /// Added raw, unweighted, to every score of a winner-path candidate.
        /// </summary>
        const int CAR_WINNER_PATH_BONUS = 1000;
        const int PED_WINNER_PATH_BONUS = 0;

        //candidate root route related parameters
        public const int ROUTE_BONUS = 500;
        //road side related paramters
        public const int ROAD_SIDE_BONUS = 3;
        /// <summary>
        /// Pieces and end points farther than 70 from the projected point are not scored;
        /// comparisons use the squared form 4900.
        /// </summary>
        public const int COVER_RADIUS = 70;
        public const int COVER_SQR_RADIUS = COVER_RADIUS * COVER_RADIUS;
        /// <summary>
        /// Heading differences of 60 or more score 0; the squared form is 3600 and is the divisor
        /// in the heading formula.
        /// </summary>
        public const int MAX_ANGLE_DIFF = 60;
        public const int SQR_MAX_ANGLE_DIFF = MAX_ANGLE_DIFF * MAX_ANGLE_DIFF;
        /// <summary>
        /// Squared form, 100*100 = 10000, for comparison with squared distances.
        /// </summary>
        public const int SQR_START_OF_ROUTE_RADIUS = 100 * 100;
        public const int START_OF_ROUTE_MAX_VELOCITY = 150;
        //route constraints related parameters
        public const int MAX_ROUTE_PERSISTENCE = 10;
        //GPS error reliability test parameters
        const int CAR_VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING = 23;
        const int PED_VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING = 0;
        //Parking Alert related parameters
        public const int PARKING_MIN_HEADING_PROB = 9500;
        public const int PARKING_MIN_DIST_PROB_WITH_HEADING = 6000;
        public const int PARKING_MIN_DIST_PROB_WITHOUT_HEADING = 8000;
        public const int PARKING_MIN_HEADING_PROB_PARAGON = 8500;
        public const int PARKING_MIN_DIST_PROB_WITH_HEADING_PARAGON = 6000;
        public const int PARKING_MIN_DIST_PROB_WITHOUT_HEADING_PARAGON = 7500;

        //error range related parameters
        public const int MAX_ERROR_RANGE = 70;
        const int CAR_MIN_ERROR_RANGE = 20;
        const int PED_MIN_ERROR_RANGE = 40;
        //prediction related parameters
        public const int MAX_PREDICTION_JUNCTIONS = 10;
        public const long MAX_PREDICTION_TIME = Int64.MaxValue;
        public const int MAX_CONSECUTIVE_NULL_PACKETS = 20;
        public const int JUNCTION_DELAY = 2;
        //speed and heading change parameters
        const int CAR_MAX_SPEED_CHANGE_PER_SEC = 55;
        const int CAR_MAX_HEADING_CHANGE_PER_SEC = 30;
        const int PED_MAX_SPEED_CHANGE_PER_SEC = 55;
        const int PED_MAX_HEADING_CHANGE_PER_SEC = 361;
        //stop detection parameters
        const int CAR_MAX_SPEED_TO_STOP_DETECTION = 23;
        const int CAR_MIN_SPEED_TO_STOP_DETECTION = 9;
        const int PED_MAX_SPEED_TO_STOP_DETECTION = 0;
        const int PED_MIN_SPEED_TO_STOP_DETECTION = 0;
        public const int DISTANCE_AHEAD = 50;

        //		statically allocated objects
        static internal CandidateLink[] m_candidateLinksPool = null;

        static internal int m_lastCandidateInPool = -1;
        /// <summary>
        /// Candidate roots, searched by getCandidate after the candidate links.
        /// </summary>
        static internal CandidateLink[] m_candidateRoots = null;
        static internal int m_lastCandidateRoot = -1; //last used index for candidate roots
        /// <summary>
        /// Candidates added as successors; removal swaps in the last entry so indexes up to
        /// m_lastCandidateLink stay filled.
        /// </summary>
        static internal CandidateLink[] m_candidateLinks = null;
        static internal int m_lastCandidateLink = -1; //last used index for candidate links
        static internal int[] m_originPoint = null;
        static internal int[] m_destinationPoint = null;
        static internal int m_corridorRadius = 0;
        static internal int m_originRadius = 0;
        static internal int m_destinationRadius = 0;

        static internal int[] m_originGPSPoint = new int[2];
        /// <summary>
        /// Square of the current error range, where distance probability reaches 0; a value of 0
        /// makes every distance score 0.
        /// </summary>
        public static int m_sqrErrorRange;

        static internal GPSPacket m_lcGpsPacket = new GPSPacket();
        static internal GPSPacket m_prevGpsPacket = new GPSPacket();

        //				parameter indicating whether we are at a stopped mode
        static internal int m_ignoredStoppedGpsPacketCounter = 0;
        //	projedted gps point on winner link
        static internal int[] m_projectedGPSPoint = new int[2];
        //		parameter indicating how persistent passed links have been
        static internal int m_routePersistenceCount = 0;
        /// <summary>
        /// Added raw to every score of a candidate on the winner route.
        /// </summary>
        static internal int m_routePersistenceBonus = 0;
        //		parameter indicating how much travel outside a winner link is allowed
        static internal int m_maxTravelOutOfCover = 0;

        //		reliable variables
        public static bool m_isInStop = false;
        public static bool m_isHeadingReliable = false;
        public static bool m_isStartOfRoute = false;
        /// <summary>
        /// Heading in degrees; any negative value makes scoring skip the heading term.
        /// </summary>
        public static int m_lastReliableHeading = -1;
        public static int m_lastReliableVelocity = -1;
        public static int m_deltaTime = -1;
        /// <summary>
        /// A winner-path piece or link lying within this distance earns the speed bonus.
        /// </summary>
        public static int m_traveledDistance = 0;
        //		parameter indicating whether we shoukd stop using dynamic error correction
        public static bool m_useDiffCorrection = false;
        //		parameter indicating whether we are out of pre-set corridor
        public static bool m_isOutOfCorridor = false;
        //		null links are given status
        public static bool m_isClosestEntryLinkCalculated = false;
        public static int m_closestRouteLinkID = 0;
        public static int m_distOnClosestRouteLink = -1;
        public static int[] m_closestPointOnRoute = new int[2];
        public static int m_closestEntryLinkID = 0;
        public static int[] m_closestEntryPoint = new int[2]; //contains projection of incorrect route point
        public static int m_passedJunctions = 0; 		//number of junctions for which getLinkRecovered is called
        public static long m_predictionTimeElapsed = 0 * 1000;	    //time passed since getLinkPassed is called
        //		tunnel handling variables
        public static bool m_isInTunnel = false;
        public static bool m_isEndOfTunnelReached = false;
        public static int m_numConsecutiveNullPackets = 0;
        public static int m_junctionDelayCount = 0;
        /// <summary>
        /// Turns on the heading fold and the road-side bonus in CandidateLink scoring.
        /// </summary>
        public static bool m_isPedestrian = false;
        /// <summary>
        /// Three-int buffer written by TopologyUtil.projectPointOntoLink; index 2 is read as the
        /// distance remaining on the link.
        /// </summary>
        static internal int[] m_tmpResult = null;

        //Pedestrian Specific Configs       
        public static int WINNER_PATH_BONUS = CAR_WINNER_PATH_BONUS;
        public static int DISTANCE_PROBABILITY_WEIGHT =
                PED_DISTANCE_PROBABILITY_WEIGHT;
        public static int HEADING_PROBABILITY_WEIGHT =
                PED_HEADING_PROBABILITY_WEIGHT;
        public static int DRIVING_RESTRICTION_BONUS_WEIGHT =
                PED_DRIVING_RESTRICTION_BONUS_WEIGHT;
        public static int SPEED_RESTRICTION_BONUS_WEIGHT =
                PED_SPEED_RESTRICTION_BONUS_WEIGHT;
        public static int ROUTE_PERSISTENT_BONUS_WEIGHT =
                PED_ROUTE_PERSISTENT_BONUS_WEIGHT;
        public static int VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING =
                PED_VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING;
        public static int MIN_ERROR_RANGE = PED_MIN_ERROR_RANGE;
        public static int MAX_SPEED_CHANGE_PER_SEC = PED_MAX_SPEED_CHANGE_PER_SEC;
        public static int MAX_HEADING_CHANGE_PER_SEC = PED_MAX_HEADING_CHANGE_PER_SEC;
        public static int MAX_SPEED_TO_STOP_DETECTION = PED_MAX_SPEED_TO_STOP_DETECTION;
        public static int MIN_SPEED_TO_STOP_DETECTION = PED_MIN_SPEED_TO_STOP_DETECTION;

        /// <summary>
        /// Allocates the pool and arrays that CandidateLink.newInstance, Dispose and
        /// addAccessibleSuccessor index into.
        /// </summary>
        public static void init()
        {
            m_candidateLinksPool = new CandidateLink[150];
            // Sized 10+2*10 = 30.
            m_candidateRoots = new CandidateLink[10+2*MAX_PREDICTION_JUNCTIONS];
            m_candidateLinks = new CandidateLink[150];
            m_tmpResult = new int[3];
        }

        public static void initMode(bool isPedestrian)
        {
            // Speed change per second is 55 in both modes, while heading change per second is 30
            // for cars and 361 for pedestrians.
            m_isPedestrian = isPedestrian;
            //Pedestrian
            if (m_isPedestrian)
            {
                WINNER_PATH_BONUS = PED_WINNER_PATH_BONUS;
                DISTANCE_PROBABILITY_WEIGHT = PED_DISTANCE_PROBABILITY_WEIGHT;
                HEADING_PROBABILITY_WEIGHT = PED_HEADING_PROBABILITY_WEIGHT;
                DRIVING_RESTRICTION_BONUS_WEIGHT = PED_DRIVING_RESTRICTION_BONUS_WEIGHT;
                SPEED_RESTRICTION_BONUS_WEIGHT = PED_SPEED_RESTRICTION_BONUS_WEIGHT;
                ROUTE_PERSISTENT_BONUS_WEIGHT = PED_ROUTE_PERSISTENT_BONUS_WEIGHT;
                VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING = PED_VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING;
                MIN_ERROR_RANGE = PED_MIN_ERROR_RANGE;
                MAX_SPEED_TO_STOP_DETECTION = PED_MAX_SPEED_TO_STOP_DETECTION;
                MIN_SPEED_TO_STOP_DETECTION = PED_MIN_SPEED_TO_STOP_DETECTION;
                MAX_SPEED_CHANGE_PER_SEC = PED_MAX_SPEED_CHANGE_PER_SEC;
                MAX_HEADING_CHANGE_PER_SEC = PED_MAX_HEADING_CHANGE_PER_SEC;
            }
            //Auto
            else
            {
                WINNER_PATH_BONUS = CAR_WINNER_PATH_BONUS;
                DISTANCE_PROBABILITY_WEIGHT = CAR_DISTANCE_PROBABILITY_WEIGHT;
                HEADING_PROBABILITY_WEIGHT = CAR_HEADING_PROBABILITY_WEIGHT;
                DRIVING_RESTRICTION_BONUS_WEIGHT = CAR_DRIVING_RESTRICTION_BONUS_WEIGHT;
                SPEED_RESTRICTION_BONUS_WEIGHT = CAR_SPEED_RESTRICTION_BONUS_WEIGHT;
                ROUTE_PERSISTENT_BONUS_WEIGHT = CAR_ROUTE_PERSISTENT_BONUS_WEIGHT;
                VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING = CAR_VELOCITY_THRESHOLD_FOR_RELIABLE_HEADING;
                MIN_ERROR_RANGE = CAR_MIN_ERROR_RANGE;
                MAX_SPEED_TO_STOP_DETECTION = CAR_MAX_SPEED_TO_STOP_DETECTION;
                MIN_SPEED_TO_STOP_DETECTION = CAR_MIN_SPEED_TO_STOP_DETECTION;
                MAX_SPEED_CHANGE_PER_SEC = CAR_MAX_SPEED_CHANGE_PER_SEC;
                MAX_HEADING_CHANGE_PER_SEC = CAR_MAX_HEADING_CHANGE_PER_SEC;
            }
        }
        //      Called by auto-router to clean route calculation when switching modes
        internal static void stopRoute()
        {
            // Order matters: clearAllCandidates first moves every candidate into the pool so
            // clearAll's pool loop clears them, and initMode(true) then leaves pedestrian weights
            // in place.
            clearAllCandidates(); clearAll(); resetGPSdata(); initMode(true);
        }

        /// <summary>
        /// Returns the Candidate Link corresponding to the linkID given.
        /// </summary>
        
        public static CandidateLink getCandidate(int linkID)
        {
            // Searches candidate links first, then roots, so a link in both returns the
            // candidate-link entry; null when neither holds it.
            int i = 0;
            while ((i <= m_lastCandidateLink) &&
                    ((m_candidateLinks[i] == null)
                    || (m_candidateLinks[i].m_link.m_linkID != linkID)))
            {
                i++;
            }
            if (i <= m_lastCandidateLink)
            {
                return m_candidateLinks[i];
            }

            //If not find, search in root list
            i = 0;
            while ((i <= m_lastCandidateRoot)
                    && ((m_candidateRoots[i] == null)
                    || (m_candidateRoots[i].m_link.m_linkID != linkID)))
            {
                i++;
            }
            if (i <= m_lastCandidateRoot)
            {
                return m_candidateRoots[i];
            }
            return null;
        }

        /// <summary>
        /// Clears candidate roots and breadth first candidates
        /// </summary>
        public static void clearAllCandidates()
        {
            // Forcing refCount to 0 makes each Dispose pool the object even while successor slots
            // point at it. Slots are not nulled; resetting the last indexes hides them. Every slot
            // up to each last index is dereferenced.
            int i;
            for (i = 0; i <= m_lastCandidateRoot; i++)
            {
                m_candidateRoots[i].m_refCount = 0;
                m_candidateRoots[i].Dispose();
            }
            m_lastCandidateRoot = -1;
            for (i = 0; i <= m_lastCandidateLink; i++)
            {
                m_candidateLinks[i].m_refCount = 0;
                m_candidateLinks[i].Dispose();
            }
            m_lastCandidateLink = -1;
        }

        /// <summary>
        /// Resets all lc parameters
        /// </summary>
        public static void clearAll()
        {
            // Heading, velocity, pedestrian mode and error range are left as they are;
            // resetGPSdata and initMode cover packets and mode.
            int i;
            //unallocate all variables
            //unallocate candidate links
            for (i = 0; i <= m_lastCandidateInPool; i++)
            {
                // Each pooled object loses its link, segment and slots, and the pool itself is
                // dropped, so later candidates are newly allocated.
                m_candidateLinksPool[i].clear();
                m_candidateLinksPool[i] = null;
            }
            m_candidateLinksPool = new CandidateLink[150];
            m_lastCandidateInPool = -1;
            //unallocate candidate roots
            m_candidateRoots = new CandidateLink[MAX_PREDICTION_JUNCTIONS * 2];
            m_lastCandidateRoot = -1;
            //unallocate candidate section
            for (i = 0; i <= m_lastCandidateLink; i++)
            {
                // Candidates still listed here are cleared, not pooled.
                m_candidateLinks[i].clear();
                m_candidateLinks[i] = null;
            }
            m_candidateLinks = null;
            m_candidateLinks = new CandidateLink[100];
            m_lastCandidateLink = -1;
            //unallocate book keeping variables
            m_originPoint = null;
            m_destinationPoint = null;
            m_corridorRadius = 0;
            m_originRadius = 0;
            m_destinationRadius = 0;

            m_originGPSPoint = new int[2];
            m_projectedGPSPoint = new int[2];
            m_routePersistenceCount = 0;
            m_routePersistenceBonus = 0;
            m_maxTravelOutOfCover = 0;
            m_isInStop = false;
            m_isStartOfRoute = false;
            m_traveledDistance = 0;
            m_useDiffCorrection = false;
            m_isOutOfCorridor = false;

            m_isClosestEntryLinkCalculated = false;
            m_closestRouteLinkID = 0;
            m_distOnClosestRouteLink = -1;
            m_closestPointOnRoute = new int[2];
            m_closestEntryLinkID = 0;
            m_closestEntryPoint = new int[2];
            m_passedJunctions = 0;
            m_predictionTimeElapsed = 0 * 1000;
            m_isInTunnel = false;
            m_isEndOfTunnelReached = false;
            m_numConsecutiveNullPackets = 0;
        }

        public static void resetGPSdata()
        {
            // Resets both GPS packets and the stopped-packet counter.
            m_lcGpsPacket.reset();
            m_prevGpsPacket.reset();
            m_ignoredStoppedGpsPacketCounter = 0;
        }

        public static void dumpCandidates(String title)
        {
            // Prints the title, then every root, then every candidate link, each through toStr.
            Console.WriteLine(title);
            for (int i = 0; i <= m_lastCandidateRoot; i++)
            {
                Console.WriteLine("root " + m_candidateRoots[i].toStr());
            }
            for (int i = 0; i <= m_lastCandidateLink; i++)
            {
                Console.WriteLine("link " + m_candidateLinks[i].toStr());
            }
        }
    }
}

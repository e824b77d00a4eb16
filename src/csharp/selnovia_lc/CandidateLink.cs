/*
 * Scores one directed road link as a match for the current projected GPS position and keeps
 * instances in a shared object pool. The sign of a link ID picks the travel direction: positive
 * walks the segment points from first to last, negative from last to first. Instances come from
 * newInstance, which reuses pooled objects held in LCRepository, and go back through Dispose once
 * no successor slot holds them. Successor slots with reference counts tie candidates into a graph,
 * and removing a successor cascades through its own successors. calculateProbability scores each
 * polyline piece, then considerEndPointProbability can raise that score using the link's end point
 * and a successor's direction.
 */
using System;
using System.Linq;
using selnovia.common.repository;
using selnovia.common.util;

namespace selnovia.lc
{
    public class CandidateLink
    {
        /// <summary>
        /// Filled by the repository in newInstance(int); the sign of its m_linkID gives the travel
        /// direction, and the ID is the key for every lookup here.
        /// </summary>
        public Link m_link = new Link();
        /// <summary>
        /// Polyline of the link: m_nPoints points in m_xPoints/m_yPoints, where points i and i+1
        /// form piece i for scoring.
        /// </summary>
        public Segment m_segment = new Segment();
        /// <summary>
        /// Best score so far, -1 when no piece lay within the cover radius; calculateProbability
        /// resets it and both scoring methods only raise it.
        /// </summary>
        public int m_probability = -1;
        /// <summary>
        /// Index i of the winning piece (points i and i+1), or -1 with no match.
        /// </summary>
        public int m_winnerLineIndex = -1;
        /// <summary>
        /// Azimuth of the winning piece in travel direction, or after an end-point win the last
        /// reliable heading (int.MinValue when that heading was not accepted).
        /// </summary>
        public int m_winnerAzimuth = int.MaxValue;
        /// <summary>
        /// Along-travel distance from the previous position to the link start; reset to
        /// int.MaxValue on reuse, and the scoring methods add piece lengths to it to place each
        /// piece against the travelled distance.
        /// </summary>
        public int m_distanceFromPrevPosition = int.MaxValue;

        public bool m_isExpanded;
        /// <summary>
        /// Fixed-size slots; a null slot is free, and the array is kept across pool reuse when it
        /// is large enough.
        /// </summary>
        public CandidateLink[] m_accessibleSuccessors;
        /// <summary>
        /// Adds WINNER_PATH_BONUS to every score and makes the travelled-distance bonus possible.
        /// </summary>
        public bool m_isOnWinnerPath;
        /// <summary>
        /// Adds the current route persistence bonus to every score.
        /// </summary>
        public bool m_isOnWinnerRoute;
        /// <summary>
        /// Number of successor slots that point at this object; Dispose pools it only at zero or
        /// below.
        /// </summary>
        public sbyte m_refCount;
        public int m_cycleCount;
        /// <summary>
        /// Length from getRouteLinkLength; starts reverse-direction distance at the far end and
        /// splits the link in the road-side test.
        /// </summary>
        public int m_length;

        /// <summary>
        /// Private, so instances come only from newInstance().
        /// </summary>
        CandidateLink()
        {
        }

        /// <summary>
        /// Drops link, segment and successor references so the object can no longer be scored;
        /// LCRepository.clearAll calls it on pooled objects before discarding the pool.
        /// </summary>
        internal virtual void clear()
        {
            m_accessibleSuccessors = null;
            m_link = null;
            m_segment = null;
        }

        /// <summary>
        /// Takes the top pool entry when the top index is above zero, else allocates. Only
        /// distance, flags and cycle count are reset here; link, segment and slots are refilled by
        /// newInstance(int), and probability and winner fields keep old values until
        /// calculateProbability runs.
        /// </summary>
        static CandidateLink newInstance()
        {
            CandidateLink result = null;
            if (LCRepository.m_lastCandidateInPool > 0)
            {
                result = LCRepository.m_candidateLinksPool[LCRepository.m_lastCandidateInPool];
                // Nulling the slot keeps the pool from referencing an object in use.
                LCRepository.m_candidateLinksPool[LCRepository.m_lastCandidateInPool] = null;
                LCRepository.m_lastCandidateInPool--;
                result.m_distanceFromPrevPosition = int.MaxValue;
                result.m_isExpanded = false;
                result.m_isOnWinnerPath = false;
                result.m_isOnWinnerRoute = false;
                result.m_cycleCount = 0;
            }
            else
            {
                result = new CandidateLink();
            }
            return result;
        }

        /// <summary>
        /// Builds a candidate for linkID; fillLink and fillSegment must each return 1, or the
        /// object goes back to the pool and null is returned.
        /// </summary>
        public static CandidateLink newInstance(int linkID)
        {
            CandidateLink result = newInstance();
            if ((LCRepository.m_repository.fillLink(linkID, result.m_link)) != 1)
            {
                result.Dispose();
                return null;
            }
            if ((LCRepository.m_repository.fillSegment(linkID, result.m_segment)) != 1)
            {
                result.Dispose();
                return null;
            }
            int numOfAccessibleSuccessors = result.m_link.getNumOfAccessibleSuccessors();
            // Reuse the slot array when it fits, else allocate at least three slots: 5 successors
            // with 3 slots gives a new array of 5, while 2 successors and no array gives 3.
            if (result.m_accessibleSuccessors == null
                        || numOfAccessibleSuccessors > result.m_accessibleSuccessors.Length)
            {
                result.m_accessibleSuccessors = new CandidateLink[
                        Math.Max(numOfAccessibleSuccessors, 3)];
            }
            else
            {
                // Old slots are nulled without changing the reference counts of whatever they
                // held.
                for (int i = 0; i < result.m_accessibleSuccessors.Length; i++)
                {
                    result.m_accessibleSuccessors[i] = null;
                }
            }
            result.m_length = LCRepository.m_repository.getRouteLinkLength(linkID);
            return result;
        }

        /// <summary>
        /// Pools the object only when no successor slot holds it. When the top index is at the last
        /// slot, the top entry is dropped and this object takes its place, so a full pool of 150
        /// keeps its size.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_refCount <= 0)
            {
                if (m_segment != null)
                {
                    m_segment.reset();
                }
                if (LCRepository.m_lastCandidateInPool == LCRepository.m_candidateLinksPool.Length - 1)
                {
                    LCRepository.m_candidateLinksPool[LCRepository.m_lastCandidateInPool] = null;
                    LCRepository.m_lastCandidateInPool--;
                }
                LCRepository.m_lastCandidateInPool++;
                LCRepository.m_candidateLinksPool[LCRepository.m_lastCandidateInPool] = this;
                // Set to zero so a negative count left by extra removals does not carry over into
                // reuse.
                m_refCount = 0;
            }
        }

        /// <summary>
        /// Adds successor to accessibleSuccessors if it does not exist. 
        /// Increases refCount for it. If it is new then also adds into candidateLinks
        /// </summary>	
        public virtual bool addAccessibleSuccessor(CandidateLink successor,
                    bool isNewCandidate)
        {
            int i;
            //if is already present return true
            int firstAvailableIndex = -1;
            // One pass both detects a successor with the same link ID and finds the first free
            // slot; a duplicate returns true without touching its reference count.
            for (i = 0; i < m_accessibleSuccessors.Length; i++)
            {
                if (m_accessibleSuccessors[i] == null)
                {
                    if (firstAvailableIndex == -1)
                    {
                        firstAvailableIndex = i;
                    }
                    continue;
                }
                if (m_accessibleSuccessors[i].m_link.m_linkID == successor.m_link.m_linkID)
                {
                    return true;
                }
            }
            //shouldn't happen
            if (firstAvailableIndex == -1)
            {
                // With every slot full nothing is changed.
                return false;
            }
            m_accessibleSuccessors[firstAvailableIndex] = successor;
            successor.m_refCount++;
            if (isNewCandidate)
            {
                // New candidates are appended after the last used index of the shared candidate
                // list.
                LCRepository.m_lastCandidateLink++;
                LCRepository.m_candidateLinks[LCRepository.m_lastCandidateLink] = successor;
            }
            return true;
        }

        public virtual CandidateLink removeAccessibleSuccessor(int index)
        {
            // Empties slot index and drops one reference. At zero the successor is swap-removed
            // from LCRepository.m_candidateLinks, its own successors are released the same way,
            // and it is pooled; the returned object may already be back in the pool.
            if (index < 0 || index >= m_accessibleSuccessors.Length
                        || m_accessibleSuccessors[index] == null)
            {
                return null;
            }
            CandidateLink successor = m_accessibleSuccessors[index];
            m_accessibleSuccessors[index] = null;
            successor.m_refCount--;
            if (successor.m_refCount <= 0)
            {
                int i;
                // Linear search by link ID up to the last used index, skipping null slots.
                for (i = 0; i <= LCRepository.m_lastCandidateLink
                            && (LCRepository.m_candidateLinks[i] == null
                            || LCRepository.m_candidateLinks[i].m_link.m_linkID != successor.m_link.m_linkID); i++)
                {
                    ;
                }
                if (i <= LCRepository.m_lastCandidateLink)
                {
                    // The last entry fills the freed slot, so list order changes but indexes up to
                    // m_lastCandidateLink stay filled.
                    LCRepository.m_candidateLinks[i] = LCRepository.m_candidateLinks[LCRepository.m_lastCandidateLink];
                    LCRepository.m_candidateLinks[LCRepository.m_lastCandidateLink] = null;
                    LCRepository.m_lastCandidateLink--;
                    // Recursive release: in a chain A to B to C where only A held B, C is released
                    // too when B's count reaches zero.
                    for (int successorIndex = 0; successorIndex
                                < successor.m_accessibleSuccessors.Length; successorIndex++)
                    {
                        if (successor.m_accessibleSuccessors[successorIndex] != null)
                        {
                            successor.removeAccessibleSuccessor(successorIndex);
                        }
                    }
                }
                // Disposed even when absent from the candidate list, in which case its own
                // successors stay held.
                successor.Dispose();
            }
            return successor;
        }

        public virtual CandidateLink getAccessibleSuccessor(int linkID)
        {
            int i = 0;
            // Linear search of the slots by link ID; null when absent.
            while (i < m_accessibleSuccessors.Length
                        && (m_accessibleSuccessors[i] == null
                        || m_accessibleSuccessors[i].m_link.m_linkID != linkID))
            {
                i++;
            }
            if (i < m_accessibleSuccessors.Length)
            {
                return m_accessibleSuccessors[i];
            }
            return null;
        }

        /// <summary>
        /// Scores each piece within COVER_SQR_RADIUS of the projected GPS point and keeps the best.
        /// Example car weights: distance 8000, heading 9000, travelled bonus 10000 gives
        /// (8000*30+9000*30+10000*10)/100 = 6100, plus route and winner-path bonuses.
        /// </summary>
        public virtual void calculateProbability()
        {
            // A link with no piece in range ends with -1 for both; m_winnerAzimuth keeps its old
            // value.
            m_probability = -1;
            m_winnerLineIndex = -1;
            int distance = m_distanceFromPrevPosition;
            if (m_link.m_linkID < 0)
            {
                // For a reverse link point 0 is the far end, so distance starts at the
                // previous-position distance plus the length and shrinks piece by piece, giving
                // each point its along-travel distance in either direction.
                distance += (m_length);
            }
            for (int i = 0; i < m_segment.m_nPoints - 1; i++)
            {
                int pieceLength = GeomUtils.pointToPointDistance(
                            m_segment.m_xPoints[i], m_segment.m_yPoints[i],
                            m_segment.m_xPoints[i + 1],
                            m_segment.m_yPoints[i + 1]);
                int nextDistance = 0;
                if (m_link.m_linkID > 0)
                {
                    nextDistance = distance + pieceLength;
                }
                else
                {
                    nextDistance = distance - pieceLength;
                }
                int currentProbability = -1;
                // Squared distance, compared with 70*70 = 4900 and passed on to
                // calculateDistanceProbability as it is.
                int distanceToJoint = GeomUtils.pointToLineSqrDistance(LCRepository.m_projectedGPSPoint[0],
                        LCRepository.m_projectedGPSPoint[1], m_segment.m_xPoints[i], m_segment.m_yPoints[i],
                        m_segment.m_xPoints[i + 1], m_segment.m_yPoints[i + 1]);
                if (distanceToJoint <= LCRepository.COVER_SQR_RADIUS)
                {
                    //calculate distance probability
                    int distanceProbability = calculateDistanceProbability(distanceToJoint);
                    //calculate heading probability
                    int azimuthOfLine = 0;
                    // Azimuth in travel direction: a reverse link runs from point i+1 to point i.
                    if (m_link.m_linkID > 0)
                    {
                        azimuthOfLine = GeomUtils.calculateAzimuth(m_segment.m_xPoints[i],
                        m_segment.m_yPoints[i], m_segment.m_xPoints[i + 1],
                        m_segment.m_yPoints[i + 1]);
                    }
                    else
                    {
                        azimuthOfLine = GeomUtils.calculateAzimuth(m_segment.m_xPoints[i + 1],
                        m_segment.m_yPoints[i + 1], m_segment.m_xPoints[i],
                        m_segment.m_yPoints[i]);
                    }
                    int angleDiff = 0;
                    int headingProbability = 0;
                    // With a negative heading the heading term stays 0.
                    if (LCRepository.m_lastReliableHeading > -1)
                    {
                        angleDiff = GeomUtils.absAngleDiff(azimuthOfLine, LCRepository.m_lastReliableHeading);
                        // Folding accepts walking either way along a link: a difference of 150
                        // counts as 30.
                        if (LCRepository.m_isPedestrian && angleDiff > 90)
                        {
                            angleDiff = 180 - angleDiff;
                        }

                        headingProbability = calculateHeadingProbability(angleDiff);
                    }
                    //calculate winner path bonus
                    int winnerPathBonus = m_isOnWinnerPath ? LCRepository.WINNER_PATH_BONUS : 0;
                    //calculate route persistance bonus
                    int routePersistAddition = m_isOnWinnerRoute ? LCRepository.m_routePersistenceBonus : 0;
                    int prevLinkSpeedRestictionBonus = 0;
                    if (m_isOnWinnerPath)
                    {
                        // The 10000 bonus goes to a winner-path piece whose start or end lies
                        // within the travelled distance, or whose start and end distances have
                        // opposite signs or one is zero, meaning it spans the previous position.
                        if ((distance >= 0 && distance <= LCRepository.m_traveledDistance) ||
                        (nextDistance >= 0 && nextDistance <= LCRepository.m_traveledDistance) || (distance * nextDistance <= 0))
                        {
                            prevLinkSpeedRestictionBonus = 10000;
                        }
                    }
                    currentProbability = ((distanceProbability * LCRepository.DISTANCE_PROBABILITY_WEIGHT
                            + headingProbability * LCRepository.HEADING_PROBABILITY_WEIGHT
                            + prevLinkSpeedRestictionBonus * LCRepository.SPEED_RESTRICTION_BONUS_WEIGHT) / 100) + routePersistAddition
                            + winnerPathBonus;
                    // Strict comparison keeps the earliest piece on ties.
                    if (currentProbability > m_probability)
                    {
                        m_probability = currentProbability;
                        m_winnerLineIndex = i;
                        m_winnerAzimuth = azimuthOfLine;
                    }
                }
                // Distance advances for out-of-range pieces too, so later pieces stay placed
                // correctly.
                distance = nextDistance;
            }
            //If the journey is a pedestrian journey, lower the
            //probability if this sub-link is further away from the destination
            if (LCRepository.m_isPedestrian && m_winnerLineIndex != -1)
            {
                // Pedestrian scores move by ROAD_SIDE_BONUS according to the side that leads to
                // the destination.
                if (isThisSideCloserToDestination())
                {
                    m_probability += LCRepository.ROAD_SIDE_BONUS;
                }
                else
                {
                    // Subtracting only at 3 or more leaves a score of 0 to 2 as it is rather than
                    // pushing it below zero.
                    if (m_probability >= LCRepository.ROAD_SIDE_BONUS)
                    {
                        m_probability -= LCRepository.ROAD_SIDE_BONUS;
                    }
                }
            }
        }

        ///<summary>
        /// Can return false if the link is not reachable from the destination. This shouldnt happen
        /// </summary>
        private bool isThisSideCloserToDestination()
        {
            bool ret = false;
            // If this direction's next link is its own opposite, the route turns back and this
            // side leads away; if the opposite direction's next link is this one, this side leads
            // on.
            if (LCRepository.m_repository.getNextLink(m_link.m_linkID) == -m_link.m_linkID)
            {
                ret = false;
            }
            else if (LCRepository.m_repository.getNextLink(-m_link.m_linkID) == m_link.m_linkID)
            {
                ret = true;
            }
            else
            {
                //We calc the distance of the end points to the destination by
                //taking the differences of the distance to destination of this subpart and the total
                //length of this subpart and the remaining subpart
                //(The shorter the remaining subpart, the less distance left from the projected position to the destination,
                //hence the closer it is to the destination)
                int distToDest1 = m_link.m_distanceToDestination;
                int distToDest2 = LCRepository.m_repository.getLinkDistToDest(-m_link.m_linkID);
                // Both destination distances must be positive, otherwise the result stays false.
                if (distToDest1 > 0 && distToDest2 > 0)
                {
                    // Quick test: this end must beat the other direction's distance less the link
                    // length. With length 100, 500 against 560 gives 500 < 460, false, so the
                    // point is projected.
                    if (distToDest1 < distToDest2 - m_length)
                    {
                        ret = true;
                    }
                    else
                    {
                        //there's something wrong with the start or end point
                        //project the point onto the winning section to find the distance to dest
                        TopologyUtil.projectPointOntoLink(LCRepository.m_projectedGPSPoint[0], LCRepository.m_projectedGPSPoint[1],
                                m_segment, m_winnerLineIndex, (m_link.m_linkID > 0), LCRepository.m_tmpResult);
                        int distRemaining = LCRepository.m_tmpResult[2];
                        int distPassed = m_length - distRemaining;
                        // Continuing the example with 30 remaining and 70 passed: 500-30 = 470 <
                        // 560-70 = 490, so true.
                        if (distToDest1 - distRemaining < distToDest2 - distPassed)
                        {
                            ret = true;
                        }
                    }
                }
            }
            return ret;
        }

        public virtual bool considerEndPointProbability()
        {
            // Tries successors in slot order and stops at the first that raises the score, so
            // later successors are not tried after a win.
            for (int i = 0; i < m_accessibleSuccessors.Length; i++)
            {
                if (m_accessibleSuccessors[i] != null)
                {
                    if (considerEndPointProbability(m_accessibleSuccessors[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual bool considerEndPointProbability(CandidateLink successor)
        {
            // Scores the link's end in travel direction (last point forward, first point reverse)
            // as a junction match with successor; true only when it beats m_probability. With a
            // reliable heading both segments need at least two points.
            long distance = 0;
            if (m_link.m_linkID > 0)
            {
                distance = GeomUtils.pointToPointSqrDistance(LCRepository.m_projectedGPSPoint[0],
                        LCRepository.m_projectedGPSPoint[1],
                        m_segment.m_xPoints[m_segment.m_nPoints - 1],
                        m_segment.m_yPoints[m_segment.m_nPoints - 1]);
            }
            else
            {
                distance = GeomUtils.pointToPointSqrDistance(LCRepository.m_projectedGPSPoint[0],
                        LCRepository.m_projectedGPSPoint[1],
                        m_segment.m_xPoints[0],
                        m_segment.m_yPoints[0]);
            }
            if (distance <= LCRepository.COVER_SQR_RADIUS)
            {
                //calculate distance probability
                int distanceProbability = calculateDistanceProbability((int)distance);

                //calculate heading probability
                int headingProbability = 0;
                // int.MinValue marks a heading that was not accepted and is stored as
                // m_winnerAzimuth in that case.
                int azimuthOfEndPoint = int.MinValue;
                if (LCRepository.m_lastReliableHeading > -1)
                {

                    int azimuthOfLine = 0;
                    if (m_link.m_linkID > 0)
                    {
                        azimuthOfLine = GeomUtils.calculateAzimuth(
                                m_segment.m_xPoints[m_segment.m_nPoints - 2],
                                m_segment.m_yPoints[m_segment.m_nPoints - 2],
                                m_segment.m_xPoints[m_segment.m_nPoints - 1],
                                m_segment.m_yPoints[m_segment.m_nPoints - 1]);
                    }
                    else
                    {
                        azimuthOfLine = GeomUtils.calculateAzimuth(
                                m_segment.m_xPoints[1], m_segment.m_yPoints[1],
                                m_segment.m_xPoints[0], m_segment.m_yPoints[0]);
                    }

                    // Successor's first piece in its own travel direction, leaving the junction.
                    int azimuthOfSuccessor = 0;
                    if (successor.m_link.m_linkID > 0)
                    {
                        azimuthOfSuccessor = GeomUtils.calculateAzimuth(
                                successor.m_segment.m_xPoints[0],
                                successor.m_segment.m_yPoints[0],
                                successor.m_segment.m_xPoints[1],
                                successor.m_segment.m_yPoints[1]);
                    }
                    else
                    {
                        azimuthOfSuccessor = GeomUtils.calculateAzimuth(
                                successor.m_segment.m_xPoints[successor.m_segment.m_nPoints - 1],
                                successor.m_segment.m_yPoints[successor.m_segment.m_nPoints - 1],
                                successor.m_segment.m_xPoints[successor.m_segment.m_nPoints - 2],
                                successor.m_segment.m_yPoints[successor.m_segment.m_nPoints - 2]);
                    }

                    //find the one in between two directions
                    int junctionAngleDiff = GeomUtils.angleDiff(azimuthOfLine, azimuthOfSuccessor);
                    // The comparison flips when the turn angle from angleDiff is 180 or more, so
                    // the heading is tested against the same side of the turn either way round.
                    if (junctionAngleDiff < 180)
                    {
                        if (GeomUtils.angleDiff(LCRepository.m_lastReliableHeading, azimuthOfSuccessor) < junctionAngleDiff)
                        {
                            azimuthOfEndPoint = LCRepository.m_lastReliableHeading;
                        }
                    }
                    else
                    {
                        if (GeomUtils.angleDiff(LCRepository.m_lastReliableHeading, azimuthOfSuccessor) > junctionAngleDiff)
                        {
                            azimuthOfEndPoint = LCRepository.m_lastReliableHeading;
                        }
                    }

                    if (azimuthOfEndPoint != int.MinValue)
                    {
                        // A heading accepted at the junction gets a fixed heading score instead of
                        // calculateHeadingProbability.
                        headingProbability = 9850;
                    }
                }

                //Route persist
                int winnerPathBonus = m_isOnWinnerPath ? LCRepository.WINNER_PATH_BONUS : 0;
                int routePersistAddition = m_isOnWinnerRoute ? LCRepository.m_routePersistenceBonus : 0;
                int prevLinkSpeedRestictionBonus = 0;
                // Unlike the per-piece test, the whole link must lie within the travelled
                // distance.
                if (m_isOnWinnerPath && (m_distanceFromPrevPosition + m_length) <= LCRepository.m_traveledDistance)
                {
                    prevLinkSpeedRestictionBonus = 10000;
                }

                int currentProbability = ((distanceProbability * LCRepository.DISTANCE_PROBABILITY_WEIGHT
                        + headingProbability * LCRepository.HEADING_PROBABILITY_WEIGHT
                        + prevLinkSpeedRestictionBonus * LCRepository.SPEED_RESTRICTION_BONUS_WEIGHT) / 100) + routePersistAddition
                        + winnerPathBonus;

                if (currentProbability > m_probability)
                {
                    m_probability = currentProbability;
                    // The winning piece is the one touching the end point: nPoints-2 forward, 0
                    // reverse.
                    m_winnerLineIndex = (m_link.m_linkID > 0 ? m_segment.m_nPoints - 2 : 0);
                    m_winnerAzimuth = azimuthOfEndPoint;
                    return true;
                }
            }
            return false;
        }

        public virtual int calculateDistanceProbability(int sqrDistance)
        {
            // Linear from 10000 at the point to 0 at m_sqrErrorRange: a range of 40 gives 1600,
            // and a squared distance of 400 gives 10000-2500 = 7500. A range of 0 returns 0 for
            // any non-negative input before dividing.
            if (sqrDistance >= LCRepository.m_sqrErrorRange)
            {
                return 0;
            }
            return 10000 - (sqrDistance * 10000) / LCRepository.m_sqrErrorRange;
        }

        public virtual int calculateHeadingProbability(int angleDiff)
        {
            // Linear drop in squared angle, then squared again: 30 gives 10000-900*10000/3600 =
            // 7500, then 7500*7500/10000 = 5625; 60 or more gives 0. The final square is taken in
            // long.
            if (angleDiff >= LCRepository.MAX_ANGLE_DIFF)
            {
                return 0;
            }
            int linearProb = 10000 - (angleDiff * angleDiff * 10000) / (LCRepository.SQR_MAX_ANGLE_DIFF);
            return (int)((1L * linearProb * linearProb) / 10000L);
        }

        internal virtual string toStr()
        {
            // Debug text such as -42(6100 ROUTE), with the marker only for winner-route links.
            return m_link.m_linkID + "(" + m_probability + (m_isOnWinnerRoute ? " ROUTE)" : ")");
        }
    }
}

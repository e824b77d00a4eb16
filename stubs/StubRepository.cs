// Stand-in for the navigation program's route repository, which hands IRepository to the
// Location Corrector. It loads a small text map and answers the calls the corrector makes:
//   origin <lat> <lon>                          (microdegrees, the TopologyUtil origin)
//   segment <id> <roadType> <flags> x y x y ...  (metres; flags: - or letters: o one-way, t tunnel)
//   route <link> <link> ...                     (signed link ids in driving order)
using System;
using System.Collections.Generic;
using System.Linq;
using selnovia.common.repository;
using selnovia.common.util;

namespace selnovia.stubs
{
    public class StubRepository : IRepository
    {
        // driving speed in km/h by road type, from the largest road down to a footway
        private static readonly int[] s_speeds = { 110, 90, 70, 50, 30, 5 };

        private class MapSegment
        {
            public int m_roadType;
            public bool m_isOneWay;
            public bool m_isTunnel;
            public int[] m_x;
            public int[] m_y;
            public int m_length;
        }

        public int m_originLat;
        public int m_originLon;
        private SortedDictionary<int, MapSegment> m_segments = new SortedDictionary<int, MapSegment>();
        private List<int> m_route = new List<int>();
        private Dictionary<int, int> m_distanceToDestination = new Dictionary<int, int>();
        private Dictionary<int, int> m_timeToDestination = new Dictionary<int, int>();

        public StubRepository(IEnumerable<string> mapLines)
        {
            foreach (string line in mapLines)
            {
                string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "origin")
                {
                    m_originLat = int.Parse(words[1]);
                    m_originLon = int.Parse(words[2]);
                }
                else if (words[0] == "segment")
                {
                    int[] coordinates = words.Skip(4).Select(int.Parse).ToArray();
                    MapSegment segment = new MapSegment();
                    segment.m_roadType = int.Parse(words[2]);
                    segment.m_isOneWay = words[3].Contains('o');
                    segment.m_isTunnel = words[3].Contains('t');
                    segment.m_x = coordinates.Where((value, index) => index % 2 == 0).ToArray();
                    segment.m_y = coordinates.Where((value, index) => index % 2 == 1).ToArray();
                    for (int i = 0; i < segment.m_x.Length - 1; i++)
                    {
                        segment.m_length += GeomUtils.pointToPointDistance(segment.m_x[i], segment.m_y[i], segment.m_x[i + 1], segment.m_y[i + 1]);
                    }
                    m_segments[int.Parse(words[1])] = segment;
                }
                else if (words[0] == "route")
                {
                    m_route = words.Skip(1).Select(int.Parse).ToList();
                }
            }
            calculateDistancesToDestination();
        }

        /// <summary>
        /// Shortest distance and its driving time from each link's start to the destination,
        /// the end of the last route link.
        /// </summary>
        private void calculateDistancesToDestination()
        {
            if (m_route.Count == 0)
            {
                return;
            }
            Dictionary<long, int> nodeDistance = new Dictionary<long, int>();
            Dictionary<long, int> nodeTime = new Dictionary<long, int>();
            int destinationLink = m_route[m_route.Count - 1];
            nodeDistance[endNode(destinationLink)] = 0;
            nodeTime[endNode(destinationLink)] = 0;
            List<int> links = m_segments.Keys.SelectMany(id => new int[] { id, -id }).Where(isNavigable).ToList();
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (int link in links)
                {
                    int endDistance;
                    if (!nodeDistance.TryGetValue(endNode(link), out endDistance))
                    {
                        continue;
                    }
                    int distance = endDistance + getRouteLinkLength(link);
                    int time = nodeTime[endNode(link)] + linkTime(link);
                    if (!m_distanceToDestination.ContainsKey(link) || distance < m_distanceToDestination[link])
                    {
                        m_distanceToDestination[link] = distance;
                        m_timeToDestination[link] = time;
                    }
                    int startDistance;
                    if (!nodeDistance.TryGetValue(endNode(-link), out startDistance) || distance < startDistance)
                    {
                        nodeDistance[endNode(-link)] = distance;
                        nodeTime[endNode(-link)] = time;
                        changed = true;
                    }
                }
            }
        }

        private MapSegment find(int linkID)
        {
            MapSegment segment;
            m_segments.TryGetValue(Math.Abs(linkID), out segment);
            return segment;
        }

        private bool isNavigable(int linkID)
        {
            return linkID > 0 || !find(linkID).m_isOneWay;
        }

        /// <summary>
        /// The point where the link ends, as one number.
        /// </summary>
        private long endNode(int linkID)
        {
            MapSegment segment = find(linkID);
            int index = linkID > 0 ? segment.m_x.Length - 1 : 0;
            return ((long)segment.m_x[index] << 32) | (uint)segment.m_y[index];
        }

        private int linkTime(int linkID)
        {
            int speed = s_speeds[Math.Clamp(find(linkID).m_roadType, 0, s_speeds.Length - 1)];
            return getRouteLinkLength(linkID) * 36 / (speed * 10);
        }

        public AClipData createClipData()
        {
            return new StubClipData();
        }

        public void findSegments(AClipData clip)
        {
            int centerX = (clip.m_minX + clip.m_maxX) / 2;
            int centerY = (clip.m_minY + clip.m_maxY) / 2;
            List<int> found = new List<int>();
            List<int> flags = new List<int>();
            foreach (KeyValuePair<int, MapSegment> entry in m_segments)
            {
                MapSegment segment = entry.Value;
                if ((m_route.Contains(entry.Key) || m_route.Contains(-entry.Key))
                        && segment.m_x.Min() <= clip.m_maxX && segment.m_x.Max() >= clip.m_minX
                        && segment.m_y.Min() <= clip.m_maxY && segment.m_y.Max() >= clip.m_minY)
                {
                    int sqrDistance = int.MaxValue;
                    for (int i = 0; i < segment.m_x.Length - 1; i++)
                    {
                        sqrDistance = Math.Min(sqrDistance, GeomUtils.pointToLineSqrDistance(centerX, centerY,
                                segment.m_x[i], segment.m_y[i], segment.m_x[i + 1], segment.m_y[i + 1]));
                    }
                    found.Add(entry.Key);
                    flags.Add(sqrDistance);
                }
            }
            clip.m_obj = found.ToArray();
            clip.m_flags = flags.ToArray();
            clip.m_objCount = found.Count;
        }

        public int fillLink(int linkID, Link link)
        {
            if (find(linkID) == null)
            {
                return 0;
            }
            long end = endNode(linkID);
            int[] successors = m_segments.Keys.SelectMany(id => new int[] { id, -id })
                    .Where(id => endNode(-id) == end).ToArray();
            link.m_linkID = linkID;
            link.m_isNavigable = isNavigable(linkID);
            link.m_numSuccessors = successors.Length;
            link.m_successors = successors;
            link.m_isAccessible = successors.Select(id => id != -linkID && isNavigable(id)).ToArray();
            link.m_nextLink = getNextLink(linkID);
            link.m_isFullLink = m_route.Contains(linkID);
            link.m_isBorder = false;
            link.m_distanceToDestination = getLinkDistToDest(linkID);
            int time;
            link.m_timeToDestination = m_timeToDestination.TryGetValue(linkID, out time) ? time : -1;
            return 1;
        }

        public int fillSegment(int linkID, Segment segment)
        {
            MapSegment mapSegment = find(linkID);
            if (mapSegment == null)
            {
                return 0;
            }
            segment.m_rID = Math.Abs(linkID);
            segment.m_nPoints = mapSegment.m_x.Length;
            segment.m_xPoints = (int[])mapSegment.m_x.Clone();
            segment.m_yPoints = (int[])mapSegment.m_y.Clone();
            segment.m_visualType = mapSegment.m_isTunnel ? Segment.VISUAL_TYPE_TUNNEL : Segment.VISUAL_TYPE_NORMAL;
            return 1;
        }

        public int getRouteLinkLength(int linkID)
        {
            MapSegment segment = find(linkID);
            return segment == null ? 0 : segment.m_length;
        }

        public int calcSegmentLength(int segmentID)
        {
            return getRouteLinkLength(segmentID);
        }

        public int getNextLink(int linkID)
        {
            int index = m_route.IndexOf(linkID);
            return index >= 0 && index < m_route.Count - 1 ? m_route[index + 1] : 0;
        }

        public int getLinkDistToDest(int linkID)
        {
            int distance;
            return m_distanceToDestination.TryGetValue(linkID, out distance) ? distance : -1;
        }

        public int getSegmentRoadType(int linkID)
        {
            MapSegment segment = find(linkID);
            return segment == null ? 0 : segment.m_roadType;
        }

        public bool hasFullRoute()
        {
            return m_route.Count > 0;
        }

        public int getLastSegmentID()
        {
            return m_segments.Count == 0 ? 0 : m_segments.Keys.Last();
        }

        public bool isDestinationLink(int linkID)
        {
            return m_route.Count > 0 && m_route[m_route.Count - 1] == linkID;
        }

        public int getOriginLinkID()
        {
            return m_route.Count > 0 ? m_route[0] : 0;
        }

        public int getOriginLinkPosition()
        {
            return 0;
        }

        public int getDestinationLinkID1()
        {
            return m_route.Count > 0 ? m_route[m_route.Count - 1] : 0;
        }

        public int getDestinationPositionOnLink1()
        {
            return getRouteLinkLength(getDestinationLinkID1());
        }
    }

    /// <summary>
    /// The clip that StubRepository.findSegments fills.
    /// </summary>
    public class StubClipData : AClipData
    {
    }
}

namespace selnovia.common.repository
{
    /// <summary>
    /// A directed link of the map as the repository fills it.
    /// </summary>
    public class Link
    {
        public int m_linkID;
        public bool m_isNavigable;
        public int m_numSuccessors;
        public int[] m_successors = new int[0];
        public bool[] m_isAccessible = new bool[0];
        // next link of the route, 0 if none
        public int m_nextLink;
        // the link is on the route
        public bool m_isFullLink;
        public bool m_isBorder;
        public int m_distanceToDestination;
        public int m_timeToDestination;

        public int getNumOfAccessibleSuccessors()
        {
            int count = 0;
            for (int i = 0; i < m_numSuccessors; i++)
            {
                if (m_isAccessible[i])
                {
                    count++;
                }
            }
            return count;
        }
    }
}

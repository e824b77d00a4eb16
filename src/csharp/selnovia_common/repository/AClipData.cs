namespace selnovia.common.repository
{
    /// <summary>
    /// A rectangular query on the repository and its answer: m_obj holds the segment ids found,
    /// m_flags the squared distance in metres of each from the clip's centre.
    /// </summary>
    public abstract class AClipData
    {
        public int m_minX;
        public int m_minY;
        public int m_maxX;
        public int m_maxY;
        public int m_objectType;
        public int m_flagType;

        public int m_objCount;
        public int[] m_obj = new int[0];
        public int[] m_flags = new int[0];

        public void setClipLimits(int minX, int minY, int maxX, int maxY)
        {
            m_minX = minX;
            m_minY = minY;
            m_maxX = maxX;
            m_maxY = maxY;
        }

        /// <summary>
        /// Sets which objects the query collects and what it writes into m_flags.
        /// </summary>
        public void setParameters(int objectType, int flagType)
        {
            m_objectType = objectType;
            m_flagType = flagType;
        }
    }
}

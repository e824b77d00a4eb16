namespace selnovia.common.repository
{
    /// <summary>
    /// The geometry of a map segment in metres, its points in the segment's own order.
    /// </summary>
    public class Segment
    {
        public const int VISUAL_TYPE_NORMAL = 0;
        public const int VISUAL_TYPE_TUNNEL = 1;

        // estimated width in metres by road type, from the largest road down to a footway
        private static readonly int[] s_roadWidths = { 24, 16, 12, 8, 6, 3 };

        public int m_rID;
        public int m_nPoints;
        public int[] m_xPoints = new int[0];
        public int[] m_yPoints = new int[0];
        public int m_visualType;

        public static int calculateRoadEstimateWidth(int roadType)
        {
            return s_roadWidths[System.Math.Clamp(roadType, 0, s_roadWidths.Length - 1)];
        }

        public void reset()
        {
            m_rID = 0;
            m_nPoints = 0;
            m_visualType = VISUAL_TYPE_NORMAL;
        }
    }
}

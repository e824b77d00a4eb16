namespace selnovia.common.repository
{
    /// <summary>
    /// The route repository of the navigation program: the map links and segments around the route.
    /// Link ids are signed: +s travels segment s from its first point to its last, -s the reverse.
    /// </summary>
    public interface IRepository
    {
        /// <summary>Creates the clip object that findSegments fills.</summary>
        AClipData createClipData();

        /// <summary>Fills the route's segments that meet the clip's limits into the clip.</summary>
        void findSegments(AClipData clip);

        /// <summary>Fills the link; answers 1 when filled, 0 when the id is unknown.</summary>
        int fillLink(int linkID, Link link);

        /// <summary>Fills the segment of the link; answers 1 when filled, 0 when the id is unknown.</summary>
        int fillSegment(int linkID, Segment segment);

        /// <summary>Length of the link in metres.</summary>
        int getRouteLinkLength(int linkID);

        /// <summary>Length of the segment in metres.</summary>
        int calcSegmentLength(int segmentID);

        /// <summary>The route link after the given one, 0 when none.</summary>
        int getNextLink(int linkID);

        /// <summary>Distance in metres from the link's start to the destination, -1 when unreachable.</summary>
        int getLinkDistToDest(int linkID);

        int getSegmentRoadType(int linkID);

        bool hasFullRoute();

        int getLastSegmentID();

        bool isDestinationLink(int linkID);

        int getOriginLinkID();

        /// <summary>Distance in metres of the origin from the origin link's start.</summary>
        int getOriginLinkPosition();

        int getDestinationLinkID1();

        /// <summary>Distance in metres of the destination from the destination link's start.</summary>
        int getDestinationPositionOnLink1();
    }
}

/*
 * Option enums for polygon clipping and offsetting, used by the Clipper class.
 */
namespace ClipperLib
{
    /// <summary>
    /// Clipper.Execute drops the ct prefix (and pft for PolyFillType) and parses the rest of each
    /// name, so renaming members breaks it.
    /// </summary>
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    };

    public enum PolyType
    {
        ptSubject,
        ptClip
    };

    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    };

    internal enum EdgeSide { esLeft, esRight };
    internal enum Direction { dRightToLeft, dLeftToRight };

    public enum JoinType { jtSquare, jtRound, jtMiter };
    public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound };
}

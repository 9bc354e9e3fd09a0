// Stand-in for Clipper 1 (ClipperLib), which is not served: the join types the code names.
// VoHelp2D.ExpandShape maps them onto the served Clipper2's JoinType.
namespace ClipperLib
{
    public enum JoinType
    {
        jtSquare,
        jtRound
    }
}

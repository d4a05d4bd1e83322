/*
 * Vertex contract: a settable array of doubles holding its Position coordinates.
 */
namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; set; }
    }
}

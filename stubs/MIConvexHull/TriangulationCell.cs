// Stand-in for MIConvexHull's TriangulationCell: a cell of a triangulation, its vertices and the neighbouring cells.
// TVertex is left unconstrained: IVertex lives in the game's src/MIConvexHull, which this project cannot see.
namespace MIConvexHull
{
    public abstract class TriangulationCell<TVertex, TCell>
        where TCell : TriangulationCell<TVertex, TCell>
    {
        public TVertex[] Vertices { get; set; }

        // Adjacency[i] is the cell across the face opposite Vertices[i], or null on the hull.
        public TCell[] Adjacency { get; set; }
    }
}

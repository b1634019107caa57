using MileNia.GaltaRa.Geometric;

namespace Poly2Tri
{
  /// <summary>
  /// Holds one point's constrained edge and which side of it the point lies on.
  /// </summary>
  public sealed class DTSweepEdgeEvent
  {
    /// <summary>
    /// Constrained edge where the point lies
    /// </summary>
    public DTSweepConstraint ConstrainedEdge;
    /// <summary>
    /// Is the point to the right or left of the constrained edge
    /// </summary>
    public bool Right;
  }
}

namespace Poly2Tri
{
	public class TriangulationConstraint
    {
        public TriangulationPoint P;
        public TriangulationPoint Q;
	}
}

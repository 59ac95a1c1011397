// Stand-in for Tango.Tango3DReconstruction (Google Tango Unity SDK, a phone AR service not available here): only its
// GridIndex, the key of a reconstructed mesh chunk. Here x and y are a room tile's column and row and z the room surface
// (0 floor, 1..4 walls), see TangoDynamicMesh.
namespace Tango
{
    public class Tango3DReconstruction
    {
        public struct GridIndex
        {
            public int x;
            public int y;
            public int z;

            public GridIndex(int x, int y, int z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public override string ToString()
            {
                return string.Format("({0}, {1}, {2})", x, y, z);
            }
        }
    }
}

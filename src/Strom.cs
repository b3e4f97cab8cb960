using Microsoft.DirectX;

namespace Zpg
{
	//strom na mapě
	public class Strom
	{
        // Grid cell coordinates of the tree, set by VytvoritStromy.
        public Vector2 pozice;
    }
}

using System;
using System.Collections;

namespace Zpg
{
	//řazení stromů od nejvzdálenějšího
	public class RazeniStromu : IComparer
	{
        // Orders the trees farthest first along the view direction (sin yaw, cos yaw), the one
        // Pohyb walks forward in. The camera's offset adds the same amount to every tree's depth,
        // so it is left out.
        public int Compare(object x, object y)
        {
            return Hloubka((Strom)y).CompareTo(Hloubka((Strom)x));
        }

        private static double Hloubka(Strom strom)
        {
            return strom.pozice.X*Math.Sin(ZpgD3D.yaw)+strom.pozice.Y*Math.Cos(ZpgD3D.yaw);
        }
    }
}

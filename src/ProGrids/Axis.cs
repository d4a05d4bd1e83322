/*
 * Axis values are powers of two, except NegY (16+4+2 = 22) and NegZ (32+16+2 = 50).
 */
namespace ProGrids {
	public enum Axis {
		None	= 0,
		X 		= 1,
		Y 		= 2,
		Z 		= 4,
		NegX 	= 8,
		NegY 	= 16 + 4 + 2,
		NegZ	= 32 + 16 + 2
	}
}

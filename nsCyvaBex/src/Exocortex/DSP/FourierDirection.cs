/*
 * Gives forward and backward transform directions the signed values 1 and -1.
 */
namespace Exocortex.DSP {
	public enum FourierDirection{ Forward = 1, Backward = -1 };
}

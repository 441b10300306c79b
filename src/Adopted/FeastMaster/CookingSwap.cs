/*
 * Pairs a CanOvercook flag with an array of float Times.
 */
namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public struct CookingSwap
{
	public bool CanOvercook;

	public float[] Times;
}

/*
 * A Set flag plus three floats; a default instance is false and zeros.
 */
namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public struct ScaledFields
{
	public bool Set;

	public float First;

	public float Second;

	public float Third;
}

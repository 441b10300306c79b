/*
 * Nests three ScaledFields; as structs, copies carry all nine floats by value.
 */
namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public struct ScaledGroup
{
	public ScaledFields First;

	public ScaledFields Second;

	public ScaledFields Third;
}

/*
 * Holds a Regen ScaledGroup and an Encumbered ScaledFields, both copied by value.
 */
namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public struct UpdateStatsSaved
{
	public ScaledGroup Regen;

	public ScaledFields Encumbered;
}

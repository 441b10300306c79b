/*
 * Seven stamina action kinds, Sprint through Encumbered, numbered 0 to 6.
 */
namespace ZalraRia.Larder.Runtime;

public enum SafeStaminaAction
{
	Sprint,
	Jump,
	Build,
	Swim,
	Attacks,
	Sneak,
	Encumbered
}

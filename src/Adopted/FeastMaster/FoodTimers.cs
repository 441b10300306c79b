/*
 * Three food timer modes, valued 0 to 2: Vanilla, Always, Never.
 */
namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public enum FoodTimers
{
	Vanilla,
	Always,
	Never
}

/*
 * Takes over CookingStation.CookItem for stations Kitchen recognizes and leaves all other stations
 * to the game's method. For a kitchen, Cook checks the network view, claims ownership if the view
 * has no owner, and rejects incompatible, disallowed or full-station items. Only then does it hand
 * the item to StationAddTransactions.Begin.
 */
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking
{
	[HarmonyPatch(typeof(CookingStation), nameof(CookingStation.CookItem))]
	public static class StationPlacement
	{
		/// <summary>
		/// Returning false skips the game's method, so __result carries Cook's outcome.
		/// </summary>
		[HarmonyPrefix]
		static bool Prefix(CookingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
		{
			if (!Kitchen.IsKitchen(__instance))
			{
				return true;
			}
			__result = Cook(__instance, user, item);
			return false;
		}

		private static bool Cook(CookingStation station, Humanoid user, ItemDrop.ItemData item)
		{
			ZNetView view = station.m_nview;
			if (view == null || !view.IsValid())
			{
				return false;
			}
			if (!view.HasOwner())
			{
				view.ClaimOwnership();
			}
			// An incompatible item shows its centre message and returns true, so the caller treats
			// the item as handled even though nothing was placed.
			if (RefuseIncompatible(station, user, item))
			{
				return true;
			}
			// GetFreeSlot returns -1 when every slot is taken.
			if (!station.IsItemAllowed(item) || station.GetFreeSlot() == -1)
			{
				return false;
			}
			return StationAddTransactions.Begin(station, user, item);
		}

		/// <summary>
		/// Matches on the shared item name, so the warning lists the item's display name after the
		/// configured message.
		/// </summary>
		private static bool RefuseIncompatible(CookingStation station, Humanoid user, ItemDrop.ItemData item)
		{
			foreach (CookingStation.ItemMessage warning in station.m_incompatibleItems)
			{
				string name = warning.m_item.m_itemData.m_shared.m_name;
				if (name == item.m_shared.m_name)
				{
					user.Message(MessageHud.MessageType.Center, warning.m_message + " " + name);
					return true;
				}
			}
			return false;
		}
	}
}

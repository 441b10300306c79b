/*
 * Drives a second Harmony instance for the cooking-experience patches and the skill registrations,
 * following NativeCooking.Active. Initialize resets through Shutdown, registers experience scaling
 * and a skill page with CyribexSkills, then ticks. Tick toggles the experience patches through
 * Switch, latching a failed install the same way NativeCooking does. It also registers or disposes
 * the skill icon depending on activity and UI availability. Shutdown disposes every registration
 * and drops the cached icon.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.OriginalArt;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking
{
	/// <summary>Crucible-gated data and headful UI for Larder's cooking skill.</summary>
	public static class NativeCookingFeatures
	{
		private static readonly Type[] dataRoots =
		{
			typeof(StationXp), typeof(CraftXp), typeof(FermenterXp)
		};

		private static Harmony data;
		private static bool dataOn, uiOn, dataFailed;
		private static CyribexLog log;
		private static IDisposable experience, page, icon;
		private static Sprite cookingIcon;

		/// <summary>
		/// True only between Initialize and Shutdown while the host feature is active.
		/// </summary>
		public static bool Active => data != null && NativeCooking.Active;

		public static void Initialize(CyribexLog logger)
		{
			Shutdown();
			log = logger;
			data = new Harmony("com.cyribex.larder.cooking.features");
			experience = CyribexSkills.RegisterExperience(Plugin.Guid, CookLevel.Skill, XpScaling.Apply);
			// The page stays registered while inactive but returns no lines then.
			page = CyribexSkills.RegisterPage(Plugin.Guid, CookLevel.Skill, (player, level) =>
			{
				if (!NativeCooking.Active)
				{
					return Array.Empty<SkillPageLine>();
				}
				var builder = new SkillPage(player, level);
				CookingPage.Write(builder);
				return builder.Lines();
			});
			Tick();
		}

		public static void Tick()
		{
			if (data == null)
			{
				return;
			}
			bool active = NativeCooking.Active;
			if (!active)
			{
				dataFailed = false;
			}
			if (!dataFailed)
			{
				Switch(data, ref dataOn, active, dataRoots);
				// Set only when patches were wanted but Switch could not install them, which stops
				// retries until the feature goes inactive.
				dataFailed = active && !dataOn;
			}
			// The icon exists only when the feature is active and UI is allowed.
			uiOn = active && CyribexHeadless.AllowsUi;
			if (uiOn && icon == null)
			{
				icon = CyribexSkills.RegisterIcon(Plugin.Guid, CookLevel.Skill, Icon);
			}
			else if (!uiOn && icon != null)
			{
				icon.Dispose();
				icon = null;
			}
		}

		/// <summary>
		/// Always unpatches before installing. Unlike NativeCooking.Tick, a failure is logged as a
		/// warning and leaves installed false instead of throwing.
		/// </summary>
		private static void Switch(Harmony harmony, ref bool installed, bool wanted, Type[] roots)
		{
			if (installed == wanted)
			{
				return;
			}
			harmony.UnpatchSelf();
			installed = false;
			if (!wanted)
			{
				return;
			}
			try
			{
				foreach (Type root in roots)
				{
					foreach (Type type in PatchTypes(root))
					{
						harmony.CreateClassProcessor(type).Patch();
					}
				}
				installed = true;
			}
			catch (Exception error)
			{
				harmony.UnpatchSelf();
				Warn("cooking patches", error);
			}
		}

		private static IEnumerable<Type> PatchTypes(Type root)
		{
			if (root.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
			{
				yield return root;
			}
			foreach (Type nested in root.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
			{
				foreach (Type patch in PatchTypes(nested))
				{
					yield return patch;
				}
			}
		}

		internal static void Warn(string action, Exception error)
		{
			// GetBaseException reports the innermost cause, not a wrapping exception.
			log?.Warning(action + ": " + error.GetBaseException().Message);
		}

		/// <summary>
		/// The icon is loaded lazily and cached; if loading throws, null is returned and the next
		/// call tries again.
		/// </summary>
		private static Sprite Icon()
		{
			if (!NativeCooking.Active || !CyribexHeadless.AllowsUi)
			{
				return null;
			}
			if (cookingIcon != null)
			{
				return cookingIcon;
			}
			try
			{
				cookingIcon = OriginalItemArt.Icon("larder_cooking");
			}
			catch (Exception error)
			{
				Warn("Cooking icon art", error);
			}
			return cookingIcon;
		}

		public static void Shutdown()
		{
			data?.UnpatchSelf();
			data = null;
			dataFailed = uiOn = dataOn = false;
			experience?.Dispose();
			page?.Dispose();
			icon?.Dispose();
			icon = null;
			page = null;
			experience = null;
			XpScope.End(true);
			cookingIcon = null;
			OriginalItemArt.Shutdown();
			log = null;
		}
	}
}

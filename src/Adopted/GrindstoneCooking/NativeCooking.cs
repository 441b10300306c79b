/*
 * Installs and removes a Harmony patch group for cooking stations and fermenters, following a
 * host-supplied activity predicate that Tick polls. Initialize first resets everything through
 * Shutdown, then stores the log and predicate, creates the Harmony instance, initializes the
 * dependent subsystems and ticks once. When the feature becomes wanted, Tick patches every
 * HarmonyPatch type nested under PatchRoots, runs kitchen discovery and hooks stations and
 * fermenters that already exist. A failed install rolls back and is not retried until the
 * predicate turns false. RememberRpc records the RPC handlers added here so that Shutdown can
 * remove only those still registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking
{
	/// <summary>Host-owned lifecycle of the native cooking feature.</summary>
	public static class NativeCooking
	{
		public static CyribexLog Log { get; private set; }
		public const string HarmonyId = "com.cyribex.larder.cooking";

		// Explicit roots keep nested patch classes discoverable without making all host patches
		// enter this subsystem.
		private static readonly Type[] PatchRoots =
		{
			typeof(KitchenDiscovery),
			typeof(StationRpc),
			typeof(StationSlots),
			typeof(StationPlacement),
			typeof(StationPerks),
			typeof(StationTakeOff),
			typeof(KitchenCraft),
			typeof(CraftRecord),
			typeof(FermenterAddSend),
			typeof(FermenterAddReceive),
			typeof(FermenterSpeed),
			typeof(FermenterTap),
			typeof(FermenterDrop),
			typeof(RpcSendSwap),
			typeof(KitchenHover)
		};

		/// <summary>
		/// Host predicate behind Active; while it is null, Active is false.
		/// </summary>
		private static Func<bool> active;
		private static Harmony harmony;
		/// <summary>
		/// installFailed latches after a failed install so Tick does not retry it on every call; it
		/// clears only once the feature stops being wanted.
		/// </summary>
		private static bool installed, installFailed;
		/// <summary>
		/// Holds a view and handler by weak reference so remembered RPCs keep neither alive; Hash
		/// is the stable hash of the RPC name.
		/// </summary>
		private sealed class RpcLease
		{
			internal readonly WeakReference<ZNetView> View;
			internal readonly int Hash;
			internal readonly WeakReference<object> Handler;

			internal RpcLease(ZNetView view, int hash, object handler)
			{
				View = new WeakReference<ZNetView>(view);
				Hash = hash;
				Handler = new WeakReference<object>(handler);
			}
		}
		private static readonly List<RpcLease> rpcs = new List<RpcLease>();

		public static bool Active => active != null && active();

		/// <summary>
		/// Because Shutdown runs first, calling this again starts from a clean state; a null log or
		/// predicate throws after that reset has already happened.
		/// </summary>
		public static void Initialize(ConfigFile config, CyribexLog log, Func<bool> isActive)
		{
			Shutdown();
			Log = log ?? throw new ArgumentNullException(nameof(log));
			active = isActive ?? throw new ArgumentNullException(nameof(isActive));
			CookingSettings.Initialize(config);
			harmony = new Harmony(HarmonyId);
			StationAddTransactions.Initialize();
			NativeCookingFeatures.Initialize(log);
			// Installs at once if the predicate is already true.
			Tick();
		}

		public static void Tick()
		{
			// Before Initialize or after Shutdown there is no Harmony instance, so Tick does
			// nothing at all.
			if (harmony == null)
			{
				return;
			}
			StationAddTransactions.Tick();
			bool wanted = Active;
			if (!wanted)
			{
				installFailed = false;
			}
			// Acts only when the wanted state differs from the installed one; removal always
			// proceeds, but an install is skipped while installFailed is set. Example: wanted
			// true, installed false, installFailed true leaves everything untouched.
			if (wanted != installed && (!wanted || !installFailed))
			{
				if (wanted)
				{
					try
					{
						// KitchenHover's patches are skipped when the headless check disallows UI.
						foreach (Type type in PatchRoots
							.Where(root => CyribexHeadless.AllowsUi || root != typeof(KitchenHover))
							.SelectMany(PatchTypes))
						{
							harmony.CreateClassProcessor(type).Patch();
						}
						// If discovery or registration below throws, the catch still unpatches and
						// resets this flag.
						installed = true;
						KitchenDiscovery.Discover();
						foreach (CookingStation station in UnityEngine.Object.FindObjectsOfType<CookingStation>())
						{
							StationRpc.RegisterOn(station);
						}
						foreach (Fermenter fermenter in UnityEngine.Object.FindObjectsOfType<Fermenter>())
						{
							FermenterAddReceive.RegisterOn(fermenter);
						}
					}
					catch
					{
						harmony.UnpatchSelf();
						installed = false;
						installFailed = true;
						// The error is rethrown after rollback, so the caller of Tick or
						// Initialize sees it.
						throw;
					}
				}
				else
				{
					harmony.UnpatchSelf();
					installed = false;
					KitchenCraft.ClearScope();
				}
				Log.Verbose("Cooking native patch group " + (installed ? "installed" : "removed") + ".");
			}
			NativeCookingFeatures.Tick();
		}

		/// <summary>
		/// Walks the type tree recursively, yielding each type that itself carries [HarmonyPatch];
		/// a root without the attribute is still searched for nested patch classes.
		/// </summary>
		private static IEnumerable<Type> PatchTypes(Type type)
		{
			if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
			{
				yield return type;
			}
			foreach (Type nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
			{
				foreach (Type patch in PatchTypes(nested))
				{
					yield return patch;
				}
			}
		}

		/// <summary>
		/// Records a lease only when the view has a handler under the name's stable hash. It prunes
		/// leases whose view is gone and skips duplicates for the same view and hash.
		/// </summary>
		internal static void RememberRpc(ZNetView view, string name)
		{
			int hashCode = StringExtensionMethods.GetStableHashCode(name);
			if (view == null || !view.m_functions.TryGetValue(hashCode, out RoutedMethodBase method))
			{
				return;
			}
			rpcs.RemoveAll(p => !p.View.TryGetTarget(out ZNetView target) || target == null);
			// The object cast compares references, bypassing Unity's overloaded equality.
			if (!rpcs.Any(p => p.View.TryGetTarget(out ZNetView target) && (object)target == view && p.Hash == hashCode))
			{
				rpcs.Add(new RpcLease(view, hashCode, method));
			}
		}

		public static void Shutdown()
		{
			active = null;
			StationAddTransactions.Shutdown();
			NativeCookingFeatures.Shutdown();
			harmony?.UnpatchSelf();
			harmony = null;
			installed = installFailed = false;
			// Leases whose view is destroyed, or whose handler was replaced by another
			// registration, are left alone.
			foreach (RpcLease lease in rpcs)
			{
				// Remove only the exact method and handler this subsystem registered.
				if (lease.View.TryGetTarget(out ZNetView view) && view != null
					&& view.m_functions.TryGetValue(lease.Hash, out RoutedMethodBase method)
					&& lease.Handler.TryGetTarget(out object registered)
					&& method == registered)
				{
					view.m_functions.Remove(lease.Hash);
				}
			}
			rpcs.Clear();
			KitchenCraft.ClearScope();
			Kitchen.Clear();
			CookingSettings.Shutdown();
			Log = null;
		}

		public static void Report(string message)
		{
			Log?.Verbose(message);
		}

		/// <summary>
		/// Runs the action and logs its exception type and message instead of letting it propagate;
		/// when Log is null the error is dropped silently.
		/// </summary>
		public static void Run(string context, Action action)
		{
			try
			{
				action();
			}
			catch (Exception error)
			{
				Log?.Error(context + ": " + error.GetType().Name + ": " + error.Message);
			}
		}
	}
}

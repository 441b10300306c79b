using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

// Skips ZNetView.InvokeRPC when FermenterAddSend has sent the call its own way.
[HarmonyPatch(typeof(ZNetView), "InvokeRPC", [typeof(string), typeof(object[])])]
public static class RpcSendSwap
{
  // Returning false skips the original InvokeRPC, so the call goes out only once.
  [HarmonyPrefix]
  private static bool Prefix(ZNetView __instance, string method, object[] parameters) =>
      !FermenterAddSend.Swapped(__instance, method, parameters);
}

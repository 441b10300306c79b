namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Turns the game's fermenter add into larder_AddBase, which carries the adding cook's level to
/// the barrel's owner (see FermenterAddReceive).
/// </summary>
public static class FermenterAddSend
{
    private const string GameAdd = "RPC_AddItem";

    /// <summary>True when the call went out as larder_AddBase, so the game's own send is skipped.</summary>
    public static bool Swapped(ZNetView view, string method, object[] parameters)
    {
        if (!NativeCooking.Active || method != GameAdd || view == null || view.GetComponent<Fermenter>() == null
            || parameters is not [int slot, bool single]) return false;

        // Package order is slot, single, then level, as FermenterAddReceive reads it.
        var package = new ZPackage();
        package.Write(slot);
        package.Write(single);
        package.Write(CookLevel.Local());
        view.InvokeRPC(Keys.RpcAddBase, package);
        return true;
    }
}

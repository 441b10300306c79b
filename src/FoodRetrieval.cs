/*
 * Harmony prefixes on the take-all response and on inventory item selection snapshot the local
 * player's own non-empty tombstone into a Capture, which reaches the matching postfix as state.
 * The postfix acts only if the game method ran. It then rechecks that every snapshotted object and
 * identity is unchanged and that the tombstone's inventory is now empty, and if so reports the
 * tomb's ZDO id to FoodTopUp.Retrieved. Exceptions are swallowed and their type and message kept
 * in LastError, so a failure here never propagates into the game method.
 */
using System.Reflection;
using HarmonyLib;
using ZalraRia.Cyribex.Crucible;
namespace ZalraRia.Larder.Runtime;

/// <summary>
/// Detects when the local player empties their own tombstone, by take-all or by moving items out, and reports the retrieval.
/// </summary>
internal static class FoodRetrieval
{
    /// <summary>
    /// Complete compares each field against the live state afterward, so a world change, player
    /// swap, session generation change or replaced container between prefix and postfix cancels the
    /// report.
    /// </summary>
    internal sealed class Capture
    {
        internal TombStone Tomb;
        internal Container Container;
        internal Inventory Inventory;
        internal Player Player;
        internal Game Game;
        internal ZDO Zdo;
        internal long World;
        internal long PlayerId;
        internal long Generation;
    }

    /// <summary>
    /// Private InventoryGui fields read by reflection: the open container, the inventory a drag
    /// started from, and the dragged object, which is non-null while a drag is in progress.
    /// </summary>
    private static readonly FieldInfo currentContainer=AccessTools.Field(typeof(InventoryGui),"m_currentContainer");
    private static readonly FieldInfo dragInventory=AccessTools.Field(typeof(InventoryGui),"m_dragInventory");
    private static readonly FieldInfo dragObject=AccessTools.Field(typeof(InventoryGui),"m_dragGo");
    internal static string LastError { get; private set; }

    internal static Capture Before(Container container)
    {
        try
        {
            var tomb=container?container.GetComponent<TombStone>():null;var player=Player.m_localPlayer;var game=Game.instance;var zNet=ZNet.instance;
            if(!Plugin.Ready||!Plugin.AllowsUi||tomb==null||player==null||player.IsDead()||game==null||zNet==null||
               zNet.IsDedicated()||zNet.GetWorld()==null)return null;
            long world=zNet.GetWorldUID();long playerId=player.GetPlayerID();var profile=game.GetPlayerProfile();
            var localView=player.GetComponent<ZNetView>();var tombView=tomb.GetComponent<ZNetView>();var inventory=container.GetInventory();
            // The tomb counts only if its ZDO owner equals the local player's id and it still
            // holds items; an already empty tomb yields null, since the emptying must happen
            // inside the patched call to be detected.
            if(world==0||playerId==0||profile==null||profile.GetPlayerID()!=playerId||!Cyribex.Crucible.Plugin.Session.AuthorityReady||
               Cyribex.Crucible.Plugin.Session.WorldId!=world||localView==null||!localView.IsValid()||!localView.IsOwner()||tombView==null||
               !tombView.IsValid()||tombView.GetZDO()==null||tombView.GetZDO().GetLong(ZDOVars.s_owner,0)!=playerId||inventory==null||
               inventory.NrOfItems()==0)return null;
            return new Capture{Tomb=tomb,Container=container,Inventory=inventory,Player=player,Game=game,Zdo=tombView.GetZDO(),World=world,PlayerId=playerId,Generation=Cyribex.Crucible.Plugin.Session.Generation};
        }
        catch(System.Exception exception){LastError=exception.GetType().Name+": "+exception.Message;return null;}
    }

    internal static Capture BeforeTransfer(InventoryGui gui,InventoryGrid grid,ItemDrop.ItemData item,InventoryGrid.Modifier modifier)
    {
        try
        {
            var capture=Before(currentContainer.GetValue(gui) as Container);
            if(capture==null||grid==null)return null;var gridInventory=grid.GetInventory();
            // While something is dragged, the click qualifies only as a drop from the tomb's
            // inventory into the player's inventory; without a drag, only a Move-modifier click on
            // an item in the tomb's own grid qualifies.
            if((UnityEngine.GameObject)dragObject.GetValue(gui))return dragInventory.GetValue(gui)==capture.Inventory&&gridInventory==capture.Player.GetInventory()?capture:null;
            return modifier==InventoryGrid.Modifier.Move&&item!=null&&gridInventory==capture.Inventory?capture:null;
        }
        catch(System.Exception exception){LastError=exception.GetType().Name+": "+exception.Message;return null;}
    }

    internal static void Complete(Capture capture,bool original)
    {
        // original is false when another prefix skipped the game method, so nothing was moved.
        if(capture==null||!original)return;
        try
        {
            var player=Player.m_localPlayer;var zNet=ZNet.instance;
            if(!Plugin.Ready||!Plugin.AllowsUi||!capture.Tomb||!capture.Container||player!=capture.Player||player==null||player.IsDead()||
               Game.instance!=capture.Game||zNet==null||zNet.GetWorld()==null||zNet.GetWorldUID()!=capture.World||player.GetPlayerID()!=capture.PlayerId||
               Game.instance.GetPlayerProfile()?.GetPlayerID()!=capture.PlayerId||!Cyribex.Crucible.Plugin.Session.AuthorityReady||
               Cyribex.Crucible.Plugin.Session.WorldId!=capture.World||Cyribex.Crucible.Plugin.Session.Generation!=capture.Generation)return;
            var localView=player.GetComponent<ZNetView>();var tombView=capture.Tomb.GetComponent<ZNetView>();
            // Unlike Before, this also requires the tombstone's view to be locally owned, and it
            // reports only when the item count reached exactly zero, e.g. a tomb of 12 items
            // emptied by one take-all.
            if(localView==null||!localView.IsValid()||!localView.IsOwner()||tombView==null||!tombView.IsValid()||!tombView.IsOwner()||
                tombView.GetZDO()!=capture.Zdo||capture.Zdo.GetLong(ZDOVars.s_owner,0)!=capture.PlayerId||capture.Container.GetInventory()!=capture.Inventory||
                capture.Inventory.NrOfItems()!=0)return;
            FoodTopUp.Retrieved(capture.World,capture.PlayerId,capture.Zdo.m_uid.ToString());
        }
        catch(System.Exception exception){LastError=exception.GetType().Name+": "+exception.Message;}
    }

    [HarmonyPatch(typeof(Container),"RPC_TakeAllResponse")]
    internal static class TakeAllPatch
    {
        /// <summary>
        /// A denied take-all response yields null, so the postfix does nothing.
        /// </summary>
        [HarmonyPrefix]
        internal static void Before(Container __instance,bool granted,out Capture __state){__state=granted?FoodRetrieval.Before(__instance):null;}
        [HarmonyPostfix]
        internal static void After(Capture __state,bool __runOriginal){Complete(__state,__runOriginal);}
    }

    [HarmonyPatch(typeof(InventoryGui),"OnSelectedItem")]
    internal static class TransferPatch
    {
        [HarmonyPrefix]
        internal static void Before(InventoryGui __instance,InventoryGrid grid,ItemDrop.ItemData item,InventoryGrid.Modifier mod,out Capture __state){__state=BeforeTransfer(__instance,grid,item,mod);}
        [HarmonyPostfix]
        internal static void After(Capture __state,bool __runOriginal){Complete(__state,__runOriginal);}
    }
}

/*
 * Picks which inventory item automatic eating should consume, preferring items sitting in food
 * cells that the Mantle plugin reports through a Cyribex capability. TryFoodCells asks the single
 * accepted provider for those cells and checks them against the inventory bounds. SelectSameFood
 * marks items in those cells as primary and hands ranking to AutoEat.Select. If the cells are
 * unavailable or rejected, it falls back to the plain name lookup.
 */
using System;
using System.Collections.Generic;
using ZalraRia.Larder.Eating;

namespace ZalraRia.Larder.Runtime
{
  /// <summary>
  /// Optional Mantle integration for food consumed by automatic eating.
  /// </summary>
  public static class MantleFoodIntegration
  {
    /// <summary>
    /// Capability ID under which Mantle offers its food cells.
    /// </summary>
    public const string CapabilityId="cyribex.mantle.foodslots";

    /// <summary>The only provider accepted for the capability.</summary>
    public const string ProviderId="com.cyribex.mantle";
    /// <summary>
    /// Passed to TryResolve as the lowest capability version accepted.
    /// </summary>
    private static readonly System.Version MinimumVersion=new System.Version(1,0);

    /// <summary>
    /// Selects food, preferring the listed Mantle cells. Any missing
    /// or malformed answer yields the unchanged vanilla name match.
    /// </summary>
    public static ItemDrop.ItemData SelectSameFood(
      Player player,Inventory inventory,string sharedName)
    {
      // Only the local player's own inventory with a non-empty name is handled; anything else
      // yields no item.
      if(player==null || player!=Player.m_localPlayer ||
        inventory==null || !ReferenceEquals(inventory,player.GetInventory()) ||
        string.IsNullOrEmpty(sharedName))return null;
      IReadOnlyList<Tuple<int,int>> cells;
      if(!TryFoodCells(inventory,out cells))
        return inventory.GetItem(sharedName,-1);

      var items=inventory.GetAllItems();
      var candidates=new List<AutoEatCandidate>(items.Count);
      for(int index=0;index<items.Count;index++)
      {
        var item=items[index];
        bool primary=false;
        if(item!=null)
        {
          foreach(var cell in cells)
            if(item.m_gridPos.x==cell.Item1 && item.m_gridPos.y==cell.Item2)
              {primary=true;break;}
        }
        // Empty stacks and items below the current world level get a null name, so they cannot
        // match. The index lets the chosen candidate map back to items.
        candidates.Add(new AutoEatCandidate(
          item!=null && item.m_stack>0 &&
            item.m_worldLevel>=Game.m_worldLevel ? item.m_shared?.m_name : null,
          primary,index));
      }
      int selected=AutoEat.Select(sharedName,candidates);
      // A negative selection means no candidate matched.
      return selected<0 ? null : items[selected];
    }

    internal static bool TryFoodCells(Inventory inventory,
      out IReadOnlyList<Tuple<int,int>> cells)
    {
      cells=null;
      // Needs Crucible ready, session authority ready and a non-zero world id.
      if(!ZalraRia.Cyribex.Crucible.Plugin.IsReady || !ZalraRia.Cyribex.Crucible.Plugin.Session.AuthorityReady ||
         ZalraRia.Cyribex.Crucible.Plugin.Session.WorldId==0)return false;
      try
      {
        var capabilities=ZalraRia.Cyribex.Crucible.Plugin.Services.Capabilities;
        var providers=capabilities.Providers(CapabilityId);
        Func<IReadOnlyList<Tuple<int,int>>> provider;
        // Exactly one provider must exist and it must be owned by ProviderId.
        if(providers.Count!=1 || providers[0].Owner!=ProviderId ||
           !capabilities.TryResolve(CapabilityId,MinimumVersion,out provider))return false;
        var answer=provider();
        // The answer must hold one to five cells.
        if(answer==null || answer.Count==0 || answer.Count>5)return false;
        var accepted=new List<Tuple<int,int>>(answer.Count);
        foreach(var cell in answer)
        {
          // One null, out-of-grid or repeated cell rejects the whole answer; Contains uses Tuple's
          // value equality.
          if(cell==null || cell.Item1<0 || cell.Item1>=inventory.GetWidth() ||
             cell.Item2<0 || cell.Item2>=inventory.GetHeight() ||
             accepted.Contains(cell))return false;
          accepted.Add(cell);
        }
        cells=accepted;return true;
      }
      catch
      {
        // Any provider exception counts as no answer, so the caller uses the name lookup.
        return false;
      }
    }
  }
}

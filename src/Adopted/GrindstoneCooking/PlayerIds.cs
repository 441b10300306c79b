/*
 * Maps a character zdo to its stored player ID, and a player ID back to the peer owning that
 * character, returning 0 whenever lookup fails.
 */
namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

// Player identity and the peer that owns that player's character.
public static class PlayerIds
{
  public static long Of(ZDOID character)
  {
    if (ZDOMan.instance is null || character.IsNone()) { return 0L; }
    ZDO zdo = ZDOMan.instance.GetZDO(character);
    return zdo is not null ? zdo.GetLong(ZDOVars.s_playerID, 0L) : 0L;
  }

  // Which peer owns that player's character zdo, 0 when unknown.
  public static long PeerOf(long playerId)
  {
    Player local = Player.m_localPlayer;
    // The local player's own character resolves to this instance's UID without scanning the player
    // list.
    if (local != null && local.GetPlayerID() == playerId) { return ZNet.GetUID(); }
    if (ZNet.instance == null || ZDOMan.instance is null) { return 0L; }

    foreach (ZNet.PlayerInfo peer in ZNet.instance.GetPlayerList())
    {
      long owner = OwnerOf(peer.m_characterID, playerId);
      if (owner != 0L) { return owner; }
    }

    return 0L;
  }

  private static long OwnerOf(ZDOID character, long playerId)
  {
    ZDO zdo = character.IsNone() ? null : ZDOMan.instance.GetZDO(character);

    // A zdo whose stored player ID differs yields 0, so the scan moves on to the next peer.
    return zdo is not null && zdo.GetLong(ZDOVars.s_playerID, 0L) == playerId ? zdo.GetOwner() : 0L;
  }
}

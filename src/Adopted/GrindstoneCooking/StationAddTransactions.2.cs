using System;
using System.Collections.Generic;
using System.Globalization;
using ZalraRia.Larder;
using ZalraRia.Larder.Cooking;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking
{
    internal static class StationAddTransactions
    {
        private const string AddRpc="larder_AddReserved_v1", ResultRpc="larder_AddReservedResult_v1";
        private const string EscrowKey="larder.stationEscrow.v1", SequenceKey="larder.stationSequence.v1", ParkedKey="larder.stationEscrow.parked.v1", HoldKey="larder.stationHold.v1", ReceiptsKey="larder_add_receipts_v1", AttemptKey="larder_add_attempt_v1";
        private static Harmony transport;
        private static float nextPoll;
        private static Player sessionPlayer;
        private static readonly HashSet<long> created=new HashSet<long>(), awaitingProof=new HashSet<long>(), proven=new HashSet<long>(), unsaved=new HashSet<long>(), holdsAtLoad=new HashSet<long>();
        private const int ManyLimit=256;
        private sealed class Escrow { internal long World, Character, Sequence; internal ZDOID Station; internal string Item; internal float Level; internal bool Rejected;
            internal string Save(){var p=new ZPackage();p.Write(World);p.Write(Character);p.Write(Sequence);p.Write(Station);p.Write(Item);p.Write(Level);p.Write(Rejected);return p.GetBase64();}
            internal static Escrow Load(string value){var p=new ZPackage(value);return new Escrow{World=p.ReadLong(),Character=p.ReadLong(),Sequence=p.ReadLong(),Station=p.ReadZDOID(),Item=p.ReadString(),Level=p.ReadSingle(),Rejected=p.ReadBool()};}
        }
        private sealed class Attempt { internal long Character, Sequence; internal bool Rejected;
            internal string Save(){var p=new ZPackage();p.Write(Character);p.Write(Sequence);p.Write(Rejected);return p.GetBase64();}
            internal static Attempt Load(string value){var p=new ZPackage(value);var a=new Attempt{Character=p.ReadLong(),Sequence=p.ReadLong(),Rejected=p.ReadBool()};if(a.Character==0||a.Sequence<=0)throw new FormatException("Invalid station-add attempt.");return a;}
        }
        internal static void Initialize(){transport=new Harmony("com.cyribex.larder.cooking.transactions");transport.CreateClassProcessor(typeof(Register)).Patch();foreach(var st in UnityEngine.Object.FindObjectsOfType<CookingStation>())RegisterOn(st);}
        internal static void Shutdown(){transport?.UnpatchSelf();transport=null;nextPoll=0;sessionPlayer=null;created.Clear();awaitingProof.Clear();proven.Clear();unsaved.Clear();holdsAtLoad.Clear();}
        [HarmonyPatch(typeof(CookingStation),"Awake")]
        private sealed class Register
        {
            [HarmonyPostfix]
            private static void Postfix(CookingStation __instance){RegisterOn(__instance);}
        }
        private static void RegisterOn(CookingStation station)
        {
            if(station==null||station.m_skill!=Skills.SkillType.Cooking)return;
            var view=station.m_nview;
            if(view==null||!view.IsValid()||view.m_functions.ContainsKey(AddRpc.GetStableHashCode()))return;
            view.Register<ZPackage>(AddRpc,(sender,p)=>NativeCooking.Run("reserved station add",()=>Receive(station,sender,p)));
            view.Register<ZPackage>(ResultRpc,(sender,p)=>NativeCooking.Run("station add result",()=>Result(station,sender,p)));
            NativeCooking.RememberRpc(view,AddRpc);NativeCooking.RememberRpc(view,ResultRpc);
        }
        private static bool Local(Player player)
        {
            return player!=null&&player==Player.m_localPlayer&&player.m_nview!=null&&player.m_nview.IsValid()&&player.m_nview.IsOwner()&&ZNet.instance!=null&&ZNet.instance.GetWorld()!=null;
        }
        internal static bool Begin(CookingStation station,Humanoid user,ItemDrop.ItemData item)
        {
            var player=user as Player;
            if(!Local(player)||player.IsDead()||player.GetPlayerID()==0||item==null||item.m_stack<1||!player.GetInventory().ContainsItem(item))return false;
            NoteSession(player);ParkForeign(player);ParkIfStationUnloaded(player);ActivateParked(player);
            if(player.m_customData.ContainsKey(EscrowKey))return false;
            long previous=0;string stored;
            if(player.m_customData.TryGetValue(SequenceKey,out stored)&&!long.TryParse(stored,NumberStyles.None,CultureInfo.InvariantCulture,out previous))return false;
            if(previous<0||previous==long.MaxValue)return false;
            var copy=item.Clone();copy.m_stack=1;copy.m_gridPos=new Vector2i(0,0);
            var container=new Inventory("Larder escrow",null,1,1);container.m_inventory.Add(copy);
            var package=new ZPackage();container.Save(package);
            var escrow=new Escrow{World=ZNet.instance.GetWorldUID(),Character=player.GetPlayerID(),Sequence=previous+1,Station=station.m_nview.GetZDO().m_uid,Item=package.GetBase64(),Level=CookLevel.Local()};
            created.Add(escrow.Sequence);unsaved.Add(escrow.Sequence);
            player.m_customData[SequenceKey]=escrow.Sequence.ToString(CultureInfo.InvariantCulture);
            player.m_customData[EscrowKey]=escrow.Save();
            var inventory=player.GetInventory();item.m_stack--;if(item.m_stack==0)inventory.m_inventory.Remove(item);
            try{inventory.Changed(false,false);}catch(Exception notification){NativeCooking.Report("Escrow inventory notification: "+notification.Message);}
            if(Persist(player))unsaved.Remove(escrow.Sequence);
            if(!unsaved.Contains(escrow.Sequence))Send(station,escrow);return true;
        }
        internal static void Tick()
        {
            if(Time.realtimeSinceStartup<nextPoll)return;
            nextPoll=Time.realtimeSinceStartup+2;
            var player=Player.m_localPlayer;if(!Local(player))return;
            NativeCooking.Run("station escrow recovery",()=>Recover(player));
        }
        private static void NoteSession(Player player)
        {
            if(sessionPlayer==player)return;
            sessionPlayer=player;
            created.Clear();awaitingProof.Clear();proven.Clear();unsaved.Clear();holdsAtLoad.Clear();
            var holds=LoadMany(player,HoldKey);if(holds==null)return;
            foreach(var hold in holds)holdsAtLoad.Add(hold.Sequence);
        }
        private static void Recover(Player player)
        {
            NoteSession(player);
            ParkForeign(player);ParkIfStationUnloaded(player);ActivateParked(player);
            ReconcileHolds(player);
            string value;if(!player.m_customData.TryGetValue(EscrowKey,out value))return;
            Escrow escrow;try{escrow=Escrow.Load(value);}catch(Exception e){NativeCooking.Report("Escrow load: "+e.Message);return;}
            if(escrow.Character!=player.GetPlayerID()||escrow.World!=ZNet.instance.GetWorldUID())return;
            if(unsaved.Contains(escrow.Sequence)){if(!Persist(player))return;unsaved.Remove(escrow.Sequence);}
            if(escrow.Rejected){FinishReject(player,escrow);return;}
            var station=Find(escrow.Station);if(station==null)return;
            StationAddDecision decision;
            if(!TryDecision(station,escrow,out decision))return;
            if(decision==StationAddDecision.Accepted)
            {
                if(created.Contains(escrow.Sequence)||awaitingProof.Contains(escrow.Sequence)){RememberHold(player,escrow);return;}
                CommitProven(player,escrow);
                return;
            }
            if(decision==StationAddDecision.Failed)return;
            if(decision==StationAddDecision.Rejected){escrow.Rejected=true;FinishReject(player,escrow);return;}
            if(!created.Contains(escrow.Sequence))awaitingProof.Add(escrow.Sequence);
            RegisterOn(station);
            Send(station,escrow);
        }
        private static void CommitProven(Player player,Escrow escrow)
        {
            proven.Add(escrow.Sequence);player.m_customData.Remove(EscrowKey);DropHold(player,escrow);Persist(player);
        }
        private static void RememberHold(Player player,Escrow escrow)
        {
            var holds=LoadMany(player,HoldKey);if(holds==null)return;
            bool add=!holds.Exists(h=>h.World==escrow.World&&h.Character==escrow.Character&&h.Sequence==escrow.Sequence);
            if(add)holds.Add(escrow);
            player.m_customData[HoldKey]=SaveMany(holds);
            bool removeEscrow=player.m_customData.Remove(EscrowKey);
            if(add||removeEscrow)Persist(player);
        }
        private static void DropHold(Player player,Escrow escrow)
        {
            var holds=LoadMany(player,HoldKey);if(holds==null)return;
            if(holds.RemoveAll(h=>h.World==escrow.World&&h.Character==escrow.Character&&h.Sequence==escrow.Sequence)==0)return;
            if(holds.Count==0)player.m_customData.Remove(HoldKey);else player.m_customData[HoldKey]=SaveMany(holds);
        }
        private static void FinishReject(Player player,Escrow escrow)
        {
            var saved=escrow.Save();bool changed;string current;
            changed=!player.m_customData.TryGetValue(EscrowKey,out current)||current!=saved;
            player.m_customData[EscrowKey]=saved;
            if(TryGive(player,escrow,()=>player.m_customData.Remove(EscrowKey)))changed=true;
            if(changed)Persist(player);
        }
        private static void ParkForeign(Player player)
        {
            Escrow active;
            if(!TryLoadActive(player,out active))return;
            if(active.Character!=player.GetPlayerID()||active.World==ZNet.instance.GetWorldUID())return;
            Park(player,active);
        }
        private static void ParkIfStationUnloaded(Player player)
        {
            Escrow active;
            if(ZNetScene.instance==null||!TryLoadActive(player,out active)||active.Rejected)return;
            if(active.World!=ZNet.instance.GetWorldUID()||active.Character!=player.GetPlayerID())return;
            if(Find(active.Station)!=null)return;
            Park(player,active);
        }
        private static void Park(Player player,Escrow escrow)
        {
            var parked=LoadMany(player,ParkedKey);if(parked==null)return;
            parked.RemoveAll(e=>e.World==escrow.World&&e.Character==escrow.Character&&e.Sequence==escrow.Sequence);
            parked.Add(escrow);player.m_customData[ParkedKey]=SaveMany(parked);player.m_customData.Remove(EscrowKey);Persist(player);
        }
        private static void ActivateParked(Player player)
        {
            if(player.m_customData.ContainsKey(EscrowKey))return;
            var parked=LoadMany(player,ParkedKey);if(parked==null||parked.Count==0)return;
            long world=ZNet.instance.GetWorldUID(),character=player.GetPlayerID();
            int index=parked.FindIndex(e=>e.World==world&&e.Character==character&&(e.Rejected||Find(e.Station)!=null));if(index<0)return;
            var active=parked[index];parked.RemoveAt(index);player.m_customData[EscrowKey]=active.Save();
            if(parked.Count==0)player.m_customData.Remove(ParkedKey);else player.m_customData[ParkedKey]=SaveMany(parked);
            Persist(player);
        }
        private static void ReconcileHolds(Player player)
        {
            if(!player.m_customData.ContainsKey(HoldKey))return;
            var holds=LoadMany(player,HoldKey);if(holds==null)return;
            long world=ZNet.instance.GetWorldUID(),character=player.GetPlayerID();
            bool changed=false;
            for(int i=holds.Count-1;i>=0;i--)
            {
                var hold=holds[i];
                if(hold.World!=world||hold.Character!=character||!holdsAtLoad.Contains(hold.Sequence))continue;
                var station=Find(hold.Station);if(station==null)continue;
                StationAddDecision decision;if(!TryDecision(station,hold,out decision))continue;
                if(decision==StationAddDecision.Accepted){holds.RemoveAt(i);changed=true;continue;}
                if(decision==StationAddDecision.Failed)continue;
                if(TryGive(player,hold,()=>{holds.RemoveAt(i);if(holds.Count==0)player.m_customData.Remove(HoldKey);else player.m_customData[HoldKey]=SaveMany(holds);}))changed=true;
            }
            if(!changed)return;
            if(holds.Count==0)player.m_customData.Remove(HoldKey);else player.m_customData[HoldKey]=SaveMany(holds);
            Persist(player);
        }
        private static bool TryLoadActive(Player player,out Escrow escrow)
        {
            escrow=null;string value;if(!player.m_customData.TryGetValue(EscrowKey,out value))return false;
            try{escrow=Escrow.Load(value);return true;}catch(Exception e){NativeCooking.Report("Escrow load: "+e.Message);return false;}
        }
        private static List<Escrow> LoadMany(Player player,string key)
        {
            string value;if(!player.m_customData.TryGetValue(key,out value)||string.IsNullOrEmpty(value))return new List<Escrow>();
            try{var package=new ZPackage(value);int count=package.ReadInt();if(count<0||count>ManyLimit)return null;var values=new List<Escrow>(count);for(int i=0;i<count;i++)values.Add(Escrow.Load(package.ReadString()));return values;}
            catch(Exception e){NativeCooking.Report("Escrow list: "+e.Message);return null;}
        }
        private static string SaveMany(List<Escrow> items)
        {
            var package=new ZPackage();package.Write(items.Count);foreach(var item in items)package.Write(item.Save());return package.GetBase64();
        }
        private static bool Persist(Player player)
        {
            try{var game=Game.instance;var profile=game?game.GetPlayerProfile():null;if(profile==null||profile.GetPlayerID()!=player.GetPlayerID())return false;profile.SavePlayerData(player);return profile.Save();}
            catch(Exception e){NativeCooking.Report("Escrow character save: "+e.Message);return false;}
        }
        private static CookingStation Find(ZDOID id)
        {
            var instance=ZNetScene.instance==null?null:ZNetScene.instance.FindInstance(id);
            var station=instance==null?null:instance.GetComponent<CookingStation>();
            if(station==null||station.m_nview==null||!station.m_nview.IsValid())return null;return station;
        }
        private static bool TryDecision(CookingStation station,Escrow escrow,out StationAddDecision decision)
        {
            decision=StationAddDecision.Pending;
            try
            {
                var zdo=station.m_nview.GetZDO();if(zdo==null)return false;
                var receipts=StationAddReceipts.Parse(zdo.GetString(ReceiptsKey,""));
                decision=receipts.Check(escrow.Character,escrow.Sequence);
                string stored=zdo.GetString(AttemptKey,"");
                if(string.IsNullOrEmpty(stored))return true;
                var attempt=Attempt.Load(stored);
                if(attempt.Character!=escrow.Character||attempt.Sequence!=escrow.Sequence)return true;
                if(decision==StationAddDecision.Accepted||decision==StationAddDecision.Rejected)return true;
                if(!attempt.Rejected)return false;
                decision=StationAddDecision.Rejected;
                return true;
            }catch(Exception e){NativeCooking.Report("Escrow receipt: "+e.Message);return false;}
        }
        private static bool TryGive(Player player,Escrow escrow,Action commit)
        {
            if(player.IsDead())return false;
            var inventory=player.GetInventory();
            var slot=inventory.FindEmptySlot(false);if(slot.x<0)return false;
            var container=ReadItem(escrow);if(container==null)return false;
            var item=container.m_inventory[0];item.m_gridPos=slot;inventory.m_inventory.Add(item);commit();
            try{inventory.Changed(false,false);}catch(Exception notification){NativeCooking.Report("Escrow inventory notification: "+notification.Message);}
            return true;
        }
        private static void Send(CookingStation station,Escrow escrow)
        {
            var container=ReadItem(escrow);if(container==null)return;
            var item=container.m_inventory[0];
            var package=new ZPackage();
            package.Write(escrow.World);package.Write(escrow.Character);package.Write(escrow.Sequence);
            package.Write(item.m_dropPrefab.name);package.Write(item.m_cheated);package.Write(escrow.Level);
            station.m_nview.InvokeRPC(AddRpc,package);
        }
        private static Inventory ReadItem(Escrow escrow)
        {
            if(ObjectDB.instance==null)return null;
            var inventory=new Inventory("Larder escrow",null,1,1);
            inventory.Load(new ZPackage(escrow.Item));
            return inventory.m_inventory.Count==1&&inventory.m_inventory[0].m_stack==1?inventory:null;
        }
        private static void Receive(CookingStation station,long sender,ZPackage p)
        {
            var view=station.m_nview;if(!view.IsValid()||!view.IsOwner()||ZNet.instance==null)return;
            long world=p.ReadLong(),character=p.ReadLong(),sequence=p.ReadLong();string prefab=p.ReadString();bool cheated=p.ReadBool();float level=p.ReadSingle();
            if(world!=ZNet.instance.GetWorldUID())return;
            var zdo=view.GetZDO();
            var receipts=StationAddReceipts.Parse(zdo.GetString(ReceiptsKey,""));
            var prior=receipts.Check(character,sequence);
            if(prior==StationAddDecision.Failed)return;
            if(prior!=StationAddDecision.Pending){Reply(view,sender,world,character,sequence,prior==StationAddDecision.Accepted);return;}
            string stored=zdo.GetString(AttemptKey,"");
            if(!string.IsNullOrEmpty(stored))
            {
                var attempt=Attempt.Load(stored);
                var prior2=receipts.Check(attempt.Character,attempt.Sequence);
                if(prior2!=StationAddDecision.Accepted&&prior2!=StationAddDecision.Rejected)
                {
                    if(!attempt.Rejected)return;
                    if(prior2==StationAddDecision.Pending){zdo.Set(ReceiptsKey,receipts.Record(attempt.Character,attempt.Sequence,false));receipts=StationAddReceipts.Parse(zdo.GetString(ReceiptsKey,""));}
                    zdo.Set(AttemptKey,"");
                    if(attempt.Character==character&&attempt.Sequence==sequence){Reply(view,sender,world,character,sequence,false);return;}
                }
            }
            var accepted=receipts.Record(character,sequence,true);
            var rejected=StationAddReceipts.Parse(zdo.GetString(ReceiptsKey,"")).Record(character,sequence,false);
            if(!NativeCooking.Active){zdo.Set(ReceiptsKey,rejected);Reply(view,sender,world,character,sequence,false);return;}
            var attempt2=new Attempt{Character=character,Sequence=sequence};
            zdo.Set(AttemptKey,attempt2.Save());
            StationRpc.ApplyAdd(station,sender,prefab,cheated,level,(slot,placed)=>
            {
                if(!view.IsValid()||!view.IsOwner())return;
                string saved=placed?accepted:rejected;
                try{zdo.Set(ReceiptsKey,saved);}
                catch
                {
                    if(zdo.GetString(ReceiptsKey,"")==saved)return;
                    if(placed){string current;float cook;CookingStation.Status status;bool cold;station.GetSlot(slot,out current,out cook,out status,out cold);if(current!=prefab)throw;station.SetSlot(slot,"",0,CookingStation.Status.NotDone,false);}
                    attempt2.Rejected=true;zdo.Set(AttemptKey,attempt2.Save());throw;
                }
                zdo.Set(AttemptKey,"");
                Reply(view,sender,world,character,sequence,placed);
            });
        }
        private static void Reply(ZNetView view,long sender,long world,long character,long sequence,bool accepted)
        {
            var package=new ZPackage();package.Write(world);package.Write(character);package.Write(sequence);package.Write(accepted);view.InvokeRPC(sender,ResultRpc,package);
        }
        private static void Result(CookingStation station,long sender,ZPackage p)
        {
            var player=Player.m_localPlayer;string value;
            if(!Local(player)||sender!=station.m_nview.GetZDO().GetOwner()||!player.m_customData.TryGetValue(EscrowKey,out value))return;
            var escrow=Escrow.Load(value);
            long world=p.ReadLong(),character=p.ReadLong(),sequence=p.ReadLong();bool accepted=p.ReadBool();
            if(world!=ZNet.instance.GetWorldUID()||escrow.World!=world||escrow.Character!=character||player.GetPlayerID()!=character||escrow.Sequence!=sequence||escrow.Station!=station.m_nview.GetZDO().m_uid||escrow.Rejected)return;
            NoteSession(player);
            if(!accepted){escrow.Rejected=true;FinishReject(player,escrow);return;}
            if(proven.Contains(escrow.Sequence)){CommitProven(player,escrow);return;}
            RememberHold(player,escrow);
        }
    }
}

/*
 * Runs multiplayer party rounds on top of the single-player battle and extraction code. A
 * persistent component starts a room when the party client reports a match. On a guest it applies
 * the host's snapshots each frame. On the host it drives every other human as a Remote: it
 * consumes their queued inputs in inputId order, steers them along paths or chases, and
 * checkpoints their gear usage every two seconds. It also publishes a world snapshot every 0.05
 * seconds. The static remotes map and ownFrame are the state other classes read through the static
 * accessors, and every equipment or finish reply is parsed as EquipmentReply JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Order 150 makes Unity run this Update after components with a lower execution order in the same
/// frame.
/// </summary>
[DefaultExecutionOrder(150)]
public sealed class IcePartyGame:MonoBehaviour{
/// <summary>
/// One actor's entry in a published snapshot; x and z are world units taken from Point, and the two
/// sequence fields echo how far the host has consumed that player's inputs and applied their
/// movement.
/// </summary>
[Serializable]public sealed class PlayerFrame{
    public string guid;public int playerId,energy,gold,tick,processedInputSeq,movementInputSeq;public float x,z,healingSeconds,medicineCooldownSeconds;
    public bool alive;public float[] cooldowns;public IceExtractionGame.Raid raid;public IceExtractionGame.Request usage;
}
/// <summary>
/// Snapshot the host serializes with JsonUtility; decodedWorld is NonSerialized, so it is never
/// written and is only filled locally by DecodePresentation when world is non-empty.
/// </summary>
[Serializable]public sealed class Frame{
    public string world;public IcePartyWorld.ViewerFrame[] worldByViewer;public PlayerFrame[] actors;public IceExtractionGame.DropVisual[] drops;
    public IceExtractionGame.PublicMap map;[NonSerialized]public IcePartyWorld.DecodedFrame decodedWorld;public bool ended;
}
/// <summary>
/// Host-side state for one other human. evacAt is 0 when no evacuation is running, PositiveInfinity
/// while evac_start is in flight, then the completion time; evacSequence is bumped to invalidate
/// callbacks from earlier requests. deferredOutcome holds a finish that arrived while an inventory
/// exchange was pending. pendingMovementSeq is the move input whose path is in progress and becomes
/// movementInputSeq once a step is taken.
/// </summary>
sealed class Remote{
    public int playerId,lastTick,waypoint,gold,processedInputSeq,movementInputSeq,pendingMovementSeq;public string guid,chase;public List<Vector3> path=new List<Vector3>();
    public IceExtractionGame.Raid raid;public float checkpointAt,evacAt;public int evacHp;public string deferredOutcome;public int evacSequence;public Vector3 evacPoint;
    public bool finishing,inventoryPending;
}[Serializable]sealed class EquipmentReply{public bool ok;public int code;public string extraction,message;}
/// <summary>
/// Static, so it outlives the component; Reset is what clears it between rooms.
/// </summary>
static readonly Dictionary<string,Remote>remotes=new Dictionary<string,Remote>();static IcePartyGame instance;
/// <summary>
/// ackInputId is the highest room input already handled on the host and is published with each
/// snapshot; appliedSnapshot is the last snapshotSeq a guest applied.
/// </summary>
static PlayerFrame ownFrame;bool loaded,closed,selfFinished,ending,selfSettlementPending,mapActivated;int ackInputId,appliedSnapshot;float nextSnapshot,nextSettlement;
/// <summary>
/// loadReadyAfterFrame stays -1 until members have been spawned and the map prepared.
/// </summary>
bool windowExit,windowExitSent;float windowExitAt;string roomId="";int loadReadyAfterFrame=-1;
public static bool Guest=>IcePartyClient.ActiveRoom!=null&&!IcePartyClient.IsHost;
/// <summary>
/// With no room at all (solo play) the room counts as ready.
/// </summary>
public static bool RoomReady=>IcePartyClient.ActiveRoom==null||IcePartyClient.ActiveRoom.phase=="active";
/// <summary>
/// True for a host that is not the server worker and has already finished its own raid.
/// </summary>
public static bool IsSpectatingHost=>!IceServerWorker.Active&&IcePartyClient.IsHost&&instance!=null&&instance.selfFinished;
/// <summary>
/// First remote that still has a raid and is not finishing; 0 when there is none.
/// </summary>
public static int WorldOwnerId{get{var v=remotes.Values.FirstOrDefault(r=>!r.finishing&&r.raid!=null);return v==null?0:v.playerId;}}
public static IceExtractionGame.Raid WorldRaid{get{var v=remotes.Values.FirstOrDefault(r=>!r.finishing&&r.raid!=null);return v==null?null:v.raid;}}
/// <summary>
/// Besides setting selfFinished, tells bot tactics the local player has left the raid.
/// </summary>
public static void MarkSelfFinished(string outcome){if(instance!=null)instance.selfFinished=true;if(BattlePlayers.me!=null)IceBotTactics.MarkExtracted(BattlePlayers.me.animal.guid);}
/// <summary>
/// Routes a reply to ApplyReply for the remote with that playerId; ignored when there is no
/// instance or no matching remote.
/// </summary>
public static void AcceptWorldReply(int playerId,string json){if(instance==null)return;var target=remotes.Values.FirstOrDefault(v=>v.playerId==playerId);if(target!=null)instance.ApplyReply(target,json);}
/// <summary>
/// Host only: points every remote raid, and the local game's raid, at the source's containers, bots
/// and mapBoxes so all raids see one world.
/// </summary>
public static void ShareWorldState(IceExtractionGame.Raid source){
 if(source==null||!IcePartyClient.IsHost)return;
 foreach(var remote in remotes.Values){
  if(remote.raid==null)continue;
  remote.raid.containers=source.containers;remote.raid.bots=source.bots;remote.raid.mapBoxes=source.mapBoxes;
 }
 IceExtractionGame.State owner=IceExtractionGame.Instance==null?null:IceExtractionGame.Instance.data;
 if(owner!=null&&owner.raid!=null){owner.raid.containers=source.containers;owner.raid.bots=source.bots;owner.raid.mapBoxes=source.mapBoxes;}
}
public static PlayerFrame OwnFrame=>ownFrame;
/// <summary>
/// On the host, true for actors with a remote entry; the local player is excluded unless the server
/// worker is active.
/// </summary>
public static bool RemoteHuman(BattleAnimal actor){return IcePartyClient.IsHost&&actor!=null&&(IceServerWorker.Active||!ReferenceEquals(actor,BattlePlayers.me))&&remotes.ContainsKey(actor.animal.guid);}
public static IceExtractionGame.Raid GetRemoteRaid(string guid){return remotes.TryGetValue(guid,out var remote)?remote.raid:null;}
/// <summary>
/// True while an Exchange for that player is waiting on its replies.
/// </summary>
public static bool InventoryBusy(string guid){return remotes.TryGetValue(guid,out var remote)&&remote.inventoryPending;}
/// <summary>
/// Runs once after the first scene load; the instance guard prevents a second object, and
/// DontDestroyOnLoad keeps it across scene changes.
/// </summary>
[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]static void Install(){
 if(instance!=null)return;var owner=new GameObject("IcePartyGame");DontDestroyOnLoad(owner);instance=owner.AddComponent<IcePartyGame>();
}
void Awake(){IcePartyClient.MatchStarted+=StartRoom;}
void OnDestroy(){IcePartyClient.MatchStarted-=StartRoom;if(instance==this)instance=null;}
/// <summary>
/// A repeated start for the same room id is ignored; otherwise all party state is reset first.
/// runInBackground keeps the game ticking while the window is unfocused.
/// </summary>
void StartRoom(string match,string extraction,IcePartyClient.RoomState room){
 if(roomId==room.id)return;Reset();roomId=room.id;Application.runInBackground=true;
 IceMatchmaking.Instance.StartPartyMatch(match,extraction);
}
/// <summary>
/// Clears the shared static state even when no component exists, then resets the instance's
/// per-room flags.
/// </summary>
public static void Reset(){
 remotes.Clear();ownFrame=null;IceOwnMovementPresentation.Reset();IcePartyWorld.Reset();IceLocalRaidLedger.Reset();
 if(instance==null)return;
 instance.roomId="";instance.loaded=false;instance.loadReadyAfterFrame=-1;instance.mapActivated=false;instance.closed=false;instance.selfFinished=false;instance.ending=false;instance.nextSnapshot=instance.nextSettlement=0;
 instance.selfSettlementPending=false;instance.ackInputId=instance.appliedSnapshot=0;instance.windowExit=instance.windowExitSent=false;instance.windowExitAt=0;
}
/// <summary>
/// windowExitAt is set to 0 so the next TickWindowExit acts at once.
/// </summary>
public static void BeginWindowExit(){if(instance==null)return;instance.windowExit=true;instance.windowExitAt=0;IcePcControls.StopMovement();}
/// <summary>
/// Leaves the room step by step, throttled by windowExitAt and held back while local commands are
/// pending. While loading, it reports a load failure once. A guest sends one leave command. A host
/// abandons one unfinished remote per second, then abandons its own raid once no member is left
/// unfinished.
/// </summary>
void TickWindowExit(IcePartyClient.RoomState room){
 if(Time.unscaledTime<windowExitAt)return;var game=IceExtractionGame.Instance;if(game==null||game.PendingLocalCommands)return;
 if(room.phase=="loading"){
  if(!windowExitSent){windowExitSent=true;IcePartyClient.NotifyLoadFailed(_=>game.RefreshPartySettlement());}
  return;
 }
 if(room.phase!="active")return;
 if(Guest){
  if(!windowExitSent){windowExitSent=true;IcePartyClient.SendCommand(new IcePartyClient.Command{kind="leave"});}
  return;
 }
 // The loop returns after the first unfinished member, so a member without a Remote entry blocks
 // the host's own abandon until it finishes or leaves.
 foreach(var member in room.members??new IcePartyClient.Member[0])if(member.playerId!=room.selfPlayerId&&member.status!="finished"&&member.status!="left"){
  if(!remotes.TryGetValue(member.guid,out var remote))return;
  if(!remote.finishing){windowExitAt=Time.unscaledTime+1f;FinishRemote(remote,"abandon");}
  return;
 }
 if(game.data!=null&&game.data.raid!=null&&!game.Busy){windowExitAt=Time.unscaledTime+1f;game.Finish("abandon",null);}
}
void Update(){
 // Restarts when the active room changed and match data is waiting.
 var room=IcePartyClient.ActiveRoom;if(room==null)return;if(roomId!=room.id&&!string.IsNullOrEmpty(IcePartyClient.PendingMatchJSON))StartRoom(IcePartyClient.PendingMatchJSON,IcePartyClient.PendingExtractionJSON,room);
 // A closed room is handled once. Before presentation is ready, and with no readyAt, it is treated
 // as a failed start; otherwise the battle is marked applied and settlement is refreshed.
 if(room.phase=="closed"){if(!closed){closed=true;if(!IceServerWorker.Active){var reason=string.IsNullOrEmpty(room.reason)?IceLocalization.T("本局已结束"):IceLocalization.T("本局结束：")+room.reason;IcePcGame.ShowNotice(reason);if(!IcePcGame.BattlePresentationReady&&room.readyAt<=0)IcePcGame.NotifyPreparedStartFailure(reason);else{IcePcGame.NotifyBattleWorldApplied();IceExtractionGame.Instance.RefreshPartySettlement();}}}return;}
 // A host in window exit skips the rest of the frame, while a guest keeps applying snapshots.
 if(windowExit){TickWindowExit(room);if(IcePartyClient.IsHost)return;}
 // Nothing below runs outside battle or results, before the local player exists and the battle
 // starts, or while BattlePlayers.jiasu is set.
 if((!IcePcGame.InBattle&&IcePcGame.Mode!=IcePcGame.PcMode.Results)||BattlePlayers.me==null||!BattlePlayers.start||BattlePlayers.jiasu)return;
 // Loading takes at least two frames. The first spawns members and, on the host, prepares the map;
 // if the map is not ready yet, the whole step repeats next frame. Later frames wait for HoldReady
 // before reporting loaded once.
 if(!loaded){
  if(loadReadyAfterFrame<0){
   SpawnMembers(room);if(IcePartyClient.IsHost&&!IceExtractionGame.Instance.PreparePartyMap())return;
   loadReadyAfterFrame=Time.frameCount+1;return;
  }
  if(Time.frameCount<loadReadyAfterFrame)return;if(IceLoadingChecksV13.HoldReady(room.id))return;
  loaded=true;IcePartyClient.MarkLoaded();
 }
 if(room.phase!="active")return;
 // The host activates the party map while its raid is still "reserved".
 if(IcePartyClient.IsHost&&IceExtractionGame.Instance.data!=null&&IceExtractionGame.Instance.data.raid!=null&&IceExtractionGame.Instance.data.raid.status=="reserved"){IceExtractionGame.Instance.ActivatePartyMap(room.readyAt);IcePcGame.NotifyBattleWorldApplied();}
 if(Guest){
  // A guest whose own member status is finished or left stops taking its own frame and refreshes
  // settlement once.
  var self=(room.members??new IcePartyClient.Member[0]).FirstOrDefault(v=>v.guid==room.selfGuid);
  if(self!=null&&(self.status=="finished"||self.status=="left"))if(!selfFinished){selfFinished=true;ownFrame=null;IceExtractionGame.Instance.RefreshPartySettlement();}
  // Only a newer snapshotSeq is applied. A decode exception leaves decoded null, so
  // appliedSnapshot does not advance and the same snapshot is tried again next frame.
  if(room.snapshotSeq>appliedSnapshot&&!string.IsNullOrEmpty(room.snapshot)){
   double applyStart=IcePerformance.Now;Frame f=room.presentation;IcePartyWorld.DecodedFrame decoded=null;try{if(f==null)f=DecodePresentation(room.snapshot);if(f!=null)decoded=f.decodedWorld??IcePartyWorld.DecodeTransport(f.world);}catch(Exception){}
   if(decoded!=null&&IcePartyWorld.Apply(decoded)){
    appliedSnapshot=room.snapshotSeq;
    if(!selfFinished){
     // The map is applied and activated only once per room.
     if(!mapActivated&&IceExtractionGame.Instance.ApplyPartyMap(f.map)){mapActivated=true;IceExtractionGame.Instance.ActivatePartyMap(room.readyAt);}
     ownFrame=(f.actors??new PlayerFrame[0]).FirstOrDefault(v=>v.guid==room.selfGuid);
     if(ownFrame!=null){IceExtractionGame.Instance.ApplyPartyFrame(ownFrame);IceOwnMovementPresentation.Confirm(ownFrame);}
    }
    // Guests mirror the host's end flag.
    Battle.is_end=f.ended;
    if(mapActivated&&ownFrame!=null)IcePcGame.NotifyBattleWorldApplied();
   }
   IcePerformance.AppliedWorld(applyStart);
  }
  return;
 }
 // Members reported as left or finished stop being driven. In extraction, a member who left drops
 // their loot where their actor stands.
 foreach(var member in room.members??new IcePartyClient.Member[0]){
  if(!remotes.TryGetValue(member.guid,out var remote))continue;if(remote.finishing)continue;
  if(member.status=="left"||member.status=="finished"){remote.finishing=true;remote.path.Clear();remote.chase=null;remote.evacAt=0;if(BattlePlayers.players.TryGetValue(member.guid,out var actor)){if(member.status=="left"&&IceLocalModes.IsExtraction)IceExtractionGame.Instance.PartyDrop(member.guid,Point(actor));IceBotTactics.MarkExtracted(member.guid);}}
 }
 // room.inputs can still hold already handled inputs, so ackInputId skips every inputId at or
 // below the last one handled.
 foreach(var input in room.inputs??new IcePartyClient.InputMessage[0]){if(input.inputId<=ackInputId)continue;Handle(input);ackInputId=input.inputId;}
 foreach(var remote in remotes.Values.ToArray())TickRemote(remote,room);
 // After the battle ends, FinishAll is retried every two seconds, since it returns early while
 // local commands are pending.
 if(Battle.is_end&&Time.unscaledTime>=nextSettlement){ending=true;nextSettlement=Time.unscaledTime+2;FinishAll();}
 if(IcePartyClient.SoloHost||Time.unscaledTime<nextSnapshot)return;
 // The 0.05 second interval gives at most 20 snapshots per second.
 nextSnapshot=Time.unscaledTime+.05f;
 double snapshotStart=IcePerformance.Now;
 List<PlayerFrame> actors=new List<PlayerFrame>();var own=IceExtractionGame.Instance.data;
 // The host adds its own actor only when it is a playing, unfinished host with a raid, not
 // client-hosted and not the server worker.
 if(!IcePartyClient.ClientHosted&&!IceServerWorker.Active&&!selfFinished&&own!=null&&own.raid!=null)
  actors.Add(new PlayerFrame{guid=room.selfGuid,playerId=room.selfPlayerId,gold=own.gold,raid=FrameRaid(own.raid),usage=IceExtractionGame.Instance.CaptureUsage(),energy=IcePcSkillKit.Energy,cooldowns=Enumerable.Range(0,4).Select(IcePcSkillKit.GetRemaining).ToArray(),x=Point(BattlePlayers.me).x,z=Point(BattlePlayers.me).z,alive=!BattlePlayers.me.is_die,tick=BattlePlayers.zhen});
 foreach(var remote in remotes.Values.Where(v=>!v.finishing)){
  // Remotes without a bot snapshot or a battle actor are left out of this frame.
  var snapshot=IceBotTactics.Inspect(remote.guid);if(snapshot==null||!BattlePlayers.players.TryGetValue(remote.guid,out var actor))continue;
  actors.Add(new PlayerFrame{guid=remote.guid,playerId=remote.playerId,processedInputSeq=remote.processedInputSeq,movementInputSeq=remote.movementInputSeq,gold=remote.gold,raid=FrameRaid(remote.raid),usage=Usage(remote,snapshot),energy=snapshot.energy,cooldowns=snapshot.cooldowns,healingSeconds=snapshot.healingSeconds,medicineCooldownSeconds=snapshot.medicineCooldownSeconds,x=Point(actor).x,z=Point(actor).z,alive=!actor.is_die&&actor.animal.hp>0,tick=BattlePlayers.zhen});
 }
 // world is published empty and per-viewer data goes in worldByViewer, so DecodePresentation
 // leaves decodedWorld null for these frames.
 var drops=IceExtractionGame.Instance.CapturePartyDrops();IcePartyClient.PublishSnapshot(JsonUtility.ToJson(new Frame{world="",worldByViewer=IcePartyWorld.CaptureForRoom(drops),actors=actors.ToArray(),drops=drops,map=IceExtractionGame.Instance.CapturePartyMap(),ended=Battle.is_end}),ackInputId);
 IcePerformance.CapturedWorld(snapshotStart);
}
/// <summary>
/// Parses a snapshot and decodes the single world field only when it is non-empty.
/// </summary>
public static Frame DecodePresentation(string json){var value=JsonUtility.FromJson<Frame>(json);if(value!=null&&!string.IsNullOrEmpty(value.world))value.decodedWorld=IcePartyWorld.DecodeTransport(value.world);return value;}
/// <summary>
/// For each room resource with a raid, except the local player unless the server worker is active,
/// this creates the Remote once. It then spawns the battle actor if missing and, on the host,
/// registers it as a human for bot tactics. Every such guid needs a roster entry, because First
/// throws otherwise, and the guid must parse as a ulong. Calling it again is harmless for members
/// that already exist.
/// </summary>
void SpawnMembers(IcePartyClient.RoomState room){
 foreach(var resource in room.resources??new IcePartyClient.ResourceState[0]){if(!IceServerWorker.Active&&resource.guid==room.selfGuid)continue;if(resource.raid==null)continue;if(!remotes.ContainsKey(resource.guid)){
  var loadout=(room.loadouts??new IcePartyClient.Loadout[0]).FirstOrDefault(v=>v.guid==resource.guid);
  var extraction=loadout==null?null:JsonUtility.FromJson<IceExtractionGame.State>(loadout.extraction);
  // Gold comes from the member's loadout extraction state, or 0 when there is no loadout.
  remotes[resource.guid]=new Remote{playerId=resource.playerId,guid=resource.guid,raid=Clone(resource.raid),gold=extraction==null?0:extraction.gold};}
  var rosterEntry=room.roster.First(v=>v.guid==resource.guid);
  if(!BattlePlayers.players.ContainsKey(rosterEntry.guid)){
  var message=new protocol.game.msg_battle_op{guid=ulong.Parse(rosterEntry.guid)};message.param_strings.Add(rosterEntry.name);message.param_ints.AddRange(new[]{rosterEntry.camp,rosterEntry.roleId,Math.Max(1,rosterEntry.roleLevel),Config.get_t_role(rosterEntry.roleId).sex,1010000+rosterEntry.roleId,rosterEntry.cup,0,0,20000000+remotes.Count*100000,0,0,0});
  BattlePlayers.In(message);}
  if(IcePartyClient.IsHost)IceBotTactics.RegisterHuman((BattleAnimalPlayer)BattlePlayers.players[rosterEntry.guid]);
 }
 // The local player is counted as a human unless the server worker is active.
 Debug.Log("ICE_PARTY_MEMBERS_READY "+room.id+" humans="+(remotes.Count+(IceServerWorker.Active?0:1)));
}
/// <summary>
/// A JSON round trip gives the remote its own raid objects, separate from room.resources.
/// </summary>
static IceExtractionGame.Raid Clone(IceExtractionGame.Raid value){return JsonUtility.FromJson<IceExtractionGame.Raid>(JsonUtility.ToJson(value));}
/// <summary>
/// Presentation copy without the loot plan, and without bots when the room is client-hosted.
/// </summary>
static IceExtractionGame.Raid FrameRaid(IceExtractionGame.Raid value){
 if(value==null)return null;
 IceExtractionGame.Raid copy=value.PresentationCopy();
 copy.lootPlan=null;
 if(IcePartyClient.ClientHosted)copy.bots=null;
 return copy;
}
/// <summary>
/// Builds a checkpoint request from the bot snapshot. The weapon slot label maps to shots, and Q,
/// W, E and R map to their use counts. Other slots and zero counts are left out, so a weapon with
/// 12 shots yields one GearUse with uses 12.
/// </summary>
static IceExtractionGame.Request Usage(Remote r,IceBotTactics.Snapshot s){
 var uses=new List<IceExtractionGame.GearUse>();foreach(var item in r.raid.equipment??new IceExtractionGame.Item[0]){
  int v=item.slot=="武器"?s.shots:item.slot=="Q"?s.qUses:item.slot=="W"?s.wUses:item.slot=="E"?s.eUses:item.slot=="R"?s.rUses:0;if(v>0)uses.Add(new IceExtractionGame.GearUse{uid=item.uid,uses=v});}
 return new IceExtractionGame.Request{action="checkpoint",raidId=r.raid.id,ammoSpent=s.ammoSpent,medSpent=s.medSpent,shots=s.shots,casts=s.casts,hits=s.hits,gearUses=uses.ToArray()};
}
/// <summary>
/// Checkpoints usage for a remote. With no bot snapshot, failed runs, or next if no failed was
/// given. On a rejected reply, failed runs; without failed but with next, finishing is cleared so
/// the remote can be finished again.
/// </summary>
void Sync(Remote r,Action next=null,Action failed=null){
 var snapshot=IceBotTactics.Inspect(r.guid);if(snapshot==null){if(failed!=null)failed();else if(next!=null)next();return;}
 IcePartyClient.SendEquipment(r.playerId,JsonUtility.ToJson(Usage(r,snapshot)),json=>{if(ApplyReply(r,json)){if(next!=null)next();}else if(failed!=null)failed();else if(next!=null)r.finishing=false;},0);
}
/// <summary>
/// Returns false if the JSON does not parse or ok is false. With extraction data, it takes the
/// server's gold. If the raid is still present, it adopts it, shares its world and reconciles ammo
/// and medicine. A null raid marks the remote finishing. A reply with no extraction data still
/// counts as success.
/// </summary>
bool ApplyReply(Remote r,string json){
 EquipmentReply reply=null;try{reply=JsonUtility.FromJson<EquipmentReply>(json);}catch(Exception){}
 if(reply==null||!reply.ok)return false;
 if(!string.IsNullOrEmpty(reply.extraction)){
  var state=JsonUtility.FromJson<IceExtractionGame.State>(reply.extraction);r.gold=state.gold;
  if(state.raid!=null){r.raid=state.raid;ShareWorldState(r.raid);IceBotTactics.ReconcileInventory(r.guid,Count(r.raid,"ammo"),Count(r.raid,"med"),r.raid.ammoSpent,r.raid.medSpent);}
  else r.finishing=true;
 }return true;
}
/// <summary>
/// Sums qty over bag items with that id; stacks of 30 and 50 ammo give 80.
/// </summary>
static int Count(IceExtractionGame.Raid raid,string id){return (raid.bag??new IceExtractionGame.Item[0]).Where(v=>v.id==id).Sum(v=>v.qty);}
/// <summary>
/// Allows one inventory change per remote at a time. It first checkpoints usage, then sends the
/// request; if the checkpoint fails or a finish was deferred meanwhile, the request is skipped.
/// unlock always clears the busy flag and runs any deferred finish.
/// </summary>
void Exchange(Remote r,BattleAnimalPlayer actor,IceExtractionGame.Request request){
 if(r.inventoryPending||r.finishing)return;r.inventoryPending=true;r.chase=null;IceBotTactics.CancelHumanHeal(actor);
 void unlock(){r.inventoryPending=false;if(!string.IsNullOrEmpty(r.deferredOutcome)){var outcome=r.deferredOutcome;r.deferredOutcome=null;FinishRemote(r,outcome);}}
 CancelEvac(r);
 var snapshot=IceBotTactics.Inspect(r.guid);if(snapshot==null){unlock();return;}
 IcePartyClient.SendEquipment(r.playerId,JsonUtility.ToJson(Usage(r,snapshot)),json=>{
  if(!ApplyReply(r,json)||!string.IsNullOrEmpty(r.deferredOutcome)){unlock();return;}
  IcePartyClient.SendEquipment(r.playerId,JsonUtility.ToJson(request),result=>{ApplyReply(r,result);unlock();},0);
 },0);
}
/// <summary>
/// Ignores inputs for unknown or finishing remotes. Inputs with seq above 0 are deduplicated
/// against processedInputSeq. Leave is accepted even from a dead actor, while the other commands
/// need a living one. During an exchange only move and stop pass. The command's y becomes the world
/// z.
/// </summary>
void Handle(IcePartyClient.InputMessage input){
 if(!remotes.TryGetValue(input.guid,out var r)||r.finishing||!BattlePlayers.players.TryGetValue(input.guid,out var entity))return;
 if(!(entity is BattleAnimalPlayer actor)||input.command==null)return;
 if(input.seq>0){if(input.seq<=r.processedInputSeq)return;r.processedInputSeq=input.seq;}
 var c=input.command;if(c.kind=="leave"){FinishRemote(r,"abandon");return;}
 if(actor.is_die||actor.animal.hp<=0)return;
 if(r.inventoryPending&&c.kind!="move"&&c.kind!="stop")return;
 var point=new Vector3(c.x,0,c.y);
 // An empty path stops at once and acknowledges the seq; otherwise the seq is held until the first
 // step is taken.
 if(c.kind=="move"){CancelEvac(r);IceBotTactics.CancelHumanHeal(actor);r.chase=null;r.path=IcePcControls.PathForActor(actor,point);r.waypoint=0;r.pendingMovementSeq=input.seq;if(r.path.Count==0)StopRemoteMovement(r,actor,input.seq);}
 else if(c.kind=="stop"){CancelEvac(r);r.chase=null;StopRemoteMovement(r,actor,input.seq);}
 else if(c.kind=="skill"){CancelEvac(r);if(IceBotTactics.CastHuman(actor,c.slot,point)&&c.slot!=1){r.chase=null;StopRemoteMovement(r,actor,input.seq);}}
 else if(c.kind=="attack"){CancelEvac(r);
  if(!string.IsNullOrEmpty(c.targetId)){r.chase=c.targetId;StopRemoteMovement(r,actor,input.seq);return;}if(!string.IsNullOrEmpty(r.chase)){r.chase=null;StopRemoteMovement(r,actor,input.seq);}Basic(actor,point);}
 else if(c.kind=="medicine"){CancelEvac(r);r.chase=null;StopRemoteMovement(r,actor,input.seq);IceBotTactics.HealHuman(actor);}
 else if(c.kind=="purchase"){if(Vector3.Distance(Point(actor),IceExtractionGame.Instance.PartySupplyPoint)>3f||(c.targetId!="ammo"&&c.targetId!="med"))return;Exchange(r,actor,new IceExtractionGame.Request{action="resupply",raidId=r.raid.id,intentInputId=input.inputId,itemId=c.targetId,count=Math.Max(1,Math.Min(c.targetId=="ammo"?100:10,c.count))});}
 else if(c.kind=="loot"||c.kind=="pickup")Loot(r,actor,c,input.inputId);
 else if(c.kind=="drop"){if(string.IsNullOrEmpty(c.targetId)||!(r.raid.bag??new IceExtractionGame.Item[0]).Any(v=>v.uid==c.targetId))return;Exchange(r,actor,new IceExtractionGame.Request{action="drop",raidId=r.raid.id,intentInputId=input.inputId,itemUid=c.targetId});}
 else if(c.kind=="extract"){if(r.evacAt>0||!IceExtractionGame.IsExtractionRaid||!IceExtractionGame.Instance.ExtractionOpen||Vector3.Distance(Point(actor),IceExtractionGame.Instance.PartyEvacPoint)>2)return;r.chase=null;StopRemoteMovement(r,actor,input.seq);r.evacHp=actor.animal.hp;r.evacPoint=Point(actor);int sequence=++r.evacSequence;string raidId=r.raid.id;r.evacAt=float.PositiveInfinity;Func<bool>current=()=>!r.finishing&&r.evacSequence==sequence&&r.evacAt>0&&r.raid!=null&&r.raid.id==raidId;Action failed=()=>{if(current()){r.evacAt=0;r.evacSequence++;}};Sync(r,()=>{if(!current())return;var message=JsonUtility.ToJson(new IceExtractionGame.Request{action="evac_start",raidId=raidId,intentInputId=input.inputId});IcePartyClient.SendEquipment(r.playerId,message,json=>{if(!current())return;if(!ApplyReply(r,json)){failed();return;}if(current())r.evacAt=Time.unscaledTime+8f;},0);},failed);}
}
/// <summary>
/// Animal coordinates are in ten-thousandths of a world unit, with y mapped to z; x 25000 becomes
/// 2.5.
/// </summary>
static Vector3 Point(BattleAnimal actor){return new Vector3(actor.animal.x/10000f,0,actor.animal.y/10000f);}
/// <summary>
/// Runs every frame for each remote. A dead remote in an extraction raid is finished as a death.
/// Evacuation completes on time or cancels after any damage or a move beyond 0.25 units. Chasing
/// and path steps happen once per battle frame. A checkpoint is sent every two seconds unless an
/// exchange is pending.
/// </summary>
void TickRemote(Remote r,IcePartyClient.RoomState room){
 if(!BattlePlayers.players.TryGetValue(r.guid,out var entity)||r.finishing)return;if(!(entity is BattleAnimalPlayer actor))return;
 IceBotTactics.TickHuman(actor);if(actor.is_die||actor.animal.hp<=0){if(IceExtractionGame.IsExtractionRaid)FinishRemote(r,"death");return;}
 if(r.evacAt>0){if(actor.animal.hp<r.evacHp||Vector3.Distance(Point(actor),r.evacPoint)>.25f)CancelEvac(r);else if(Time.unscaledTime>=r.evacAt){r.evacAt=0;FinishRemote(r,"success");return;}}
 if(BattlePlayers.zhen!=r.lastTick){
  r.lastTick=BattlePlayers.zhen;
  if(!string.IsNullOrEmpty(r.chase)){
   // The chase holds only while the target exists, is an enemy, is alive and is visible. In range
   // with a clear projectile line the remote stops and attacks; otherwise it re-paths when its
   // path is empty or on every 8th battle frame.
   if(BattlePlayers.players.TryGetValue(r.chase,out var target)&&target.animal.camp!=actor.animal.camp&&!target.is_die&&BattleOperation.can_see(actor,target)){if(Vector3.Distance(Point(actor),Point(target))<=actor.attr.range()/10000f&&IcePcControls.IsWorldProjectileSegmentClear(Point(actor),Point(target))){r.path.Clear();BattlePlayers.Stop1(actor,actor.animal.r);Basic(actor,Point(target));}else if(r.path.Count==0||r.lastTick%8==0){r.path=IcePcControls.PathForActor(actor,Point(target));r.waypoint=0;if(r.path.Count==0)BattlePlayers.Stop1(actor,actor.animal.r);}}
   else {r.chase=null;r.path.Clear();BattlePlayers.Stop1(actor,actor.animal.r);}
  }
  // Steps are taken only when the actor is free to act, and taking one acknowledges the pending
  // move input.
  if(r.waypoint<r.path.Count&&actor.animal.re_state==0&&!actor._lock&&actor.can_do()){AdvanceRemotePath(actor,r.path,ref r.waypoint);r.movementInputSeq=Math.Max(r.movementInputSeq,r.pendingMovementSeq);}
 }
 if(!r.inventoryPending&&Time.unscaledTime>=r.checkpointAt){r.checkpointAt=Time.unscaledTime+2;Sync(r);}
}
/// <summary>
/// Clears the path and acknowledges the given seq, never lowering movementInputSeq.
/// </summary>
static void StopRemoteMovement(Remote r,BattleAnimalPlayer actor,int sequence){
 r.path.Clear();r.waypoint=0;r.pendingMovementSeq=0;BattlePlayers.Stop1(actor,actor.animal.r);
 r.movementInputSeq=Math.Max(r.movementInputSeq,sequence);
}
/// <summary>
/// The per-frame step is speed/1.2/20/10000 units, and waypoints closer than 0.6 of a step (at
/// least 0.035) count as reached. Speed 60000 gives a step of 0.25 and a radius of 0.15. If the
/// next step is not walkable, the path is dropped and the actor stops.
/// </summary>
static void AdvanceRemotePath(BattleAnimalPlayer actor,List<Vector3>path,ref int waypoint){
 float reached=Mathf.Max(.035f,(float)(actor.attr.speed()/1.2/20f/10000f)*.6f);
 while(waypoint<path.Count&&Vector3.Distance(path[waypoint],Point(actor))<=reached)waypoint++;
 if(waypoint>=path.Count){BattlePlayers.Stop1(actor,actor.animal.r);return;}
 Vector3 target=path[waypoint],next=Vector3.MoveTowards(Point(actor),target,(float)(actor.attr.speed()/1.2/20f/10000f));
 if(!IcePcControls.IsWorldSegmentWalkable(Point(actor),next)){path.Clear();waypoint=0;BattlePlayers.Stop1(actor,actor.animal.r);return;}
 BattlePlayers.Move1(actor,BattleOperation.get_r(actor.animal.x,actor.animal.y,Mathf.RoundToInt(target.x*10000f),Mathf.RoundToInt(target.z*10000f)));
}
/// <summary>
/// Only fires when the actor can act. A target beyond range is pulled onto the range circle, so
/// with range 50000 a point 8 units away becomes one 5 units away in the same direction.
/// </summary>
static void Basic(BattleAnimalPlayer actor,Vector3 point){
 if(actor.animal.re_state!=0||!actor.can_do())return;
 Vector3 delta=point-Point(actor);float range=actor.attr.range()/10000f;if(delta.magnitude>range)point=Point(actor)+delta.normalized*range;
 int x=Mathf.RoundToInt(point.x*10000),y=Mathf.RoundToInt(point.z*10000);
 BattlePlayers.PreRelease1(actor,0);BattlePlayers.Release1(actor,IcePcSkillKit.BasicSkillId,x,y,IcePcSkillKit.ProjectileAngle(actor,x,y));
}
/// <summary>
/// Acts only while an evacuation is pending or in flight; bumping the sequence voids its callbacks,
/// and the cancel request is sent without a reply handler.
/// </summary>
void CancelEvac(Remote r){if(r.evacAt<=0)return;r.evacAt=0;r.evacSequence++;IcePartyClient.SendEquipment(r.playerId,JsonUtility.ToJson(new IceExtractionGame.Request{action="evac_cancel",raidId=r.raid.id}),null,0);}
/// <summary>
/// Pickup finds the container holding the item uid and checks distance to its victim's position,
/// while loot checks the target itself; both need the actor within 2.5 units. A "ground:" target
/// becomes a state request. The kind is "box" for "box:" targets, otherwise the text before the
/// first colon, so "crate:5" gives "crate".
/// </summary>
void Loot(Remote r,BattleAnimalPlayer actor,IcePartyClient.Command c,int inputId){
 string targetId=c.targetId;IceExtractionGame.Container packageContainer=null;
 if(c.kind=="pickup"){packageContainer=(r.raid.containers??new IceExtractionGame.Container[0]).FirstOrDefault(v=>v.items!=null&&v.items.Any(i=>i.uid==c.targetId));if(packageContainer==null)return;targetId=packageContainer.victim;}
 var point=IceExtractionGame.Instance.PartyLootPoint(targetId);if(!point.HasValue||Vector3.Distance(Point(actor),point.Value)>2.5f)return;
 var request=new IceExtractionGame.Request{raidId=r.raid.id,intentInputId=inputId};
 if(c.kind=="loot"){request.action=targetId.StartsWith("ground:")?"state":"loot";request.victim=targetId;request.kind=targetId.StartsWith("box:")?"box":targetId.Split(':')[0];}
 else{request.action="pickup";request.containerId=packageContainer.id;request.itemUid=c.targetId;request.count=Math.Max(1,c.count);}
 Exchange(r,actor,request);
}
/// <summary>
/// Ignored with no instance or for actors that are not remotes.
/// </summary>
public static void OnRemoteDeath(BattleAnimal victim){if(instance==null)return;if(remotes.TryGetValue(victim.animal.guid,out var remote))instance.FinishRemote(remote,"death");}
/// <summary>
/// Waits while local commands are pending. It then finishes each unfinished remote as timeout in
/// extraction or completed otherwise, followed by the local player unless it is the server worker
/// or already finished.
/// </summary>
void FinishAll(){
 if(IcePartyClient.ActiveRoom==null)return;
 if(IceExtractionGame.Instance.PendingLocalCommands)return;
 foreach(var remote in remotes.Values.ToArray())if(!remote.finishing)FinishRemote(remote,IceLocalModes.IsExtraction?"timeout":"completed");
 if(!IceServerWorker.Active&&!selfFinished){if(IceLocalModes.IsExtraction)IceExtractionGame.Instance.Finish("timeout",null);else FinishClassicSelf("completed",null);}
}
/// <summary>
/// Settles the host's own non-extraction result. It returns false only with no instance, when not
/// host, or when already finished. The continuation is tracked on every call. After an earlier
/// rejection, or while a request is pending, it returns true without sending. While local commands
/// are pending, it retries after them. On failure it records a rejection when the reply parsed,
/// shows the failure and asks for recovery.
/// </summary>
public static bool FinishClassicSelf(string outcome,Action done){
 if(instance==null||!IcePartyClient.IsHost||instance.selfFinished)return false;
 IceExtractionGame.Instance.TrackSettlementContinuation(done);
 if(IceExtractionGame.Instance.HasRejectedSettlement)return true;
 if(instance.selfSettlementPending)return true;
 if(IceExtractionGame.Instance.PendingLocalCommands){
  instance.selfSettlementPending=true;
  IceExtractionGame.Instance.AfterLocalCommands(()=>{instance.selfSettlementPending=false;FinishClassicSelf(outcome,done);});
  return true;
 }
 instance.selfSettlementPending=true;
 var room=IcePartyClient.ActiveRoom;
 // The raid id is captured before the request so a rejection is recorded against the raid that was
 // settled.
 string settlementRaid=room.selfRaidId;
 var player=BattlePlayers.me;
 IcePartyClient.FinishMember(room.selfPlayerId,outcome,player==null?1:IceLocalModes.GetTeamRank(player.animal.camp),player==null?0:player.player.sha,IceExtractionGame.Instance.CaptureUsage(),json=>{
  EquipmentReply reply=null;try{reply=JsonUtility.FromJson<EquipmentReply>(json);}catch(Exception){}
  if(reply==null||!reply.ok){
   instance.selfSettlementPending=false;
   if(reply!=null)IceExtractionGame.Instance.RecordSettlementRejection(outcome,reply.code,settlementRaid);
   IceSettlementPresentation.Failed(reply==null?IceLocalization.T("连接暂时中断，正在确认结算。"):reply.message);
   IceExtractionGame.Instance.RequestSettlementRecovery();
   return;
  }
  instance.selfSettlementPending=false;MarkSelfFinished(outcome);IceMatchmaking.Instance.AcceptPartySettlement(json);IceExtractionGame.Instance.CompleteSettlementContinuation();
 },IceMatchmaking.CaptureStats(player));
 return true;
}
/// <summary>
/// During an exchange the outcome is deferred. The first one is kept unless a later death or
/// abandon replaces it, so success then death ends as death. Classic mode settles the member
/// directly. Extraction first checkpoints usage and then sends finish; any rejection clears
/// finishing so it can be retried. Outcomes other than success drop the remote's loot where it
/// stands.
/// </summary>
void FinishRemote(Remote r,string outcome){
 if(r.inventoryPending){if(string.IsNullOrEmpty(r.deferredOutcome)||outcome=="death"||outcome=="abandon")r.deferredOutcome=outcome;return;}
 if(r.finishing)return;r.finishing=true;r.evacAt=0;r.evacSequence++;
 if(!IceLocalModes.IsExtraction){
  var snapshot=IceBotTactics.Inspect(r.guid);var actor=BattlePlayers.players.TryGetValue(r.guid,out var entity)?entity as BattleAnimalPlayer:null;
  IcePartyClient.FinishMember(r.playerId,outcome,actor==null?1:IceLocalModes.GetTeamRank(actor.animal.camp),actor==null?0:actor.player.sha,snapshot==null?null:Usage(r,snapshot),json=>{if(!ApplyReply(r,json))r.finishing=false;else IceBotTactics.MarkExtracted(r.guid);},IceMatchmaking.CaptureStats(actor));return;
 }
 Sync(r,()=>{
  int playerId=r.playerId;
  var request=JsonUtility.ToJson(new IceExtractionGame.Request{action="finish",raidId=r.raid.id,outcome=outcome,combatStats=IceMatchmaking.CaptureStats(BattlePlayers.players.ContainsKey(r.guid)?BattlePlayers.players[r.guid] as BattleAnimalPlayer:null)});
  IcePartyClient.SendEquipment(playerId,request,json=>{
   if(!ApplyReply(r,json)){r.finishing=false;return;}
   if(BattlePlayers.players.TryGetValue(r.guid,out var entity)){if(outcome!="success")IceExtractionGame.Instance.PartyDrop(r.guid,Point(entity));IceBotTactics.MarkExtracted(r.guid);}
  },0);
 });
}
}

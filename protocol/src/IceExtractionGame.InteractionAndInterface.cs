/*
 * Runs the player's side of a raid and builds its own uGUI canvas. Interact chooses between
 * extraction, opening a ground container, sending a loot command as a party guest, or
 * checkpointing and queueing a loot request as host. ConfirmDrop and BuyRaidSupply follow the same
 * guest-command or host-request split. World markers live in drops and evacMarker until
 * DestroyWorld clears them with the bot hooks and box placement data. BuildRoot must create
 * canvasRoot before screens are drawn, and every screen is freed through ReleaseUi so the shared
 * buttons registry drops entries for destroyed objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public sealed partial class IceExtractionGame:MonoBehaviour
{
/// <summary>
/// The first drop recorded for a victim wins and later calls for it are ignored. Its marker can be
/// null, so anything that reads d.marker has to check it.
/// </summary>
void AddDrop(string victim,string kind,Vector3 point){if(drops.Any(v=>v.victim==victim))return;Drop d=new Drop{victim=victim,kind=kind,point=point};d.marker=AddMarker(victim,kind,point,"baoxiang");drops.Add(d);}
GameObject AddMarker(string name,string kind,Vector3 point,string icon)
{
 // No marker object exists while the server worker is active, so headless runs keep only the Drop
 // data.
 if(IceServerWorker.Active)return null;
 GameObject o=new GameObject("IceExtraction_"+name);
 SpriteRenderer r=o.AddComponent<SpriteRenderer>();
 r.sprite=GetSprite(icon=="baoxiang"?"HallPanel":"BattlePanel",icon);
 // The sprite's larger side is scaled to a fixed world diameter. For example, a box sprite cut at
 // 100 pixels per unit that is 230 px wide is 2.3 units across, so its scale is 1.15/2.3 = 0.5.
 float diameter=kind=="evac"?1.45f:(kind=="box"?1.15f:0.85f),natural=r.sprite!=null?Mathf.Max(r.sprite.bounds.size.x,r.sprite.bounds.size.y):1f;
 // The .01 floor keeps a zero-sized sprite from dividing by zero.
 o.transform.localScale=Vector3.one*(diameter/Mathf.Max(.01f,natural));
 o.transform.position=point+Vector3.up*(kind=="evac"?.2f:.28f);
 // The marker faces the camera only at creation; nothing here keeps it turned toward the camera
 // afterwards.
 if(Camera.main!=null)o.transform.rotation=Camera.main.transform.rotation;
 return o;
}
void DestroyWorld()
{
 // Party drop state and any open drop confirmation are reset before the markers go, so no modal
 // still refers to a drop that no longer exists.
 visiblePartyDrops.Clear();partyMapReady=false;pendingDropUid="";CloseDropConfirmation();
 foreach(Drop d in drops)if(d.marker!=null)Destroy(d.marker);
 drops.Clear();if(evacMarker!=null)Destroy(evacMarker);evacMarker=null;worldCreated=false;hoveredAction="";
 // Clears the delegates this raid registered with IceBotTactics, together with every per-bot queue
 // and timer, so the next world starts from empty bot state.
 IceBotTactics.SetSearchProvider(null,null);IceBotTactics.ExtractionTargetProvider=null;IceBotTactics.TryBotExtraction=null;botPending.Clear();botEvacOrigins.Clear();botEvacActions.Clear();botQueuedActions.Clear();botLootRetryAt.Clear();botCheckpointsQueued=0;
 boxPlacementReady=false;mapBoxPlacements.Clear();placementTriangles.Clear();placementGrid.Clear();placementGridPoints.Clear();BoxPlacementNavigation="none";
}
/// <summary>
/// Checks run in a set order: all UI gates first, then an open extraction within 2 units, then the
/// nearest drop. Only when no drop is near does an extraction raid allow extracting within 2 units;
/// otherwise a hint is shown.
/// </summary>
public void Interact(){if(!ActiveRaid||IcePartyGame.IsSpectatingHost||Busy||lootOpen||open)return;if(ExtractionOpen&&Vector3.Distance(PlayerPoint(),evacPoint)<=2.0f){Extract();return;}Drop near=NearbyDrop();if(near==null){if(IsExtractionRaid&&Vector3.Distance(PlayerPoint(),evacPoint)<=2.0f){Extract();return;}Tell(IceLocalization.T("靠近补给箱或战利品，出现 F 提示后搜索。"));return;}
 // Ground piles open their existing container directly.
 if(near.kind=="ground"){Container c=(data.raid.containers??new Container[0]).FirstOrDefault(v=>v.victim==near.victim);if(c!=null){selectedContainer=c.id;modalPage=0;lootOpen=true;DrawLoot();}return;}
 // A guest sends the loot command and stores partyLootVictim; the loot screen is not opened here.
 if(IcePartyGame.Guest){partyLootVictim=near.victim;IcePartyClient.SendCommand(new IcePartyClient.Command{kind="loot",targetId=near.victim});Tell(IceLocalization.T("正在搜索物资…"));return;}
 // The local and bot checkpoints are taken before the loot request, so the request carries current
 // positions.
 Checkpoint();CheckpointBots(true);
 Request request=RaidRequest("loot");request.victim=near.victim;request.kind=near.kind;request.killerGuid=near.killer;
 // The container is looked up again inside the callback, after the reply has replaced data.raid.
 Enqueue(request,()=>{Container c=data.raid.containers.FirstOrDefault(v=>v.victim==near.victim);if(c!=null){selectedContainer=c.id;modalPage=0;lootOpen=true;DrawLoot();}} ,false);}
/// <summary>
/// Pressing it again while the plain bag view is open (page 0, no container selected) closes the
/// bag; in every other case it switches to that view.
/// </summary>
public void ToggleBag(){if(!ActiveRaid||IcePartyGame.IsSpectatingHost)return;if(lootOpen&&modalPage==0&&string.IsNullOrEmpty(selectedContainer)){CloseLoot();return;}healing=false;modalPage=0;lootOpen=true;selectedContainer="";DrawLoot();}
// Esc removes one interface layer.  It never changes an active raid.
public static bool CloseModalOnEscape(){if(IceSettlementPresentation.Visible)return true;if(Instance==null)return false;if(Instance.dropConfirmScreen!=null){Instance.CloseDropConfirmation();return true;}if(Instance.leaveScreen!=null){Instance.CloseLeave();return true;}if(!Instance.lootOpen)return false;Instance.CloseLoot();return true;}
/// <summary>
/// The drop confirmation closes first because it is a separate root. drawnLootPage=-1 forces a full
/// redraw the next time the screen opens.
/// </summary>
void CloseLoot(){CloseDropConfirmation();lootOpen=false;ReleaseUi(lootScreen);lootScreen=null;supplyLocation=null;lootSummary=supplySummary=null;lootRows.Clear();lootEntries.Clear();supplyAmmo=supplyMedicine=null;drawnLootPage=-1;}
void CloseDropConfirmation(){
 // Cancelling the destructive confirmation restores only this modal; the loot
 // screen remains open so no row, scroll, or raid state changes with it.
 if(dropConfirmScreen!=null)ReleaseUi(dropConfirmScreen);
 dropConfirmScreen=null;
}
void ConfirmDrop(Item item){
 // Never ask twice, and re-check the server-owned item rather than trusting
 // any package row captured while the modal was being built.
 if(!ActiveRaid||Busy||!string.IsNullOrEmpty(pendingDropUid)||item==null||item.loan||!data.raid.bag.Any(v=>v.uid==item.uid&&v.qty>0))return;
 CloseDropConfirmation();
 // The backdrop covers the full 1600x1000 reference area. Its Image catches clicks, so the loot
 // rows under it cannot be pressed while the modal is up.
 dropConfirmScreen=Box("DropConfirmBackdrop",canvasRoot.transform,0,0,1600,1000,"Common","di3");dropConfirmScreen.GetComponent<Image>().color=new Color(.02f,.04f,.08f,.87f);
 GameObject m=Box("DropConfirmation",dropConfirmScreen.transform,430,315,740,365,"Common","di2");
 Label(m.transform,IceLocalization.T("确认丢弃整组物资"),30,22,675,50,30,new Color(1,.85f,.42f));
 Icon(m.transform,item.id,35,97,72);
 Label(m.transform,IceLocalization.T(Def(item.id).name)+" ×"+item.qty,132,99,570,44,27);
 Label(m.transform,IceLocalization.T("物资会留在脚边，附近玩家可以拾取。\n丢弃后不属于你的携带物，无法随你撤离带出。"),35,181,670,80,23,new Color(.78f,.88f,1));
 Btn("CancelDrop",m.transform,IceLocalization.T("保留物资"),35,283,310,53,CloseDropConfirmation);
 Btn("ConfirmDrop",m.transform,IceLocalization.T("确认丢弃 ×")+item.qty,390,283,310,53,()=>{
  if(!ActiveRaid||Busy||!string.IsNullOrEmpty(pendingDropUid))return;
  // The item is looked up again when the button is clicked, because the bag may have changed since
  // the modal was built.
  Item c=data.raid.bag.FirstOrDefault(v=>v.uid==item.uid&&v.qty>0&&!v.loan);
  // If the stack is gone, the modal closes and the loot screen redraws from current data.
  if(c==null){CloseDropConfirmation();DrawLoot();return;}
  // The drop marker is shared by the room. Reaching here means this player
  // has already passed the modal gate above and may submit that exact uid.
  if(!IcePartyClient.InRoom||!IcePartyGame.Guest){Tell(IceLocalization.T("物资连接尚未就绪，请稍候重试。"));return;}
  // pendingDropUid blocks further drops, and the time and dropsMade values are saved alongside it.
  // A count of 0 is sent for the whole-stack drop.
  pendingDropUid=c.uid;pendingDropAt=Time.unscaledTime;pendingDropSequence=data.raid.dropsMade;IcePartyClient.SendCommand(new IcePartyClient.Command{kind="drop",targetId=c.uid,count=0});
  CloseDropConfirmation();Tell(IceLocalization.T("正在放下物资…"));DrawLoot();},true);}
/// <summary>
/// modalPage 1 is the supply shop view of the shared loot modal.
/// </summary>
public void OpenSupplyShop(){if(!ActiveRaid||IcePartyGame.IsSpectatingHost)return;healing=false;modalPage=1;lootOpen=true;selectedContainer="";DrawLoot();}
/// <summary>
/// The depot is any point within 5 units of the spawn point.
/// </summary>
bool AtSupplyDepot(){return Vector3.Distance(PlayerPoint(),startPoint)<=5f;}
/// <summary>
/// Guests send the purchase with no local distance check; only the host path requires AtSupplyDepot
/// before checkpointing and queueing resupply.
/// </summary>
void BuyRaidSupply(string id,int quantity){if(!ActiveRaid||IcePartyGame.IsSpectatingHost||Busy)return;if(IcePartyGame.Guest){IcePartyClient.SendCommand(new IcePartyClient.Command{kind="purchase",targetId=id,count=quantity});Tell(IceLocalization.T("正在确认补给购买…"));return;}if(!AtSupplyDepot()){Tell(IceLocalization.T("回到出生点补给站后才能购买。野外可搜箱补充。"));return;}Checkpoint();Request request=RaidRequest("resupply");request.itemId=id;request.count=quantity;Enqueue(request,()=>Tell(IceLocalization.T("补给已放入当局背包。")),true);}
#region Independent black/orange/gold interface
void BuildRoot(){
 GameObject bridge=new GameObject("IceExtractionSkillBridge");bridge.transform.SetParent(transform,false);bridge.AddComponent<IceExtractionSkillBridge>();
 canvasRoot=new GameObject("IceExtraction_Interface",typeof(RectTransform),typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));
 // Sort order 450 draws this overlay above lower-ordered canvases. With a 1600x1000 reference and
 // a match of .5, the scale is an equal blend of the width and height ratios.
 canvasRoot.transform.SetParent(transform,false);Canvas c=canvasRoot.GetComponent<Canvas>();c.renderMode=RenderMode.ScreenSpaceOverlay;c.sortingOrder=450;CanvasScaler s=canvasRoot.GetComponent<CanvasScaler>();s.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;s.referenceResolution=new Vector2(1600,1000);s.matchWidthOrHeight=.5f;
 // entry is a zero-size, inactive anchor object.
 entry=R("ExtractionEntry",canvasRoot.transform,0,0,0,0).gameObject;entry.SetActive(false);
 toast=Label(canvasRoot.transform,"",270,72,1060,70,22,new Color(1,.85f,.4f),TextAnchor.MiddleCenter);
}
/// <summary>
/// Every rect is anchored and pivoted at its parent's top-left, with y measured downward. For
/// example, (430,315) becomes anchoredPosition (430,-315).
/// </summary>
RectTransform R(string name,Transform parent,float x,float y,float w,float h){GameObject o=new GameObject(name,typeof(RectTransform));o.transform.SetParent(parent,false);RectTransform r=o.GetComponent<RectTransform>();r.pivot=r.anchorMin=r.anchorMax=new Vector2(0,1);r.anchoredPosition=new Vector2(x,-y);r.sizeDelta=new Vector2(w,h);return r;}
// Cut one sprite from at most one atlas and cache it; do not scan every
// candidate sheet.
Sprite GetSprite(string atlasName,string spriteName){string key=atlasName+"/"+spriteName;if(spriteCache.ContainsKey(key))return spriteCache[key];UIAtlas atlas;if(!atlasCache.TryGetValue(atlasName,out atlas)){GameObject atlasObject=Resources.Load<GameObject>("Atlas/"+atlasName);atlas=atlasObject!=null?atlasObject.GetComponent<UIAtlas>():null;atlasCache[atlasName]=atlas;}if(atlas==null)return null;UISpriteData data=atlas.GetSprite(spriteName);Texture2D source=atlas.texture as Texture2D;if(data==null||source==null)return null;
 // The atlas uses top-left sprite coordinates with borders in
 // left/bottom/right/top order.  Preserve them for nine-sliced panels.
 Sprite sprite=Sprite.Create(source,new Rect(data.x,source.height-data.y-data.height,data.width,data.height),new Vector2(.5f,.5f),100,0,SpriteMeshType.FullRect,new Vector4(data.borderLeft,data.borderBottom,data.borderRight,data.borderTop));
 // The rect above flips the atlas's top-left y. For example, with a texture height of 512, y=10
 // and height=20 give a rect y of 482. A missing atlas is cached as null so Resources.Load runs
 // once per name, while a missing sprite name is looked up again on each call.
 sprite.name=key;spriteCache[key]=sprite;return sprite;}
/// <summary>
/// When a sprite cannot be cut, a dark flat color replaces the white tint so the panel still shows.
/// </summary>
GameObject Box(string name,Transform parent,float x,float y,float w,float h,string atlas="Common",string sprite="di3"){RectTransform r=R(name,parent,x,y,w,h);Image i=r.gameObject.AddComponent<Image>();i.sprite=GetSprite(atlas,sprite);i.type=Image.Type.Sliced;i.color=Color.white;if(i.sprite==null)i.color=new Color(.04f,.09f,.16f,.98f);return r.gameObject;}
/// <summary>
/// Labels do not take raycasts, so text placed over a Button does not block its clicks.
/// </summary>
Text Label(Transform parent,string text,float x,float y,float w,float h,int size=22,Color? color=null,TextAnchor align=TextAnchor.UpperLeft){RectTransform r=R("Label",parent,x,y,w,h);Text t=r.gameObject.AddComponent<Text>();t.font=IceLocalization.FontFor(text);t.text=text;t.fontSize=size;t.color=color??Color.white;t.alignment=align;t.raycastTarget=false;t.horizontalOverflow=HorizontalWrapMode.Wrap;t.verticalOverflow=VerticalWrapMode.Truncate;return t;}
/// <summary>
/// The button is stored under its key, replacing any earlier button with the same key. Buttons
/// under 36 high start at font size 17 instead of 22, and best fit can shrink the text to 16.
/// </summary>
Button Btn(string key,Transform parent,string text,float x,float y,float w,float h,Action action,bool gold=false){GameObject o=Box(key,parent,x,y,w,h,"Common",gold?"b1_yellow":"b1");Button b=o.AddComponent<Button>();b.targetGraphic=o.GetComponent<Image>();b.onClick.AddListener(()=>{if(action!=null)action();});Text t=Label(o.transform,text,8,3,w-16,h-6,h<36?17:22,Color.white,TextAnchor.MiddleCenter);t.resizeTextForBestFit=true;t.resizeTextMinSize=16;t.resizeTextMaxSize=t.fontSize;t.verticalOverflow=VerticalWrapMode.Truncate;buttons[key]=b;return b;}
// Always draw item artwork from the bundled atlases and cut its sprite by
// coordinates, falling back to the generic icon sheets.
internal Sprite ItemIcon(Definition d)
{
// An explicit atlas on the definition wins; otherwise weapons, armor or med, and ammo each map to
// their own sheet, and everything else uses Icon.
string a=!string.IsNullOrEmpty(d.atlas)?d.atlas:(d.slot=="武器"?"Icon1":(d.slot=="防具"||d.id=="med"?"BattlePanel":(d.id=="ammo"?"ShopPanel":"Icon")));
// The fallback tries Icon and then Icon1, skipping whichever sheet was already tried.
Sprite s=GetSprite(a,d.icon);if(s==null&&a!="Icon")s=GetSprite("Icon",d.icon);if(s==null&&a!="Icon1")s=GetSprite("Icon1",d.icon);return s;
}
void Icon(Transform parent,string id,float x,float y,float size){Definition d=Def(id);RectTransform r=R("ItemIcon_"+id,parent,x,y,size,size);Image i=r.gameObject.AddComponent<Image>();i.sprite=ItemIcon(d);i.preserveAspect=true;i.raycastTarget=false;
// The placeholder prints the slot name, or a generic label when there is none, at 28% of the icon
// size. For example, a 72 px icon gets a font size of 20.
if(i.sprite==null){Debug.LogWarning("ICE_EXTRACTION_MISSING_ICON "+id+" "+d.icon);i.sprite=GetSprite("Common","di");i.type=Image.Type.Sliced;i.preserveAspect=false;i.color=i.sprite!=null?Color.white:new Color(.04f,.09f,.16f,.98f);Label(r,string.IsNullOrEmpty(d.slot)?IceLocalization.T("物资"):IceLocalization.T(d.slot),4,4,size-8,size-8,Mathf.RoundToInt(size*.28f),new Color(1,.85f,.42f),TextAnchor.MiddleCenter);}}
// Return a viewport Content rect with a visible but low-contrast rail.
// Long search/equipment lists keep scrolling, while coordinates outside the
// viewport are clipped instead of being drawn over side panels.
Transform Scroll(Transform parent,float x,float y,float w,float h,float contentHeight)
{
// The saved position is keyed by parent name, offset, page and modalPage, so a redrawn list of the
// same view reopens where it was left.
string key=parent.name+"/"+x+"/"+y+"/"+page+"/"+modalPage;
RectTransform outer=R("Scroll",parent,x,y,w,h);outer.gameObject.AddComponent<Image>().color=new Color(0,0,0,.10f);
ScrollRect scroll=outer.gameObject.AddComponent<ScrollRect>();scroll.horizontal=false;scroll.vertical=true;scroll.scrollSensitivity=36;scroll.inertia=true;scroll.decelerationRate=.08f;scroll.movementType=ScrollRect.MovementType.Clamped;
RectTransform viewport=R("Viewport",outer,0,0,w-19,h);viewport.gameObject.AddComponent<RectMask2D>();viewport.gameObject.AddComponent<Image>().color=new Color(0,0,0,0);scroll.viewport=viewport;
// Content is at least as tall as the viewport, so short lists still fill it.
RectTransform content=R("Content",viewport,0,0,w-19,Mathf.Max(h,contentHeight));scroll.content=content;
RectTransform trackRect=R("ScrollRail",outer,w-14,2,10,h-4);trackRect.gameObject.AddComponent<Image>().color=new Color(.05f,.13f,.23f,.7f);Scrollbar scrollbar=trackRect.gameObject.AddComponent<Scrollbar>();
// The handle stretches to fill the rail; the Scrollbar then sets its anchors to match the visible
// fraction.
RectTransform handle=R("Handle",trackRect,0,0,10,Mathf.Max(28,h*h/Mathf.Max(h,contentHeight)));handle.anchorMin=Vector2.zero;handle.anchorMax=Vector2.one;handle.sizeDelta=Vector2.zero;Image thumb=handle.gameObject.AddComponent<Image>();thumb.color=new Color(.63f,.8f,.91f,.9f);
scrollbar.handleRect=handle;scrollbar.targetGraphic=thumb;scrollbar.direction=Scrollbar.Direction.BottomToTop;scroll.verticalScrollbar=scrollbar;
// A normalized value of 1 is the top, so a list seen for the first time starts scrolled up. Every
// scroll writes back to the cache.
float value=scrollPositions.ContainsKey(key)?scrollPositions[key]:1;scroll.verticalNormalizedPosition=value;scroll.onValueChanged.AddListener(v=>scrollPositions[key]=v.y);
// The rail is hidden when the content fits within the height.
trackRect.gameObject.SetActive(contentHeight>h);
return content;
}
// Destroying modal roots would leave pressed/selected Button instances in the
// reusable registry.  Remove only buttons inside each disposed hierarchy.
void ReleaseUi(GameObject root)
{
if(root==null)return;
// Keys are collected first because a Dictionary cannot be modified while it is being enumerated.
// Entries for buttons that were already destroyed compare equal to null and are purged too.
List<string> dead=new List<string>();foreach(KeyValuePair<string,Button> item in buttons)if(item.Value==null||item.Value.transform.IsChildOf(root.transform))dead.Add(item.Key);
foreach(string key in dead)buttons.Remove(key);
// Destroy takes effect at the end of the frame, so the root is deactivated first to hide it
// immediately.
root.SetActive(false);Destroy(root);
}
void DestroyScreen() { ReleaseUi(screen); screen=null;status=null;}
/// <summary>
/// The whole preparation screen is rebuilt on each call. No rebuild happens while the screen is
/// closed or while a reply is being applied.
/// </summary>
void DrawScreen(){if(!open||applyingReply)return;
PreparationBuildCount++;
DestroyScreen();screen=Box("ExtractionPrep",canvasRoot.transform,0,0,1600,1000,"Common","di3");Texture2D background=Resources.Load<Texture2D>("ui/texture/bg");
// The background is cut once and cached under its own key in spriteCache.
if(background!=null){Image target=screen.GetComponent<Image>();if(!spriteCache.ContainsKey("Background"))spriteCache["Background"]=Sprite.Create(background,new Rect(0,0,background.width,background.height),new Vector2(.5f,.5f));
 target.sprite=spriteCache["Background"];target.type=Image.Type.Simple;}
Box("Top",screen.transform,0,0,1600,90,"TopPanel","topdi");Label(screen.transform,PreparationModeName()+IceLocalization.T(" · 备战仓库"),95,18,650,55,32,new Color(1,.86f,.42f));Btn("ClosePrep",screen.transform,IceLocalization.T("返回大厅"),1390,20,180,52,()=>{open=false;DestroyScreen();IcePcGame.SetOriginalUiInput(!IcePcGame.Automation);});
// Until the data arrives, only the header and a loading notice are drawn.
if(data==null){Label(screen.transform,IceLocalization.T("正在读取仓库…"),450,350,700,80,30);return;}
Label(screen.transform,IceLocalization.T("金币 ")+data.gold+IceLocalization.T("   账号等级 ")+data.level,820,22,540,54,25);
// index copies n so that each tab's closure keeps its own page. The current page's tab is drawn
// gold.
string[] labels=new[]{IceLocalization.T("出发备战"),IceLocalization.T("物资商店"),IceLocalization.T("制造与仓库"),IceLocalization.T("搜撤成就"),IceLocalization.T("对局记录")};for(int n=0;n<labels.Length;n++){int index=n;Btn("Page"+n,screen.transform,labels[n],30+n*260,105,240,55,()=>{page=index;DrawScreen();},page==n);}
// The mode and party entry is disabled while a request is busy or a raid record exists.
Button lockButton=Btn("PreparationModes",screen.transform,IceLocalization.T("模式 / 编队"),1330,105,240,55,()=>{if(Busy||IceMatchmaking.Instance==null)return;open=false;DestroyScreen();IceMatchmaking.Instance.Open(IceMatchmaking.Instance.SelectedMode);});EnableButton(lockButton,!Busy&&data.raid==null);
status=Label(screen.transform,notice,40,926,1190,56,21,new Color(1,.86f,.45f));
// A reserved raid is finished with load_failure and any other state with abandon; both leave the
// page content undrawn.
if(data.raid!=null&&!ModeActive){bool unloaded=data.raid.status=="reserved";Label(screen.transform,unloaded?IceLocalization.T("上次行动尚未载入地图。取消后返还已预留的自有携带物。"):IceLocalization.T("上次对局尚未结算。携带物仍被锁定；结束后才能重新备战。"),160,260,1250,100,28);Btn("RecoverAbandon",screen.transform,unloaded?IceLocalization.T("取消未载入对局（返还携带物）"):IceLocalization.T("结束未完成对局（携带物损失）"),470,400,660,75,()=>{Request request=RaidRequest("finish");request.outcome=unloaded?"load_failure":"abandon";Enqueue(request,()=>Tell(unloaded?IceLocalization.T("已取消未载入对局，自有携带物已返还。"):IceLocalization.T("已结束未完成对局。可重新借用基础套装。")),true);},true);return;}
if(data.buffer!=null&&data.buffer.Length>0){Label(screen.transform,IceLocalization.T("仓库满：上一局带出物暂存在交接区。请先出售整理，再取回。"),40,174,1080,56,21);Btn("TakeBuffer",screen.transform,IceLocalization.T("取回带出暂存"),1150,175,380,55,()=>Enqueue(new Request{action="buffer"},()=>Tell(IceLocalization.T("已取回带出物资。")),false));}
// Any page number above 3 draws the history view.
if(page==0)DrawPreparation();else if(page==1)DrawShop();else if(page==2)DrawWarehouse();else if(page==3)DrawAchievements();else DrawHistory();
// An open quote dialog is moved back above the rebuilt screen.
if(quoteScreen!=null)quoteScreen.transform.SetAsLastSibling();
}
string PreparationMode()
{
// A party's mode comes from the server-owned party state; otherwise from the
// local matchmaking selection.
if(!IcePartyClient.HasParty)return IceMatchmaking.Instance!=null?IceMatchmaking.Instance.SelectedMode:"extraction";
// Inside a party, the party state's modeId decides the mode.
return IcePartyClient.Instance.State.party.modeId;
}
bool PreparationIsExtraction(){return PreparationMode()=="extraction";}
string PreparationModeName()
{
// Any mode not listed here, extraction included, gets the default name.
switch(PreparationMode()){case"solo":return IceLocalization.T("极地猎场");case"classic":return IceLocalization.T("大乱斗");case"team":return IceLocalization.T("雪地会战");default:return IceLocalization.T("冰原搜撤");}
}
#endregion
}

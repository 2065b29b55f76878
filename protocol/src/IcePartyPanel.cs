/*
 * Builds the friend-party lobby screen entirely in code from one party-state snapshot, and shows a
 * live waiting clock while the party is queued. Draw lays out a full-screen backdrop and panel,
 * then member cards, a gear detail box, mode and teammate-fill choices, action buttons, and a
 * scrolling invitations-and-friends list. Every helper positions elements from the parent's
 * top-left corner, with y growing downward. Buttons call into IcePartyClient, either directly or
 * through a request object passed to Action. The static selectedPlayer survives between Draw
 * calls, so the detail box keeps showing the member last clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class IcePartyPanel
{
    private static readonly Color Gold=new Color(1f,.85f,.42f),Muted=new Color(.73f,.86f,.94f),Green=new Color(.4f,1,.75f);
    /// <summary>
    /// Player id whose gear the detail box shows. A card click sets it, and Draw resets it to the
    /// local player when that id is no longer in the member list.
    /// </summary>
    private static int selectedPlayer;
    private static Font Font=>IceLocalization.UiFont;
    /// <summary>
    /// Pins both pivot and anchor to the parent's top-left and negates y, so coordinates read like
    /// screen layout. For example, y=147 becomes anchoredPosition.y=-147, which is 147 px below the
    /// top edge.
    /// </summary>
    private static RectTransform Rect(string name,Transform parent,float x,float y,float w,float h)
    {
        var go=new GameObject(name,typeof(RectTransform));
        var r=go.GetComponent<RectTransform>();
        r.SetParent(parent,false);
        r.pivot=new Vector2(0,1);
        r.anchorMin=r.anchorMax=new Vector2(0,1);
        r.anchoredPosition=new Vector2(x,-y);
        r.sizeDelta=new Vector2(w,h);
        return r;
    }
    /// <summary>
    /// Returns null when no game instance exists, so callers must handle a missing sprite.
    /// </summary>
    private static Sprite Art(string atlas,string name)=>IceExtractionGame.Instance==null?null:IceExtractionGame.Instance.UiSprite(atlas,name);
    /// <summary>
    /// Sliced panel image from the Common atlas. When the sprite is missing, a near-opaque dark
    /// blue fill stands in so the box stays visible.
    /// </summary>
    private static GameObject Box(string name,Transform parent,float x,float y,float w,float h,string art="di3")
    {
        var r=Rect(name,parent,x,y,w,h);
        var img=r.gameObject.AddComponent<Image>();
        img.sprite=Art("Common",art);
        img.type=Image.Type.Sliced;
        img.color=img.sprite!=null?Color.white:new Color(.035f,.075f,.13f,.98f);
        return r.gameObject;
    }
    /// <summary>
    /// Picks the font per string, and disables rich text and raycasts so labels never swallow
    /// clicks meant for the button or card underneath.
    /// </summary>
    private static Text Text(Transform parent,string value,float x,float y,float w,float h,int size=22,Color?color=null,TextAnchor anchor=TextAnchor.UpperLeft)
    {
        var t=Rect("Text",parent,x,y,w,h).gameObject.AddComponent<Text>();
        t.font=IceLocalization.FontFor(value);t.text=value;t.fontSize=size;t.color=color??Color.white;t.alignment=anchor;t.supportRichText=false;t.raycastTarget=false;
        return t;
    }
    /// <summary>
    /// The highlight flag swaps to the yellow art. The label is inset 5 px horizontally and 3 px
    /// vertically, and best-fits between 18 and 22 pt.
    /// </summary>
    private static Button Button(Transform parent,string name,string value,float x,float y,float w,float h,Action action,bool enabled=true,bool highlight=false)
    {
        var go=Box(name,parent,x,y,w,h,highlight?"b1_yellow":"b1");
        var b=go.AddComponent<Button>();
        b.targetGraphic=go.GetComponent<Image>();
        b.interactable=enabled;
        b.onClick.AddListener(()=>action());
        var label=Text(go.transform,value,5,3,w-10,h-6,22,null,TextAnchor.MiddleCenter);
        label.resizeTextForBestFit=true;
        label.resizeTextMinSize=18;
        label.resizeTextMaxSize=22;
        label.horizontalOverflow=HorizontalWrapMode.Wrap;
        label.verticalOverflow=VerticalWrapMode.Truncate;
        return b;
    }
    /// <summary>
    /// Radio-style 45 px button. The label is shifted 36 px right to leave room for a 21 px marker
    /// square, and a gold tick is drawn in the square only when selected.
    /// </summary>
    private static void Choice(Transform parent,string name,string value,float x,float y,float w,Action action,bool enabled,bool selected)
    {
        var b=Button(parent,name,value,x,y,w,45,action,enabled,selected);
        var label=b.GetComponentInChildren<Text>();
        label.rectTransform.anchoredPosition=new Vector2(36,-3);
        label.rectTransform.sizeDelta=new Vector2(w-45,39);
        var marker=Rect("Selection",b.transform,10,12,21,21);
        marker.gameObject.AddComponent<Image>().color=new Color(.02f,.13f,.19f,.85f);
        if(!selected)return;
        // The tick is two strokes in the marker's top-left coordinates: a short one from (4,10)
        // down to (8.5,14.5), then a long one up to (17,5.5).
        TickLine(marker,"TickShort",4,10,8.5f,14.5f);
        TickLine(marker,"TickLong",8.5f,14.5f,17,5.5f);
    }
    private static void TickLine(Transform parent,string name,float ax,float ay,float bx,float by)
    {
        // The y difference is taken as ay-by because these coordinates grow downward while Unity's
        // rotation assumes y up. For the short stroke, delta=(4.5,-4.5), giving a length of about
        // 6.36 and an angle of -45°, so the line slopes down to the right as intended.
        Vector2 delta=new Vector2(bx-ax,ay-by);
        var r=Rect(name,parent,(ax+bx)*.5f,(ay+by)*.5f,delta.magnitude,3);
        // Moving the pivot to the centre after Rect keeps the midpoint as the placed point, and
        // makes the rotation turn around the midpoint instead of a corner.
        r.pivot=new Vector2(.5f,.5f);
        r.localEulerAngles=new Vector3(0,0,Mathf.Atan2(delta.y,delta.x)*Mathf.Rad2Deg);
        var line=r.gameObject.AddComponent<Image>();
        line.color=Gold;line.raycastTarget=false;
    }
    private static void Action(IcePartyClient.Request request)=>IcePartyClient.Instance.PartyAction(request);
    /// <summary>
    /// The icon name comes from the role table, then the avatar table, then an empty string; the
    /// Icon atlas is tried before Icon1. Without a sprite, the image is hidden and the role name
    /// (or a generic label) fills the same square.
    /// </summary>
    private static void Portrait(Transform parent,IcePartyClient.Member member,float x,float y,float size)
    {
        var role=Config.get_t_role(member.roleId);
        var avatar=Config.get_t_avatar(member.avatarId);
        string icon=role!=null?role.icon:avatar!=null?avatar.icon:"";
        var r=Rect("RolePortrait_"+member.roleId,parent,x,y,size,size);
        var img=r.gameObject.AddComponent<Image>();
        img.sprite=Art("Icon",icon)??Art("Icon1",icon);
        img.preserveAspect=true;img.raycastTarget=false;
        if(img.sprite!=null)img.color=Color.white;
        else
        {
            img.enabled=false;
            Text(parent,role!=null?role.name:IceLocalization.T("角色"),x,y,size,size,23,Gold,TextAnchor.MiddleCenter);
        }
    }
    private static void Detail(Transform parent,IcePartyClient.Member member)
    {
        // Any earlier detail box is found by name and removed, so repeated card clicks never stack
        // boxes. It is deactivated first because Destroy only takes effect later in the frame, and
        // the old box would otherwise stay visible until then.
        Transform existing=parent.Find("PartyGearDetail");
        if(existing!=null){existing.gameObject.SetActive(false);UnityEngine.Object.Destroy(existing.gameObject);}
        var box=Box("PartyGearDetail",parent,1030,147,395,385,"di3");
        // A null member means nothing is selected, so only placeholder text is shown.
        if(member==null)
        {
            Text(box.transform,IceLocalization.T("战备预览"),22,18,350,40,26,Gold);
            Text(box.transform,IceLocalization.T("点击队员卡片查看已确认的装备与补给。"),22,85,350,115,23,Muted);
            return;
        }
        var name=Text(box.transform,member.name,22,18,350,60,22,Gold);
        name.resizeTextForBestFit=true;name.resizeTextMinSize=18;name.resizeTextMaxSize=22;
        Text(box.transform,IceLocalization.T("战备预览"),22,82,350,26,18,Muted);
        // Equipment is listed only for members whose preparation is valid; otherwise a short
        // notice replaces it.
        if(!member.preparationValid)
        {
            Text(box.transform,IceLocalization.T("尚未确认备战"),22,119,350,62,22,Muted);
            return;
        }
        var scrollArea=Rect("PartyGearScroll",box.transform,22,116,350,198);
        scrollArea.gameObject.AddComponent<Image>().color=new Color(0,0,0,.08f);
        scrollArea.gameObject.AddComponent<RectMask2D>();
        var scroll=scrollArea.gameObject.AddComponent<ScrollRect>();
        scroll.horizontal=false;scroll.scrollSensitivity=35;scroll.movementType=ScrollRect.MovementType.Clamped;
        // Null equipment is treated as an empty list.
        var gear=member.equipment??new IcePartyClient.PreviewGear[0];
        // Rows are 50 px, and the content is never shorter than the 198 px viewport. Five items
        // give 250 px, which scrolls 52 px; three items stay at 198 px and do not scroll.
        var content=Rect("PartyGearList",scrollArea,0,0,350,Math.Max(198,gear.Length*50));
        scroll.viewport=scrollArea;scroll.content=content;
        int y=0;
        foreach(var item in gear)
        {
            float top=y++*50;
            var label=Text(content,IceLocalization.T(item.slot)+"  "+IceLocalization.T(item.name),0,top,250,48,20);
            label.resizeTextForBestFit=true;label.resizeTextMinSize=18;label.resizeTextMaxSize=20;
            Text(content,item.durability+"/"+item.maxDurability,258,top,92,30,18,Muted,TextAnchor.MiddleRight);
        }
        Text(box.transform,IceLocalization.T("弹药 ")+member.ammo+IceLocalization.T(" 发　·　药品 ")+member.med+IceLocalization.T(" 瓶"),22,326,355,48,20,Gold);
    }
    /// <summary>
    /// Renders the whole screen under parent in one pass. A null state shows only the loading
    /// message after the header, close button and notice line.
    /// </summary>
    public static void Draw(Transform parent,IcePartyClient.PartyState state,bool busy,string notice)
    {
        var backdrop=Box("PartyBackdrop",parent,0,0,1600,1000);
        var backdropRect=backdrop.GetComponent<RectTransform>();
        // Stretching anchors to the full parent with zero size and offset overrides the fixed
        // 1600x1000 size from Box, so the dimming covers any screen size.
        backdropRect.anchorMin=Vector2.zero;backdropRect.anchorMax=Vector2.one;
        backdropRect.sizeDelta=Vector2.zero;backdropRect.anchoredPosition=Vector2.zero;
        backdrop.GetComponent<Image>().color=new Color(.015f,.04f,.085f,.90f);
        var panel=Box("Party",parent,70,82,1460,838,"di2");
        Text(panel.transform,IceLocalization.T("好友小队"),30,19,700,49,32,Gold);
        Button(panel.transform,"CloseParty",IceLocalization.T("返回大厅"),1230,22,195,48,IcePartyClient.Instance.Close);
        Text(panel.transform,notice??"",35,787-8,1380,39,20,Gold);
        if(state==null){Text(panel.transform,IceLocalization.T("正在读取好友与小队…"),40,130,1250,70,26,Muted);return;}
        var party=state.party;
        // Leadership needs an existing party whose leader id matches the local player.
        bool leader=party!=null&&party.leaderId==state.selfPlayerId;
        // With no party, the state counts as forming. Nearly every editing control is gated on
        // forming, which locks them while queued.
        bool forming=party==null||party.status=="forming";
        // With no party, the card list holds just the local player when known, or is empty
        // otherwise.
        var members=party!=null?party.members??new IcePartyClient.Member[0]:state.self==null?new IcePartyClient.Member[0]:new[]{state.self};
        // A party's own mode wins. Otherwise the matchmaking selection is used, defaulting to
        // extraction unless "team" is selected.
        string mode=party!=null?party.modeId:
            IceMatchmaking.Instance!=null&&IceMatchmaking.Instance.SelectedMode=="team"?"team":"extraction";
        bool clientHostedLobby=IceMatchmaking.ClientHostedLobby;
        // Solo is only possible in extraction mode. It comes from the party's queue kind, or from
        // a squad size of 1 before any party exists.
        bool soloQueue=mode=="extraction"&&(party!=null?party.queueKind=="solo":IceMatchmaking.Instance!=null&&IceMatchmaking.Instance.SquadSize==1);
        // Client-hosted lobbies never request fill teammates, so the fill choices always render as
        // "no teammates" there.
        bool requestedFill=!clientHostedLobby&&(party!=null?party.fillTeam:IceMatchmaking.Instance!=null&&IceMatchmaking.Instance.FillTeam);
        Text(panel.transform,mode=="team"?IceLocalization.T("雪地会战 · 一至三人编队"):IceLocalization.T("冰原搜撤 · 选择行动编队"),32,7+80,535,45,25,Gold);
        if(mode=="extraction")
        {
            // With no party, choosing solo creates one; otherwise it reconfigures the existing
            // party. It is allowed only for the leader (or when partyless), while forming and not
            // busy, and with at most one member.
            Choice(panel.transform,"PartySolo",IceLocalization.T("单排"),560,86,205,() =>
            {
                if(party==null)Action(new IcePartyClient.Request{action="create",modeId=mode,queueKind="solo",fillTeam=false});
                else IcePartyClient.Instance.Configure("solo",false);
            },!busy&&forming&&(party==null||leader)&&members.Length<=1,soloQueue);
            Choice(panel.transform,"PartySquad",IceLocalization.T("多排"),780,86,205,() =>
            {
                if(party==null)Action(new IcePartyClient.Request{action="create",modeId=mode,queueKind="squad",fillTeam=requestedFill});
                else IcePartyClient.Instance.Configure("squad",requestedFill);
            },!busy&&forming&&(party==null||leader),!soloQueue);
        }
        // Solo shows one card, squads three. Slots past the member count show a waiting
        // placeholder instead.
        int cardCount=soloQueue?1:3;
        for(int i=0;i<cardCount;i++)
        {
            var card=Box("PartyMemberCard_"+i,panel.transform,32+i*328,147,307,270);
            if(i>=members.Length)
            {
                Text(card.transform,
                    party!=null&&party.queueKind=="solo"?IceLocalization.T("单人行动"):
                    IceLocalization.Get("ui","Party_WaitCompact","等待好友"),
                    20,74,267,65,27,Muted,TextAnchor.MiddleCenter);
                Text(card.transform,
                    party!=null&&party.queueKind=="solo"?IceLocalization.T("每队一名玩家"):IceLocalization.T("下方邀请好友加入"),
                    20,152,267,70,21,Muted,TextAnchor.MiddleCenter);
                continue;
            }
            var member=members[i];
            Text(card.transform,(party!=null&&member.playerId==party.leaderId?"★ ":"")+member.name,14,14,279,38,24,Gold,TextAnchor.MiddleCenter);
            Portrait(card.transform,member,20,65,100);
            var role=Config.get_t_role(member.roleId);
            Text(card.transform,role!=null?role.name:IceLocalization.T("角色"),135,67,151,35,24);
            // Levels below 1 are displayed as 1.
            Text(card.transform,string.Format(IceLocalization.Get("ui","Party_RoleLevelCompact","Lv. {0}"),Math.Max(1,member.roleLevel)),135,109,151,30,20,Muted);
            Text(card.transform,"UID "+member.publicId,17,179,273,32,20,Muted,TextAnchor.MiddleCenter);
            // A member counts as ready in green only when both the ready flag and valid
            // preparation hold.
            Text(card.transform,member.ready&&member.preparationValid?IceLocalization.T("已备战"):IceLocalization.T("待备战"),17,218,273,35,23,member.ready&&member.preparationValid?Green:Gold,TextAnchor.MiddleCenter);
            var click=card.AddComponent<Button>();
            click.targetGraphic=card.GetComponent<Image>();
            // Clicking a card records the selection and rebuilds only the detail box, not the
            // whole screen.
            click.onClick.AddListener(()=>{selectedPlayer=member.playerId;Detail(panel.transform,member);});
        }
        // If the selection left the party, it falls back to the local player. If that player is
        // also absent, FirstOrDefault yields null and Detail shows its placeholder.
        if(!members.Any(m=>m.playerId==selectedPlayer))selectedPlayer=state.selfPlayerId;
        Detail(panel.transform,members.FirstOrDefault(m=>m.playerId==selectedPlayer));
        // While queued, the waiting clock replaces the fill choices. Its timer is seeded with
        // server times so the count continues from when the queue started.
        if(party!=null&&party.status=="queued")
        {
            var clock=Text(panel.transform,"",36,432,950,45,27,Gold);
            clock.name="PartyQueueClock";
            clock.gameObject.AddComponent<IcePartyQueueTimer>().Initialize(
                clock,party.queueStartedAt,state.serverTime,clientHostedLobby);
            Text(panel.transform,
                clientHostedLobby?IceLocalization.T("正在准备当前队伍的战场；取消出发不会扣除物资。"):
                IceLocalization.T("正在寻找实力相近的对手；取消匹配不会扣除物资。"),
                36,483,950,39,22,Muted);
        }
        else if(clientHostedLobby)
            Text(panel.transform,soloQueue?
                IceLocalization.T("独自进入本局，无需邀请队友。"):
                IceLocalization.T("仅邀请的好友可以加入；一人、两人或三人均可出发。"),36,432,960,70,24,Muted);
        else if(soloQueue)
            Text(panel.transform,IceLocalization.T("单排独立行动，每支队伍一人。"),36,432,960,45,24,Muted);
        else
        {
            // Fill choices appear only for a squad outside client-hosted lobbies, and use the same
            // create-or-configure split as the mode choices.
            Choice(panel.transform,"PartyNeedTeammates",IceLocalization.T("需要队友"),35,432,245,() =>
            {
                if(party==null) Action(new IcePartyClient.Request{action="create",modeId=mode,queueKind="squad",fillTeam=true});
                else IcePartyClient.Instance.Configure("squad",true);
            },!busy&&forming&&(party==null||leader),requestedFill);
            Choice(panel.transform,"PartyNoTeammates",IceLocalization.T("不需要队友"),300,432,245,() =>
            {
                if(party==null) Action(new IcePartyClient.Request{action="create",modeId=mode,queueKind="squad",fillTeam=false});
                else IcePartyClient.Instance.Configure("squad",false);
            },!busy&&forming&&(party==null||leader),!requestedFill);
            Text(panel.transform,requestedFill?IceLocalization.T("优先寻找合适队友，保留已加入的好友；每队最多三人。"):
                IceLocalization.T("按当前一至三名成员出发，不再加入其他队友。"),36,483,960,39,21,Muted);
        }
        var mine=members.FirstOrDefault(m=>m.playerId==state.selfPlayerId);
        // Without a party, one create button builds a party whose queue kind and fill flag follow
        // the current choices; fill is forced off for solo.
        if(party==null)Button(panel.transform,"CreateParty",
            soloQueue?IceLocalization.T("准备单排"):IceLocalization.Get("ui","Party_CreateCompact","创建小队"),
            34,535,300,51,() =>Action(new IcePartyClient.Request{action="create",modeId=mode,queueKind=soloQueue?"solo":"squad",fillTeam=!soloQueue&&requestedFill}),!busy,true);
        else
        {
            // Closes this panel before opening the preparation screen.
            Button(panel.transform,"PartyPreparation",IceLocalization.T("前往备战"),34,535,212,51,() =>{IcePartyClient.Instance.Close();IceExtractionGame.Instance.Open();},!busy&&forming);
            // Toggles ready. It stays enabled for an already-ready member so they can cancel, even
            // if their preparation later became invalid.
            Button(panel.transform,"PartyReady",mine!=null&&mine.ready?IceLocalization.T("取消准备"):IceLocalization.T("确认备战"),
                266,535,212,51,() =>IcePartyClient.Instance.SetReady(mine==null||!mine.ready),
                !busy&&forming&&mine!=null&&(mine.ready||mine.preparationValid));
            // An empty member list never counts as all ready. Every member must be ready, prepared
            // and online.
            bool everyoneReady=members.Length!=0&&members.All(m=>m.ready&&m.preparationValid&&m.online);
            // While queued, any member may cancel. Starting the queue needs the leader, a forming
            // party, and everyone ready.
            Button(panel.transform,"PartyQueue",
                party.status=="queued"?(clientHostedLobby?IceLocalization.T("取消出发"):IceLocalization.T("取消匹配")):
                (clientHostedLobby?IceLocalization.T("小队出发"):IceLocalization.T("开始匹配")),498,535,245,51,
                () =>{if(party.status=="queued")Action(new IcePartyClient.Request{action="cancel"});else IcePartyClient.Instance.Queue();},
                !busy&&(party.status=="queued"||forming&&leader&&everyoneReady),true);
            Button(panel.transform,"PartyLeave",IceLocalization.T("离开小队"),763,535,225,51,() =>Action(new IcePartyClient.Request{action="leave"}),!busy&&forming);
        }
        // Solo play has no friends or invitations section.
        if(soloQueue)return;
        Text(panel.transform,IceLocalization.T("好友与邀请"),35,606,1000,39,26,Gold);
        var scroll=Rect("PartyScroll",panel.transform,30,653,1395,115);
        scroll.gameObject.AddComponent<Image>().color=new Color(0,0,0,.08f);
        scroll.gameObject.AddComponent<RectMask2D>();
        var scrollRect=scroll.gameObject.AddComponent<ScrollRect>();
        scrollRect.horizontal=false;scrollRect.scrollSensitivity=35;scrollRect.movementType=ScrollRect.MovementType.Clamped;
        var invitations=state.invitations??new IcePartyClient.Invitation[0];
        var friends=state.friends??new IcePartyClient.Member[0];
        // Rows are 61 px, with a 165 px minimum against a 115 px viewport, so the list always
        // scrolls at least 50 px. Four entries give 244 px.
        var content=Rect("PartyList",scroll,0,0,1380,Math.Max(165,(invitations.Length+friends.Length)*61));
        scrollRect.viewport=scroll;scrollRect.content=content;
        // One counter runs through both loops, so friend rows continue below the invitation rows.
        int y=0;
        foreach(var invitation in invitations)
        {
            // Each button lambda captures this local copy, so every button acts on its own entry.
            var entry=invitation;
            float top=y++*61;
            Text(content,IceLocalization.Format("{0}邀请你加入{1}小队",entry.name,
                entry.modeId=="team"?IceLocalization.T("雪地会战"):IceLocalization.T("冰原搜撤")),14,top+11,820,40,23);
            // Accepting is only possible while the local player has no party.
            Button(content,"AcceptParty"+entry.id,IceLocalization.T("接受"),968,top+4,180,46,() =>Action(new IcePartyClient.Request{action="accept",inviteId=entry.id}),!busy&&party==null);
            Button(content,"DeclineParty"+entry.id,IceLocalization.T("拒绝"),1170,top+4,180,46,() =>Action(new IcePartyClient.Request{action="decline",inviteId=entry.id}),!busy);
        }
        foreach(var friend in friends)
        {
            var entry=friend;
            float top=y++*61;
            bool alreadyInParty=members.Any(m=>m.playerId==entry.playerId);
            Text(content,entry.name+"  ·  UID "+entry.publicId+"  ·  "+entry.level+IceLocalization.T(" 级"),14,top+11,1000,40,23);
            // Inviting needs either no party, or a leader whose member count is below the party
            // capacity.
            Button(content,"InviteParty"+entry.playerId,alreadyInParty?IceLocalization.T("已在小队"):IceLocalization.T("邀请组队"),1120,top+4,230,46,() =>IcePartyClient.Instance.InviteFriend(entry.playerId),
                !busy&&!alreadyInParty&&forming&&(party==null||leader&&members.Length<party.capacity));
        }
        // A counter still at zero means both lists were empty, so a hint replaces them.
        if(y==0)
        {
            Text(content,IceLocalization.T("暂无好友。请在好友列表搜索昵称或 UID，互相确认后即可邀请。"),18,30,1330,90,23,Muted);
        }
    }
}
/// <summary>
/// Keeps the queue label counting whole seconds between server updates by adding local real time to
/// the elapsed time received from the server.
/// </summary>
public sealed class IcePartyQueueTimer:MonoBehaviour
{
    private Text label;
    private double elapsed;
    private float receivedAt;
    private bool clientHosted;
    private int last=-1;
    public void Initialize(Text value,double startedAt,double serverTime,bool privateParty=false)
    {
        label=value;clientHosted=privateParty;
        // Elapsed time is the server's gap at the snapshot, clamped at zero. A start time of zero
        // or less counts as just started.
        elapsed=startedAt>0?Math.Max(0,serverTime-startedAt):0;
        // Real time since startup is unaffected by time scale and pausing, so the clock keeps
        // running.
        receivedAt=Time.realtimeSinceStartup;
        // Runs once immediately so the label has text before the first frame's Update.
        Update();
    }
    private void Update()
    {
        // For a 12.4 s server gap, 3.7 s after Initialize this gives 16.
        int seconds=(int)(elapsed+Math.Max(0f,Time.realtimeSinceStartup-receivedAt));
        // The string is rebuilt only when the whole-second value changes, not every frame.
        if(label!=null&&seconds!=last)
        {
            last=seconds;
            label.text=(clientHosted?IceLocalization.T("准备战场"):IceLocalization.T("匹配中"))+IceLocalization.T(" · 已等待 ")+seconds+IceLocalization.T(" 秒");
        }
    }
}

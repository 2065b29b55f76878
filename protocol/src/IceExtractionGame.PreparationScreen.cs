/*
 * Draws the pre-run preparation screen and the shop, and runs the two-step batch quote flow, all
 * inside one partial MonoBehaviour. DrawPreparation lays out three panels: warehouse stock with
 * filter tabs, the per-slot loadout and the carried supplies. It reads the shared gear and
 * supplies dictionaries, and its buttons change them through PlanChanged, AdjustCarry or
 * DrawScreen. DrawShop routes purchases to BuyPreparation. A batch repair or sell first enqueues a
 * "quote" request whose callback ShowQuote opens a modal, and only that modal's commit button
 * enqueues "commit_quote" with the returned quote id.
 */
#pragma warning disable CS1591
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed partial class IceExtractionGame : MonoBehaviour
{
    void DrawPreparation()
    {
        // Readiness is read once here so the step header, status label and start button all agree;
        // Readiness returns an empty string when every check passes.
        var wasReady=IsPrepared;
        var warning=Readiness();
        if (data.buffer==null||data.buffer.Length==0){
            Label(screen.transform,IceLocalization.T("01  配置装备与补给"),40,178,470,36,23,new Color(.65f,.88f,1));
            // Step 2 is highlighted once the warning is empty, and step 3 once preparation is
            // already confirmed.
            Label(screen.transform,IceLocalization.T("02  确认备战"),610,178,380,36,23,warning==""?new Color(1,.86f,.42f):Color.white);
            Label(screen.transform,IceLocalization.T("03  开始行动"),1120,178,400,36,23,wasReady?new Color(1,.86f,.42f):new Color(.6f,.69f,.78f));
        }
        var warehouse=Box("Warehouse",screen.transform,25f,230f,540f,680f);
        var loadout=Box("Loadout",screen.transform,585f,230f,470f,680f);
        var carry=Box("Carry",screen.transform,1075f,230f,500f,680f);
        Label(warehouse.transform,IceLocalization.T("仓库物资"),25,20,490,46,28,new Color(1,.85f,.42f));
        Label(warehouse.transform,IceLocalization.T("选择装备与数量 · 滚轮浏览"),25,66,490,32,19,new Color(.7f,.82f,.94f));
        var tabs=new[]{IceLocalization.T("全部"),IceLocalization.T("装备"),IceLocalization.T("补给")};
        // The loop index is copied into selected because a C# for-loop variable is shared by every
        // closure; without the copy, every tab would set the filter to 3.
        for(var i=0;i<tabs.Length;i++){var selected=i;Btn("PreparationFilter"+i,warehouse.transform,tabs[i],25+i*166,108,157,37,()=>{preparationFilter=selected;DrawScreen();},preparationFilter==i);}
        // Filter 0 shows everything, 1 shows items whose definition has a slot (gear), and 2 shows
        // slotless items (supplies).
        var items=data.inventory.Where((Item item)=>{var definition=Def(item.id);return preparationFilter==0||(preparationFilter==1&&!string.IsNullOrEmpty(definition.slot))||(preparationFilter==2&&string.IsNullOrEmpty(definition.slot));}).ToArray();
        // Each row is 108 units tall, and content height never drops below the 380-unit viewport;
        // for example, 5 items give 540.
        var list=Scroll(warehouse.transform,20f,155f,500f,380f,Math.Max(380,items.Length*108));
        for(var i=0;i<items.Length;i++){
            // The carried count is keyed by item uid and is 0 when the item is not in the plan.
            var e=items[i];var d=Def(e.id);var y=i*108f;var carried=supplies.ContainsKey(e.uid)?supplies[e.uid]:0;
            Icon(list,e.id,8,y+9,56);Label(list,IceLocalization.T(d.name)+" ×"+e.qty,80,y+3,400,34,23);
            if(!string.IsNullOrEmpty(d.slot)){bool equipped=gear.ContainsKey(d.slot)&&gear[d.slot]==e.uid;Label(list,IceLocalization.T(d.slot)+IceLocalization.T("槽 · 耐久 ")+e.durability+"/"+MaxDurability(e),80,y+43,235,50,18);
                // Equip needs no busy request, the item not already in its slot, durability above
                // zero and player level at least the definition level, where level 0 counts as 1.
                // Clicking overwrites whatever uid held that slot.
                var equip=Btn("Equip_"+e.uid,list,equipped?IceLocalization.T("已装备"):e.durability<=0?IceLocalization.T("需维修"):IceLocalization.Get("script","ItemPanel_007","Equip"),345,y+43,140,43,()=>{gear[d.slot]=e.uid;PlanChanged();},equipped);EnableButton(equip,!Busy&&!equipped&&e.durability>0&&data.level>=Math.Max(1,d.level));
            }else{
                // Ammo moves in steps of 20, and every other supply moves by 1.
                var step=e.id=="ammo"?20:1;Label(list,IceLocalization.T("已携带 ")+carried+IceLocalization.T(" · 每格 ")+d.stack,80,y+43,400,30,18,new Color(.72f,.86f,.96f));
                var less=Btn("Reduce_"+e.uid,list,"−"+step,80,y+75,112,30,()=>AdjustCarry(e,-step));
                var more=Btn("Carry_"+e.uid,list,"+"+step,214,y+75,112,30,()=>AdjustCarry(e,step));
                // Clear passes the full quantity as a negative step, which is at least the carried
                // amount as long as carried never exceeds qty.
                var clear=Btn("Clear_"+e.uid,list,IceLocalization.T("清除"),348,y+75,137,30,()=>AdjustCarry(e,-e.qty));
                // Minus and clear need something carried, and plus needs carried below the owned
                // quantity.
                EnableButton(less,!Busy&&carried>0);EnableButton(more,!Busy&&carried<e.qty);EnableButton(clear,!Busy&&carried>0);
            }
        }
        if(items.Length==0)Label(list,IceLocalization.T("暂无此类物资"),65,75,350,70,25,new Color(.65f,.78f,.89f),TextAnchor.MiddleCenter);
        Btn("StarterKit",warehouse.transform,IceLocalization.T("借用基础套装"),25,552,240,52,StarterKit);
        // Opening the shop resets the filter to "all" and sets page 1 before redrawing.
        Btn("PreparationShop",warehouse.transform,IceLocalization.T("购买装备 / 补给"),285,552,230,52,()=>{preparationFilter=0;page=1;DrawScreen();});
        Label(warehouse.transform,IceLocalization.T("借用品当局使用，结束后回收。"),25,617,490,35,19,new Color(.73f,.84f,.93f));
        Label(loadout.transform,IceLocalization.T("本次出战配置"),25,20,420,45,27,new Color(1,.85f,.42f));
        var role=Config.get_t_role(CurrentRole());Label(loadout.transform,IceLocalization.T("角色  ")+(role!=null?role.name:""),25,75,420,36,22);
        for(var i=0;i<slots.Length;i++){
            // A slot mapped to "" is configured but owns no item, so item stays null and the icon
            // falls back to loanIds[i], which is indexed in parallel with slots. Cells form two
            // columns 217 apart and 104 tall; for example, i=3 gives x=237, y=228.
            var slot=slots[i];bool has=gear.ContainsKey(slot);var own=has?gear[slot]:null;var item=has&&own!=""?data.inventory.FirstOrDefault(v=>v.uid==own):null;var shown=item!=null?item.id:loanIds[i];float x=20+(i%2)*217;float y=124+(i/2)*104;
            Box("Gear"+slot,loadout.transform,x,y,210,96,"Common","di");Label(loadout.transform,IceLocalization.T(slot),x+12,y+4,185,25,18,new Color(.7f,.86f,1));
            if(has){Icon(loadout.transform,shown,x+10,y+30,39);Label(loadout.transform,item!=null?IceLocalization.T("自有"):IceLocalization.T("借用"),x+58,y+31,60,25,17);Label(loadout.transform,IceLocalization.T(Def(shown).name),x+10,y+68,195,23,16);Btn("RemoveGear"+i,loadout.transform,IceLocalization.T("移除"),x+126,y+30,72,34,()=>{gear.Remove(slot);PlanChanged();});}
            else Label(loadout.transform,IceLocalization.T("未配置"),x+22,y+34,172,42,22,new Color(.6f,.69f,.79f),TextAnchor.MiddleCenter);
        }
        // Only owned gear is quoted for repair, because empty-string loan entries are filtered
        // out.
        Btn("PrepRepair",loadout.transform,IceLocalization.T("一键维修 · 先报价"),25,551,420,43,()=>QuoteBatch("repair","equipped",gear.Values.Where(v=>v!="").ToArray()));
        Label(loadout.transform,warning==""?IceLocalization.T("装备齐全 · 检查补给后确认"):IceLocalization.T("检查未通过：")+warning,25,606,420,53,21,warning==""?new Color(.55f,1,.76f):new Color(1,.7f,.45f));
        // The bag line turns orange when planned cells exceed planned capacity.
        Label(carry.transform,IceLocalization.T("携带补给"),25,20,440,44,27,new Color(1,.85f,.42f));Label(carry.transform,IceLocalization.T("弹药 ")+PlannedAmmo()+IceLocalization.T(" 发  ·  背包 ")+PlannedCells()+" / "+PlannedCapacity()+IceLocalization.T(" 格"),25,72,445,50,22,PlannedCells()>PlannedCapacity()?new Color(1,.66f,.4f):Color.white);
        Btn("ToggleBorrowAmmo",carry.transform,borrowAmmo?IceLocalization.T("借弹80发 · 已携带"):IceLocalization.T("添加80发借用弹药"),25,127,445,43,()=>{borrowAmmo=!borrowAmmo;PlanChanged();});
        // Currency keys and zero counts are excluded from the carried list.
        var carriedSupplies=supplies.Where(kv=>kv.Key!="money"&&kv.Key!="super_money"&&kv.Value>0).ToArray();
        var cargo=Scroll(carry.transform,20f,186f,455f,183f,Math.Max(183,carriedSupplies.Length*70));
        // First requires every remaining supplies key to match an inventory uid, or it throws
        // InvalidOperationException.
        for(var i=0;i<carriedSupplies.Length;i++){var e=data.inventory.First(v=>v.uid==carriedSupplies[i].Key);var step=e.id=="ammo"?20:1;Icon(cargo,e.id,10,i*70+5,45);Label(cargo,IceLocalization.T(Def(e.id).name)+" ×"+carriedSupplies[i].Value,70,i*70+13,235,43,21);var remove=Btn("CarryLess_"+e.uid,cargo,"−"+step,323,i*70+12,107,43,()=>AdjustCarry(e,-step));EnableButton(remove,!Busy);}
        if(carriedSupplies.Length==0)Label(cargo,borrowAmmo?IceLocalization.T("已携带借用弹药；可再添加药品。"):IceLocalization.T("从左侧仓库添加弹药和药品。"),18,45,413,75,21,new Color(.68f,.83f,.94f),TextAnchor.MiddleCenter);
        Label(carry.transform,wasReady?IceLocalization.T("备战已确认"):IceLocalization.T("备战尚未确认"),25,375,440,38,25,wasReady?new Color(.6f,1,.8f):new Color(1,.8f,.46f));
        // The loss rule shown in the middle line depends on PreparationIsExtraction.
        Label(carry.transform,IceLocalization.T("缺少装备或弹药不能出发。\n调整配置后，需要重新确认。\n")+(PreparationIsExtraction()?IceLocalization.T("搜撤阵亡会丢失随身物资。"):IceLocalization.T("正常完赛返还剩余携带物。"))+IceLocalization.T("\n主动退出会丢失全部携带物。"),25,417,445,176,19,new Color(.8f,.87f,.95f));
        // Confirm needs a clean readiness check, while start needs the confirmation already made.
        var confirm=Btn("ConfirmPreparation",carry.transform,wasReady?IceLocalization.Get("ui","Preparation_Ready","备战已确认"):IceLocalization.Get("ui","Preparation_Confirm","确认备战"),25,605,215,59,ConfirmPreparation);EnableButton(confirm,warning==""&&!Busy);
        var start=Btn("BeginExtraction",carry.transform,IceLocalization.T("开始行动"),260,605,215,59,Begin,true);EnableButton(start,wasReady&&!Busy);
    }
    /// <summary>
    /// Besides interactable, it swaps in a gray override sprite; null restores the Image's own
    /// sprite.
    /// </summary>
    void EnableButton(Button b,bool enabled){b.interactable=enabled;b.GetComponent<Image>().overrideSprite=enabled?null:GetSprite("Common","b1_gray");
        
    }
    string DefinitionDetail(Definition d)
    {
        // Cases are tested in order and the first match wins, so a weapon with a battle skill
        // shows skill text rather than weapon stats.
        if(d.battleSkillId>0)return IceLocalization.T(d.slot)+IceLocalization.T(" 槽 · ")+d.cooldown+IceLocalization.T("秒冷却 · ")+d.ammoCost+IceLocalization.T("发弹药 · ")+d.energy+IceLocalization.T("能量");
        if(d.slot=="武器")return IceLocalization.T("普攻伤害 ×")+d.damageScale.ToString("0.##")+IceLocalization.T(" · 间隔 ×")+d.attackIntervalScale.ToString("0.##")+" · "+d.ammoCost+IceLocalization.T("发/次");
        if(d.capacity>0)return d.capacity+IceLocalization.T(" 格容量 · 耐久 ")+d.durability+" · "+Math.Max(1,d.level)+IceLocalization.T("级解锁");
        // defenseRate is a fraction shown as a percentage; for example, 0.25 becomes "25%".
        if(d.slot=="防具")return IceLocalization.T("减伤 ")+(d.defenseRate*100).ToString("0.#")+"%"+(d.regenPerSecond>0?IceLocalization.T(" · 每秒回血 ")+d.regenPerSecond+IceLocalization.T(" · 受击停 ")+d.regenDelaySeconds+IceLocalization.T("秒"):IceLocalization.T(" · 受击消耗耐久"))+IceLocalization.T(" · 耐久 ")+d.durability;
        return IceLocalization.T("每格 ")+d.stack+IceLocalization.T(" 件 · 出售 ")+d.sell+IceLocalization.T("金币/件");
    }
    void DrawShop()
    {
        var warehouse=Box("Shop",screen.transform,25f,230f,1550f,675f);Label(warehouse.transform,IceLocalization.T("买入仓库可留作储备；购买并装备 / 携带会加入本次备战。出发前仍需确认配置。"),25,18,1490,55,23);
        // OrderBy is stable, so the focused item moves to the front while the rest keep catalog
        // order.
        var defs=data.catalog.Where(v=>v.id!="money"&&v.id!="super_money").OrderBy((IceExtractionGame.Definition v)=>v.id==focusedItem?0:1).ToArray();
        // Two cards per row, 190 tall; for example, 5 definitions need ceil(2.5)=3 rows, which is
        // 570.
        var catalog=Scroll(warehouse.transform,20f,83f,1510f,555f,Mathf.Ceil(defs.Length/2f)*190);
        for(var i=0;i<defs.Length;i++){
            var d=defs[i];float x=(i%2)*738;float y=(i/2)*190;bool unlocked=data.level>=Math.Max(1,d.level);
            Icon(catalog,d.id,x+10,y+21,70);Label(catalog,IceLocalization.T(d.name)+" · "+d.price+" "+IceLocalization.T("金币"),x+98,y+13,620,39,25,new Color(1,.85f,.42f));Label(catalog,DefinitionDetail(d)+(d.durability>0?IceLocalization.T("\n维修 ").TrimEnd()+" "+d.repairCostPerPoint.ToString("0.##")+IceLocalization.T("金币/耐久 · 最大耐久 ")+d.durability:""),x+98,y+53,620,78,18);Label(catalog,!unlocked?d.level+IceLocalization.T("级解锁"):!string.IsNullOrEmpty(d.slot)?IceLocalization.T("装备槽：")+IceLocalization.T(d.slot):IceLocalization.T("每格 ")+d.stack+IceLocalization.T(" 件"),x+98,y+136,198,31,18,new Color(.72f,.84f,.95f));
            var buy=Btn("Buy_"+d.id,catalog,IceLocalization.Get("ui","Preparation_Buy","购买"),x+304,y+132,175,44,()=>BuyPreparation(d.id,1,false));EnableButton(buy,!Busy&&data.gold>=d.price&&unlocked);
            if(!string.IsNullOrEmpty(d.slot)){
                var equip=Btn("BuyEquip_"+d.id,catalog,IceLocalization.T("购买并装备"),x+495,y+132,223,44,()=>BuyPreparation(d.id,1,true),true);EnableButton(equip,!Busy&&data.gold>=d.price&&unlocked);
            }else{int amount=d.id=="ammo"?20:1;var carry=Btn("BuyCarry_"+d.id,catalog,IceLocalization.T("买")+amount+IceLocalization.T("并携带"),x+495,y+132,223,44,()=>BuyPreparation(d.id,amount,true),true);EnableButton(carry,!Busy&&data.gold>=(long)d.price*amount&&unlocked);}
        }
    }
    public bool CanSellOwnedItem(string uid)
    {
        // Returns false when data is missing, the uid or its definition is not found, the sell
        // price is not positive, or the item is protected.
        if(data==null||data.inventory==null||data.catalog==null)return false;var item=data.inventory.FirstOrDefault(v=>v.uid==uid);var definition=item==null?null:data.catalog.FirstOrDefault(v=>v.id==item.id);return item!=null&&definition!=null&&definition.sell>0&&!Protected(item);
    }
    bool Protected(IceExtractionGame.Item e){
        // An item is protected if it is locked, on loan, equipped in any slot, or planned as
        // carry, and also if the server-side preparation lists it as equipment or supplies.
        if(e.locked||e.loan||gear.Values.Contains(e.uid))return true;if(supplies.ContainsKey(e.uid)&&supplies[e.uid]>0)return true;
        return data.preparation!=null&&(data.preparation.equipment.Any(v=>v.uid==e.uid)||data.preparation.supplies.Any(v=>v.uid==e.uid));
    }
    void QuoteBatch(string operation,string scope,string[] ids=null)
    {
        // Both shortcut scopes become explicit "selected" requests. Junk means unprotected "fiber"
        // items, and equipped repair uses the ids passed in.
        if(Busy)return;if(operation=="sell"&&scope=="junk"){ids=data.inventory.Where(v=>v.id=="fiber"&&!Protected(v)).Select(v=>v.uid).ToArray();scope="selected";}if(operation=="repair"&&scope=="equipped")scope="selected";
        // Null ids are sent as an empty array, and ShowQuote runs when the response arrives.
        Enqueue(new Request{action="quote",operation=operation,scope=scope,itemUids=ids??new string[0]},ShowQuote,false);
    }
    void ShowQuote()
    {
        // Any earlier quote dialog is released first, so only one is ever open.
        if(quoteScreen!=null)ReleaseUi(quoteScreen);
        var q=data.quote;if(q==null){Tell(IceLocalization.T("报价未生成，请重试。"));return;}
        // A nearly opaque backdrop covers the full 1600×1000 canvas and blocks the screen beneath.
        quoteScreen=Box("BatchQuoteBackdrop",canvasRoot.transform,0,0,1600,1000);quoteScreen.GetComponent<Image>().color=new Color(.02f,.04f,.08f,.96f);
        var dialog=Box("BatchQuote",quoteScreen.transform,300,170,1000,670);Label(dialog.transform,q.operation=="repair"?IceLocalization.T("确认维修报价"):IceLocalization.T("确认出售报价"),30,24,940,60,31,new Color(1,.85f,.42f));Label(dialog.transform,(q.operation=="repair"?IceLocalization.T("需支付 "):IceLocalization.T("将获得 "))+q.gold+IceLocalization.T(" 金币")+(q.materials!=null&&q.materials.Length>0?" · "+string.Join("，",q.materials.Select(v=>IceLocalization.T(Def(v.id).name)+" ×"+v.qty).ToArray()):""),30,95,940,67,23);
        // Each quote line is 66 units tall, and the list has no minimum height.
        var lines=q.items??new QuoteItem[0];var list=Scroll(dialog.transform,25,174,950,335,lines.Length*66);for(var i=0;i<lines.Length;i++){var v=lines[i];Label(list,IceLocalization.T(Def(v.id).name)+" ×"+v.qty+"  ·  "+v.gold+IceLocalization.T("金币"),15,i*66+8,900,49,23);}
        Label(dialog.transform,string.IsNullOrEmpty(q.reason)?IceLocalization.T("锁定物与备战装备受保护；服务器会在确认时再次核对。"):q.reason,30,525,935,55,20,new Color(.75f,.86f,.95f));
        Btn("CancelBatch",dialog.transform,IceLocalization.T("取消"),30,591,430,50,()=>{ReleaseUi(quoteScreen);quoteScreen=null;});
        // Busy is rechecked at click time. On success the dialog closes, selectedItems is cleared
        // and PrunePlan runs, and the button is enabled only for a committable quote with at least
        // one line.
        var commit=Btn("CommitBatch",dialog.transform,IceLocalization.T("确认")+(q.operation=="repair"?IceLocalization.T("维修"):IceLocalization.T("出售")),535,591,430,50,()=>{if(Busy)return;Enqueue(new Request{action="commit_quote",quoteId=q.id},()=>{ReleaseUi(quoteScreen);quoteScreen=null;selectedItems.Clear();PrunePlan();Tell(IceLocalization.T("批量操作完成，请重新确认备战。"));},true);},true);EnableButton(commit,q.canCommit&&lines.Length>0&&!Busy);
    }
}

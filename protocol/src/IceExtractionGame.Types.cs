/*
 * Declares the data shapes that the extraction game exchanges and keeps, the per-instance state it
 * holds between frames, and the confirmation flow for selling an owned stack. The serializable
 * classes nest the same way the state does: State holds the catalog, the inventory and a Raid, the
 * Raid holds containers, bots and gear uses, and State also keeps History entries. A sale starts
 * from a manual click or from BeginAutomationSale, which marks the stack before clicking its sell
 * button. ShowOwnedSale then builds the modal, whose confirm button either queues the sell request
 * or parks it for TakeAutomationSale, and FinishAutomationSale closes the modal afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed partial class IceExtractionGame : MonoBehaviour
{
    /// <summary>
    /// Outcome flags for one inventory read. Code starts at 0 and Reason starts as an empty string
    /// rather than null.
    /// </summary>
    public sealed class InventoryRead
    {
        public bool Completed;
        public bool Success;
        public bool Cancelled;
        public bool Started;
        public bool Transient;
        public int Code;
        public string Reason = "";
    }
    private string closedPreparedRoom = "";
    private string closedPreparedRaid = "";
    private string closedPreparedTicket = "";
    private string closedPreparedUser = "";
    private readonly Queue<Command> commands = new Queue<Command>();
    private readonly Dictionary<string, string> gear = new Dictionary<string, string>();
    private readonly Dictionary<string, int> supplies = new Dictionary<string, int>();
    private readonly Dictionary<string, UIAtlas> atlasCache = new Dictionary<string, UIAtlas>();
    private readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();
    private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    private readonly List<Drop> drops = new List<Drop>();
    private readonly HashSet<string> visiblePartyDrops = new HashSet<string>();
    private readonly List<MapBoxPlacement> mapBoxPlacements = new List<MapBoxPlacement>();
    private readonly List<NavTriangle> placementTriangles = new List<NavTriangle>();
    private readonly HashSet<long> placementGrid = new HashSet<long>();
    private readonly List<Vector3> placementGridPoints = new List<Vector3>();
    private string partyLootVictim = "";
    private readonly List<LootRow> lootRows = new List<LootRow>();
    private readonly List<Item> lootEntries = new List<Item>();
    private string drawnLootContainer = "";
    private int drawnLootPage = -1;
    private readonly Dictionary<string, float> scrollPositions = new Dictionary<string, float>();
    private readonly Dictionary<string,int> localGearUses=new Dictionary<string,int>();
    private readonly HashSet<string> selectedItems = new HashSet<string>();
    private string focusedItem = "";
    /// <summary>
    /// Holds seven entries that line up by index with loanIds below; the last four are the Q, W, E
    /// and R keys in both arrays.
    /// </summary>
    private readonly string[] slots = new string[] { "武器", "防具", "背包", "Q", "W", "E", "R" };
    private readonly string[] loanIds = new string[] { "gun", "armor", "bag", "q", "w", "e", "r" };
    private int armorInjuredTick = -100000;
    private int evacuationTipStage = -1;
    private int evacuationDismissedStage = -1;
    private readonly HashSet<string>botPending=new HashSet<string>();
    private readonly Dictionary<string,Vector3>botEvacOrigins=new Dictionary<string,Vector3>();
    private readonly Dictionary<string,int>botEvacActions=new Dictionary<string,int>();
    private readonly Dictionary<string,int>botQueuedActions=new Dictionary<string,int>();
    private readonly Dictionary<string,float>botLootRetryAt=new Dictionary<string,float>();
    private string hoveredAction = "";
    private string notice = "";
    private string selectedContainer = "";
    private string lastUser = "";
    private int accountGeneration = -1;
    private string confirmedPreparation = "";
    private string pendingDropUid = "";
    private string settlementReadUser = "";
    private string settlementReadRaid = "";
    private string settlementAfterUser = "";
    private string settlementAfterRaid = "";
    private string settlementRejectedUser = "";
    private string settlementRejectedRaid = "";
    private string settlementRejectedRoom = "";
    private string settlementRejectedOutcome = "";
    private string automationSaleUid = "";

    /// <summary>
    /// One inventory or loot stack. uid identifies the stack itself, while id is the key passed to
    /// Def to look up its catalog Definition.
    /// </summary>
    [Serializable] public class Item
    {
        public string uid, id, slot,source,originUid;
        public int qty;
        public int durability, maxDurability;
        public int cashValue;
        public bool loan, locked;
        public bool preserveUid;
        public bool tradeTrusted;
        /// <summary>
        /// Makes a member-wise copy. Every field is a string, int or bool, so the copy shares no
        /// mutable state with the original, and editing the copy for display leaves the stored item
        /// untouched.
        /// </summary>
        internal Item PresentationCopy()
        {
            return (Item)MemberwiseClone();
        }
    }
    /// <summary>
    /// Per-item catalog data. ShowOwnedSale reads name from it, and multiplies sell by the stack
    /// count to get the quoted gold.
    /// </summary>
    [Serializable] public class Definition
    {
        public string id, name, slot, icon, atlas, description;
        public int price, sell, stack;
        public int capacity, level, durability, battleSkillId, ammoCost;
        public int energy, wearEvery;
        public float cooldown;
        public float damageScale, attackIntervalScale;
        public float defenseRate;
        public float regenPerSecond;
        public float regenDelaySeconds;
        public float repairCostPerPoint;
    }
    [Serializable] public class MapBox
    {
        public string id;
        public float x, z;
    }
    [Serializable]
    public sealed class MapBoxPlacement
    {
        public string id;
        public Vector3 point;
    }
    [Serializable]
    public sealed class DropVisual
    {
        public string victim, kind;
        public float x, z;
        public bool available;
    }
    [Serializable]
    public sealed class PublicMap
    {
        public bool ready;
        public float supplyX, supplyZ, evacX, evacZ;
    }
    [Serializable] public class GearUse
    {
        public string uid;
        public int uses;
    }
    [Serializable] public class BotState
    {
        public string guid, status;
        public Item[] equipment, bag;
        public int camp, roleId, capacity;
        public int ammoSpent, medSpent, shots, casts, hits;
        public int qUses, wUses, eUses, rUses;
        public double evacAt;
    }
    [Serializable] public class BotUsage
    {
        public string guid;
        public int ammoSpent, medSpent, shots, casts, hits;
        public int qUses, wUses, eUses, rUses;
    }
    [Serializable] public class QuoteItem
    {
        public string uid, id;
        public int qty;
        public int gold;
    }
    [Serializable] public class Material
    {
        public string id;
        public int qty;
    }
    [Serializable] public class Quote
    {
        public string id, operation, reason;
        public int version, gold;
        public double expiresAt;
        public bool canCommit;
        public QuoteItem[] items;
        public Material[] materials;
    }
    [Serializable] public class Achievement
    {
        public string id, name;
        public int target, progress;
        public bool claimed;
    }
    [Serializable] public class Container
    {
        public string id, victim, kind,ownerGuid;
        public float x, z;
        public int positionTick;
        public Item[] items;
    }

    [Serializable] public class Raid
    {
        public string id, status,modeId;
        public Item[] equipment, bag;
        public Container[] containers;
        public MapBox[] mapBoxes;
        public GearUse[] gearUses;
        public BotState[] bots;
        public IceLocalRaidLedger.LootPlan lootPlan;
        public int localBudgetGold, localBudgetTradable, localBudgetSpent, lootConfigVersion;
        public int capacity;
        public int ammoSpent, medSpent, shots, casts, hits, kills, dropsMade;
        public double readyAt, evacAt;
        /// <summary>
        /// Makes a shallow clone in which only the bag is deep-copied, and a null bag becomes an
        /// empty array. Equipment, containers, bots and the other arrays stay shared with the
        /// source raid, so changes to them still reach the live state.
        /// </summary>
        internal Raid PresentationCopy()
        {
            Raid raid=(Raid)MemberwiseClone();
            raid.bag=(bag??new Item[0]).Select(v=>v.PresentationCopy()).ToArray();
            return raid;
        }
    }
    [Serializable] public class History
    {
        public string id, outcome,modeId;
        public double finished;
        public int cash, ammoSpent, medSpent, kills,experience;
        public IceMatchmaking.Reward reward;
        public IceMatchmaking.CombatStats stats;
        public Item[] returned, lost;
    }
    [Serializable] public class Preparation
    {
        public string id;
        public GearPick[] equipment;
        public SupplyPick[] supplies;
        public bool borrowAmmo;
        public double expiresAt;
    }
    [Serializable] public class State
    {
        public Preparation preparation;
        public Quote quote;
        public int version, gold, level;
        public Definition[] catalog;
        public Item[] inventory, buffer;
        public Raid raid;
        public History[] history;
        public Achievement[] achievements;
    }
    [Serializable] private class Reply
    {
        public bool ok;
        public int code;
        public string message, extraction, profile, username, machineCode, errorCode;
    }
    [Serializable] public class GearPick
    {
        public string slot, uid;
        public bool loan;
    }
    [Serializable] public class SupplyPick
    {
        public string uid;
        public int count;
    }
    /// <summary>
    /// One request shape serves every server action. action names the operation, and any field an
    /// action does not use keeps its default; the sell request, for example, sets only action,
    /// itemUid and count.
    /// </summary>
    [Serializable] public class Request
    {
        public string action, itemId, itemUid, raidId, victim, kind, containerId, outcome, achievementId;
        public string preparationId, operation, scope, quoteId;
        public string botGuid, killerGuid;
        public string[] itemUids;
        public int intentInputId;
        public int count, ammoSpent, medSpent, shots, casts, hits;
        public bool borrowAmmo, locked;
        public GearPick[] equipment;
        public SupplyPick[] supplies;
        public GearUse[] gearUses;
        public BotUsage[] bots;
        public MapBox[] mapBoxes;
        public IceMatchmaking.CombatStats combatStats;
    }
    /// <summary>
    /// An entry in the commands queue. Besides the request it carries the user, an owner and
    /// generation number, a retry count, and separate done and always callbacks.
    /// </summary>
    private class Command
    {
        public Func<Request> build;
        public Func<string> send;
        public string payload, key, user;
        public Action done, always;
        public bool profile, quiet, world, local;
        public int owner, generation;
        public int retries;
        public InventoryRead inventoryRead;
    }
    private class Drop
    {
        public string victim, kind, killer;
        public Vector3 point;
        public GameObject marker;
    }
    /// <summary>
    /// Pairs one item with the Text and Button widgets that show it in the loot list.
    /// </summary>
    private sealed class LootRow
    {
        public Item item;
        public bool equipped;
        public bool pickup;
        public Text title, detail, actionLabel;
        public Button action;
    }
    [Serializable]
    public sealed class DropMarkerInspection
    {
        public string victim, kind, originalResource;
        public Vector3 point, renderPoint, boundsMin, boundsMax;
        public bool available, active, hasRenderer, hasSprite, hasOriginalModel, rendererVisible;
    }

    // Quote and commit the current immutable stack; the server still owns all prices and inventory writes.
    public bool BeginAutomationSale(string uid, int count)
    {
        // Each check here returns false before any field is changed. The sale needs an automation
        // session, no busy command, the screen open on page 2, a positive count, and a uid that
        // CanSellOwnedItem accepts.
        if (!IceAuthorizedAutomation.HasSession || Busy || !open || page != 2 || count <= 0 || !CanSellOwnedItem(uid)) return false;
        Item item = data.inventory.FirstOrDefault(v => v.uid == uid);
        // Rejects a count larger than the stack, such as 5 against a qty of 3.
        if (item == null || count > item.qty) return false;
        // The uid and count are set only for the duration of the Click call and are reset straight
        // after it. Only a sale screen opened during that call therefore treats this stack as
        // automatic. Clearing confirmedAutomationSale drops any request parked by an earlier
        // modal.
        automationSaleUid = uid;automationSaleCount = count;confirmedAutomationSale = null;
        bool clicked = Click("Sell_" + uid);
        automationSaleUid = "";automationSaleCount = 0;
        // Succeeds only when the click was handled and a quote screen is still open. The confirmed
        // request is handed over later through TakeAutomationSale.
        return clicked && quoteScreen != null;
    }
    private void ShowOwnedSale(string uid, int requestedCount)
    {
        if (Busy || !CanSellOwnedItem(uid)) return;
        // A planner-selected sale keeps its exact budgeted stack size; manual clicks keep the requested count.
        bool automatic = automationSaleUid == uid && IceAuthorizedAutomation.HasSession;
        // automatic and count are fixed here and captured by the confirm handler. The reset in
        // BeginAutomationSale after its click therefore does not change what a later confirm
        // sends.
        int count = automatic ? automationSaleCount : requestedCount;
        Item owned = data.inventory.FirstOrDefault(v => v.uid == uid);
        // Checks again against the live inventory. If the stack is gone, or the count is zero or
        // larger than the stack, no modal is shown.
        if (owned == null || count <= 0 || count > owned.qty) return;
        Definition def = Def(owned.id);
        // Only one sale modal exists at a time; any existing one is released before the new one is
        // stored in quoteScreen.
        if (quoteScreen != null) ReleaseUi(quoteScreen);
        quoteScreen = Box("ItemSaleBackdrop", canvasRoot.transform, 0, 0, 1600, 1000, "Common", "di3");
        quoteScreen.GetComponent<Image>().color = new Color(.02f, .04f, .08f, .94f);
        GameObject confirm = Box("ItemSaleConfirmation", quoteScreen.transform, 350, 230, 900, 520, "Common", "di3");
        Label(confirm.transform, IceLocalization.T("确认出售报价"), 40, 28, 820, 60, 31, new Color(1, .85f, .42f));
        Icon(confirm.transform, owned.id, 70, 130, 110);
        Label(confirm.transform, IceLocalization.T(def.name) + " ×" + count, 215, 125, 620, 65, 28);
        // The price is widened to long before multiplying, so a large price times a large count
        // does not overflow int; for example, 50000 × 50000 gives 2,500,000,000.
        Label(confirm.transform, IceLocalization.T("将获得 ") + ((long)def.sell * count) + IceLocalization.T(" 金币"), 215, 205, 620, 65, 27);
        Label(confirm.transform, IceLocalization.T("锁定物与备战装备受保护；服务器会在确认时再次核对。"), 40, 305, 820, 80, 22);
        Btn("CancelItemSale", confirm.transform, IceLocalization.T("取消"), 40, 425, 370, 55, CancelAutomationSale);
        Button commitButton = Btn("ConfirmItemSale", confirm.transform, IceLocalization.T("确认") + IceLocalization.T("出售"), 490, 425, 370, 55, () =>
        {
            // The checks run again on press, because the inventory or the busy state can change
            // between opening the modal and confirming.
            if (Busy || !CanSellOwnedItem(uid)) return;
            Item v = data.inventory.FirstOrDefault(e => e.uid == uid);
            if (v == null || count > v.qty) return;
            // The request carries the count that was fixed when the modal opened.
            Request sellRequest = new Request { action = "sell", itemUid = uid, count = count };
            if (automatic)
            {
                // A second press after a request is parked, or a press after the session ends,
                // does nothing. At most one confirmed sale therefore waits for TakeAutomationSale.
                if (confirmedAutomationSale != null || !IceAuthorizedAutomation.HasSession) return;
                confirmedAutomationSale = sellRequest;
                Button modalButton;
                // The button is looked up by its registered name. If no button is registered under
                // that name, nothing is disabled.
                if (buttons.TryGetValue("ConfirmItemSale", out modalButton))
                {
                    EnableButton(modalButton, false);
                }
            }
            else
            {
                // A manual confirm clears any automation marker and closes the modal before
                // queuing. The success callback prunes the plan and shows a notice.
                CancelAutomationSale();
                Enqueue(
                    sellRequest,
                    delegate { PrunePlan(); Tell(IceLocalization.T("出售成功。")); },
                    true);
            }
        }, true);
        // The confirm button starts disabled while another command is busy.
        EnableButton(commitButton, !Busy);
    }
    public Request TakeAutomationSale()
    {
        // Hands over the parked request only once. The field is cleared, so the next call returns
        // null until another automatic confirm stores a request.
        Request request = confirmedAutomationSale;
        confirmedAutomationSale = null;
        return request;
    }
    public void CancelAutomationSale()
    {
        // Also works when no modal is open; quoteScreen is released only if one exists.
        confirmedAutomationSale = null;automationSaleUid = "";automationSaleCount = 0;
        if (quoteScreen != null) ReleaseUi(quoteScreen);
        quoteScreen = null;
    }
    public void FinishAutomationSale(bool confirmed)
    {
        // The modal and the markers are cleared in both cases. Only a confirmed sale prunes the
        // plan and shows the success notice, and the screen is redrawn whenever it is still open.
        CancelAutomationSale();
        if (confirmed)
        {
            PrunePlan();
            Tell(IceLocalization.T("出售成功。"));
        }
        if (open) DrawScreen();
    }
}

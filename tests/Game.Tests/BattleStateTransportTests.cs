// G16: a msg_battle_state with units, effects and items travels the party snapshot's path
// (IcePartyWorld.CaptureForRoom / DecodeTransport): protobuf-net bytes, base64, a JsonUtility frame, and back.
using System;
using System.IO;
using System.Linq;
using ProtoBuf;
using protocol.game;
using UnityEngine;
using Xunit;

public class BattleStateTransportTests
{
    // The frame fields DecodeTransport reads (IcePartyWorld.Frame).
    [Serializable]
    public sealed class Frame { public int version = 1; public string battle; public bool ended; }

    static msg_battle_unit Unit(ulong guid, int role, int x, int y, int hp)
    {
        var u = new msg_battle_unit { guid = guid, role_id = role, x = x, y = y, hp = hp, r = 90 };
        u.buffs.Add(7); u.buffs_time.Add(120);
        u.save_re_id.Add(100101); u.save_re_zhen.Add(33);
        return u;
    }

    static string Capture(msg_battle_state state)
    {
        string encoded;
        using (var ms = new MemoryStream()) { Serializer.Serialize(ms, state); encoded = Convert.ToBase64String(ms.ToArray()); }
        return JsonUtility.ToJson(new Frame { battle = encoded, ended = false });
    }

    static msg_battle_state Decode(string json)
    {
        Frame frame = JsonUtility.FromJson<Frame>(json);
        Assert.Equal(1, frame.version);
        using (var ms = new MemoryStream(Convert.FromBase64String(frame.battle))) return Serializer.Deserialize<msg_battle_state>(ms);
    }

    [Fact]
    public void SnapshotWithUnitsEffectsAndItemsRoundTrips()
    {
        var state = new msg_battle_state { zhen = 412, tid = 9, init_item = true };
        state.players.Add(new msg_battle_player { unit = Unit(1001, 3003, 125000, -40000, 870), camp = 1, avatar = 5, cup = 1200, skill_id = 100101, skill_level = 2 });
        state.monsters.Add(new msg_battle_monster { unit = Unit(2001, 5001, 9000, 9000, 0), birth_x = 8000, birth_y = 8100, attack_guid = "1001" });
        state.boss.Add(new msg_battle_boss { unit = Unit(3001, 6001, 0, 0, 50000), attack_state = 2, attackZhen = 400 });
        var effect = new msg_battle_effect { tid = 77, id = 3, x = 1500, y = -2500, sx = 1000, sy = -2000, xx = 2000, yy = -3000, r = 45, re_guid = "1001", camp = 1, time = 400, state = 1, len = 10000, follow_guid = "2001" };
        effect.hit_guids.Add("2001");
        state.effects.Add(effect);
        var itemBase = new msg_battle_item_base { tid = 501, id = 12, x = 3300, y = 4400, param = 3, zhen = 380 };
        state.items.Add(new msg_battle_item { item = itemBase, birth_pos = 2 });
        state.bases.Add(new msg_battle_item_base { tid = 502, id = 13, x = -10, y = 20 });

        var json = Capture(state);
        Assert.Contains("\"version\":1", json);
        var back = Decode(json);

        Assert.Equal(412, back.zhen); Assert.Equal(9, back.tid); Assert.True(back.init_item);
        var p = Assert.Single(back.players);
        Assert.Equal(1001UL, p.unit.guid); Assert.Equal(-40000, p.unit.y); Assert.Equal(870, p.unit.hp); Assert.Equal(2, p.skill_level);
        Assert.Equal(new[] { 7 }, p.unit.buffs.ToArray()); Assert.Equal(new[] { 120 }, p.unit.buffs_time.ToArray());
        Assert.Equal(new[] { 100101 }, p.unit.save_re_id.ToArray());
        var m = Assert.Single(back.monsters);
        Assert.Equal(0, m.unit.hp); Assert.Equal("1001", m.attack_guid); Assert.Equal(8100, m.birth_y);
        Assert.Equal(400, Assert.Single(back.boss).attackZhen);
        var e = Assert.Single(back.effects);
        Assert.Equal(77, e.tid); Assert.Equal(-3000, e.yy); Assert.Equal("2001", e.follow_guid); Assert.Equal(new[] { "2001" }, e.hit_guids.ToArray());
        var i = Assert.Single(back.items);
        Assert.Equal(501, i.item.tid); Assert.Equal(4400, i.item.y); Assert.Equal(2, i.birth_pos);
        Assert.Equal(-10, Assert.Single(back.bases).x);
    }

    // DecodeTransport leaves corrupt payloads to throw so Apply can record LastError.
    [Fact]
    public void CorruptOrIncompletePayloadsThrow()
    {
        var bad = JsonUtility.ToJson(new Frame { battle = Convert.ToBase64String(new byte[] { 0x0A, 0xFF, 0xFF, 0x01 }) });
        Assert.ThrowsAny<Exception>(() => Decode(bad));
        Assert.ThrowsAny<FormatException>(() => Decode(JsonUtility.ToJson(new Frame { battle = "not base64!" })));
    }
}

/*
 * A protobuf-net contract for a battle link: battle identity, type, team and member counts, zhen,
 * seed values, camp and an is_new value, all required, plus an optional msg_battle_state snapshot
 * and a list of msg_battle_op entries. The state and ops reuse the same contracts used by
 * cmsg_battle_state and msg_battle_op, so their encoding is shared.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"smsg_battle_link")]
  public class smsg_battle_link : IExtensible
  {
    private ulong _battle_guid;
    private int _type;
    private int _team_num;
    private int _member_num;
    private int _zhen;
    private int _seed;
    private int _seed_add;
    /// <summary>
    /// is_state is an int, not a bool, and it is left off the wire when 0.
    /// </summary>
    private int _is_state;
    /// <summary>
    /// There is no initializer and the default is DefaultValue(null): when tag 9 is absent the
    /// snapshot stays null, so code that reads state must handle null.
    /// </summary>
    private msg_battle_state _state;
    /// <summary>
    /// Never null; an empty ops list adds no bytes, and each op is one length-delimited tag-10
    /// entry that is appended during deserialization.
    /// </summary>
    private readonly List<msg_battle_op> _ops = new List<msg_battle_op>();
    private int _self_camp;
    private int _is_new;
    private IExtension extensionObject;

    #region constructor
    public smsg_battle_link() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"battle_guid", DataFormat = DataFormat.TwosComplement)]
    public ulong battle_guid
    {
      get { return _battle_guid; }
      set { _battle_guid = value; }
    }

    [ProtoMember(2, IsRequired = true, Name=@"type", DataFormat = DataFormat.TwosComplement)]
    public int type
    {
      get { return _type; }
      set { _type = value; }
    }

    [ProtoMember(3, IsRequired = true, Name=@"team_num", DataFormat = DataFormat.TwosComplement)]
    public int team_num
    {
      get { return _team_num; }
      set { _team_num = value; }
    }

    [ProtoMember(4, IsRequired = true, Name=@"member_num", DataFormat = DataFormat.TwosComplement)]
    public int member_num
    {
      get { return _member_num; }
      set { _member_num = value; }
    }

    [ProtoMember(5, IsRequired = true, Name=@"zhen", DataFormat = DataFormat.TwosComplement)]
    public int zhen
    {
      get { return _zhen; }
      set { _zhen = value; }
    }

    /// <summary>
    /// seed and seed_add are required signed ints, so they are always written, and a negative value
    /// takes ten bytes as a varint.
    /// </summary>
    [ProtoMember(6, IsRequired = true, Name=@"seed", DataFormat = DataFormat.TwosComplement)]
    public int seed
    {
      get { return _seed; }
      set { _seed = value; }
    }

    [ProtoMember(7, IsRequired = true, Name=@"seed_add", DataFormat = DataFormat.TwosComplement)]
    public int seed_add
    {
      get { return _seed_add; }
      set { _seed_add = value; }
    }

    [ProtoMember(8, IsRequired = false, Name=@"is_state", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int is_state
    {
      get { return _is_state; }
      set { _is_state = value; }
    }

    [ProtoMember(9, IsRequired = false, Name=@"state", DataFormat = DataFormat.Default), DefaultValue(null)]
    public msg_battle_state state
    {
      get { return _state; }
      set { _state = value; }
    }

    [ProtoMember(10, Name=@"ops", DataFormat = DataFormat.Default)]
    public List<msg_battle_op> ops
    {
      get { return _ops; }
    }

    /// <summary>
    /// Tags 11 and 12 are required even though they come after the optional tags 8 to 10, so
    /// protobuf-net still writes them when they are 0.
    /// </summary>
    [ProtoMember(11, IsRequired = true, Name=@"self_camp", DataFormat = DataFormat.TwosComplement)]
    public int self_camp
    {
      get { return _self_camp; }
      set { _self_camp = value; }
    }

    [ProtoMember(12, IsRequired = true, Name=@"is_new", DataFormat = DataFormat.TwosComplement)]
    public int is_new
    {
      get { return _is_new; }
      set { _is_new = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

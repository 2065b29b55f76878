/*
 * A protobuf-net contract for one entry of the effects list in msg_battle_state. Only tid is
 * required. Every other scalar is left off the wire when it equals its default (0 or ""), and it
 * keeps that default when absent on read, so a receiver cannot tell an explicit zero from a
 * missing field. hit_guids is a repeated string field that protobuf-net fills in place. Tags run
 * from 1 to 21 with 11 unused, and those numbers, not the order of declaration, decide
 * compatibility with other peers.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"msg_battle_effect")]
  public class msg_battle_effect : IExtensible
  {
    private int _tid;
    private int _re_tid;
    private int _id;
    private int _sx;
    private int _sy;
    private int _x;
    private int _y;
    private int _xx;
    private int _yy;
    private int _r;
    /// <summary>
    /// Initialized to "" so that an absent tag 12 reads back as an empty string rather than null,
    /// which matches the DefaultValue("") below.
    /// </summary>
    private string _re_guid = "";
    private int _re_ur;
    /// <summary>
    /// readonly and never replaced: deserialization appends into this list, so reading into an
    /// existing instance adds to whatever the list already holds.
    /// </summary>
    private readonly List<string> _hit_guids = new List<string>();
    private int _time;
    private int _dd_time;
    private int _state;
    private int _len;
    private int _pre_zhen;
    private int _camp;
    private string _follow_guid = "";
    private IExtension extensionObject;

    #region constructor
    public msg_battle_effect() {}
    #endregion
    #region given name 

    /// <summary>
    /// This is the only required field here, so it is written even when 0, while every other field
    /// is skipped when it equals its default.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"tid", DataFormat = DataFormat.TwosComplement)]
    public int tid
    {
      get { return _tid; }
      set { _tid = value; }
    }

    [ProtoMember(2, IsRequired = false, Name=@"re_tid", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int re_tid
    {
      get { return _re_tid; }
      set { _re_tid = value; }
    }

    [ProtoMember(3, IsRequired = false, Name=@"id", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int id
    {
      get { return _id; }
      set { _id = value; }
    }

    [ProtoMember(4, IsRequired = false, Name=@"sx", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int sx
    {
      get { return _sx; }
      set { _sx = value; }
    }

    [ProtoMember(5, IsRequired = false, Name=@"sy", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int sy
    {
      get { return _sy; }
      set { _sy = value; }
    }

    [ProtoMember(6, IsRequired = false, Name=@"x", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int x
    {
      get { return _x; }
      set { _x = value; }
    }

    [ProtoMember(7, IsRequired = false, Name=@"y", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int y
    {
      get { return _y; }
      set { _y = value; }
    }

    [ProtoMember(8, IsRequired = false, Name=@"xx", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int xx
    {
      get { return _xx; }
      set { _xx = value; }
    }

    [ProtoMember(9, IsRequired = false, Name=@"yy", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int yy
    {
      get { return _yy; }
      set { _yy = value; }
    }

    [ProtoMember(10, IsRequired = false, Name=@"r", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int r
    {
      get { return _r; }
      set { _r = value; }
    }

    /// <summary>
    /// The tags jump from 10 to 12; the wire tag is the field's identity, so renumbering any member
    /// breaks messages exchanged with peers that use the old numbers.
    /// </summary>
    [ProtoMember(12, IsRequired = false, Name=@"re_guid", DataFormat = DataFormat.Default), DefaultValue("")]
    public string re_guid
    {
      get { return _re_guid; }
      set { _re_guid = value; }
    }

    [ProtoMember(13, IsRequired = false, Name=@"re_ur", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int re_ur
    {
      get { return _re_ur; }
      set { _re_ur = value; }
    }

    /// <summary>
    /// There is no setter, so callers change the returned list in place. An empty list writes
    /// nothing, and receivers then see an empty list, never null. Each string is one repeated
    /// tag-14 entry.
    /// </summary>
    [ProtoMember(14, Name=@"hit_guids", DataFormat = DataFormat.Default)]
    public List<string> hit_guids
    {
      get { return _hit_guids; }
    }

    [ProtoMember(15, IsRequired = false, Name=@"time", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int time
    {
      get { return _time; }
      set { _time = value; }
    }

    [ProtoMember(16, IsRequired = false, Name=@"dd_time", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int dd_time
    {
      get { return _dd_time; }
      set { _dd_time = value; }
    }

    /// <summary>
    /// Here state is a plain int, unlike the msg_battle_state type used elsewhere in this
    /// namespace.
    /// </summary>
    [ProtoMember(17, IsRequired = false, Name=@"state", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int state
    {
      get { return _state; }
      set { _state = value; }
    }

    [ProtoMember(18, IsRequired = false, Name=@"len", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int len
    {
      get { return _len; }
      set { _len = value; }
    }

    [ProtoMember(19, IsRequired = false, Name=@"pre_zhen", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int pre_zhen
    {
      get { return _pre_zhen; }
      set { _pre_zhen = value; }
    }

    [ProtoMember(20, IsRequired = false, Name=@"camp", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int camp
    {
      get { return _camp; }
      set { _camp = value; }
    }

    /// <summary>
    /// Same "" convention as re_guid: an empty follow_guid is not serialized, and a missing one
    /// reads back as empty.
    /// </summary>
    [ProtoMember(21, IsRequired = false, Name=@"follow_guid", DataFormat = DataFormat.Default), DefaultValue("")]
    public string follow_guid
    {
      get { return _follow_guid; }
      set { _follow_guid = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

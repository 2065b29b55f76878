/*
 * A protobuf-net contract for one operation, with an optional zhen, a required opcode and guid,
 * and two repeated parameter lists, one of ints and one of strings. smsg_battle_link carries a
 * list of these in its ops field.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"msg_battle_op")]
  public class msg_battle_op : IExtensible
  {
    private int _zhen;
    private int _opcode;
    private ulong _guid;
    private readonly List<int> _param_ints = new List<int>();
    private readonly List<string> _param_strings = new List<string>();
    private IExtension extensionObject;

    #region constructor
    public msg_battle_op() {}
    #endregion
    #region given name 

    /// <summary>
    /// Optional here, so a zhen of 0 is left off the wire and reads back as 0.
    /// </summary>
    [ProtoMember(1, IsRequired = false, Name=@"zhen", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int zhen
    {
      get { return _zhen; }
      set { _zhen = value; }
    }

    [ProtoMember(2, IsRequired = true, Name=@"opcode", DataFormat = DataFormat.TwosComplement)]
    public int opcode
    {
      get { return _opcode; }
      set { _opcode = value; }
    }

    [ProtoMember(3, IsRequired = true, Name=@"guid", DataFormat = DataFormat.TwosComplement)]
    public ulong guid
    {
      get { return _guid; }
      set { _guid = value; }
    }

    /// <summary>
    /// Repeated and not packed, so each int is written with its own tag 4; deserializing appends to
    /// the existing list rather than replacing it.
    /// </summary>
    [ProtoMember(4, Name=@"param_ints", DataFormat = DataFormat.TwosComplement)]
    public List<int> param_ints
    {
      get { return _param_ints; }
    }

    [ProtoMember(5, Name=@"param_strings", DataFormat = DataFormat.Default)]
    public List<string> param_strings
    {
      get { return _param_strings; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

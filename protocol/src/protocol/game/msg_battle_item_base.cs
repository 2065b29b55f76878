/*
 * A protobuf-net contract of six 32-bit ints, of which only tid is required. It appears both on
 * its own in the bases list of msg_battle_state and wrapped by msg_battle_item, so any change to
 * its tags affects both paths.
 */
using ProtoBuf;
using System;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"msg_battle_item_base")]
  public class msg_battle_item_base : IExtensible
  {
    private int _tid;
    private int _id;
    private int _x;
    private int _y;
    private int _param;
    private int _zhen;
    private IExtension extensionObject;

    #region constructor
    public msg_battle_item_base() {}
    #endregion
    #region given name 

    /// <summary>
    /// Required, so it is written even when 0; the other five fields are left out whenever they are
    /// 0.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"tid", DataFormat = DataFormat.TwosComplement)]
    public int tid
    {
      get { return _tid; }
      set { _tid = value; }
    }

    [ProtoMember(2, IsRequired = false, Name=@"id", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int id
    {
      get { return _id; }
      set { _id = value; }
    }

    /// <summary>
    /// x and y are signed ints encoded as standard varints, so a negative coordinate such as -5
    /// costs ten bytes while 5 costs one.
    /// </summary>
    [ProtoMember(3, IsRequired = false, Name=@"x", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int x
    {
      get { return _x; }
      set { _x = value; }
    }

    [ProtoMember(4, IsRequired = false, Name=@"y", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int y
    {
      get { return _y; }
      set { _y = value; }
    }

    [ProtoMember(5, IsRequired = false, Name=@"param", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int param
    {
      get { return _param; }
      set { _param = value; }
    }

    /// <summary>
    /// This zhen is optional, unlike the required zhen in msg_battle_code and msg_battle_state.
    /// </summary>
    [ProtoMember(6, IsRequired = false, Name=@"zhen", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int zhen
    {
      get { return _zhen; }
      set { _zhen = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

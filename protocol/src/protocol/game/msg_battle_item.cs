/*
 * A protobuf-net contract wrapping a required msg_battle_item_base, nested as a sub-message,
 * together with an optional birth_pos.
 */
using ProtoBuf;
using System;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"msg_battle_item")]
  public class msg_battle_item : IExtensible
  {
    private msg_battle_item_base _item;
    private int _birth_pos;
    private IExtension extensionObject;

    #region constructor
    public msg_battle_item() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"item", DataFormat = DataFormat.Default)]
    public msg_battle_item_base item
    {
      get { return _item; }
      set { _item = value; }
    }

    /// <summary>
    /// Optional with default 0: a birth_pos of 0 is not written, and an absent tag 2 reads back as
    /// 0, so a 0 cannot be told apart from a missing value.
    /// </summary>
    [ProtoMember(2, IsRequired = false, Name=@"birth_pos", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
    public int birth_pos
    {
      get { return _birth_pos; }
      set { _birth_pos = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

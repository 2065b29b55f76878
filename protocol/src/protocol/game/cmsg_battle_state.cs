/*
 * A protobuf-net contract pairing a required guid with a nested msg_battle_state snapshot, which
 * is written as a length-delimited sub-message under tag 2.
 */
using ProtoBuf;
using System;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"cmsg_battle_state")]
  public class cmsg_battle_state : IExtensible
  {
    private ulong _guid;
    private msg_battle_state _state;
    private IExtension extensionObject;

    #region constructor
    public cmsg_battle_state() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"guid", DataFormat = DataFormat.TwosComplement)]
    public ulong guid
    {
      get { return _guid; }
      set { _guid = value; }
    }

    /// <summary>
    /// Required but starts as null; the whole nested snapshot, including every list inside
    /// msg_battle_state, is written inside this one field.
    /// </summary>
    [ProtoMember(2, IsRequired = true, Name=@"state", DataFormat = DataFormat.Default)]
    public msg_battle_state state
    {
      get { return _state; }
      set { _state = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

/*
 * A protobuf-net contract holding a single required target_guid.
 */
using ProtoBuf;
using System;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"cmsg_player_look")]
  public class cmsg_player_look : IExtensible
  {
    private ulong _target_guid;
    private IExtension extensionObject;

    #region constructor
    public cmsg_player_look() {}
    #endregion
    #region given name 

    /// <summary>
    /// Required, so the guid is written even when it is 0; TwosComplement on a ulong gives the
    /// plain unsigned varint, so for example 300 encodes in two bytes.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"target_guid", DataFormat = DataFormat.TwosComplement)]
    public ulong target_guid
    {
      get { return _target_guid; }
      set { _target_guid = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

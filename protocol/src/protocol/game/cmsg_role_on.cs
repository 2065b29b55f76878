/*
 * A protobuf-net contract holding a single required role_guid under tag 1.
 */
using ProtoBuf;
using System;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"cmsg_role_on")]
  public class cmsg_role_on : IExtensible
  {
    private ulong _role_guid;
    private IExtension extensionObject;

    #region constructor
    public cmsg_role_on() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"role_guid", DataFormat = DataFormat.TwosComplement)]
    public ulong role_guid
    {
      get { return _role_guid; }
      set { _role_guid = value; }
    }
    #endregion
    #region IExtensible
    /// <summary>
    /// protobuf-net keeps fields with unknown tags in extensionObject, which it creates only when
    /// createIfMissing is true, so those fields are written out again if this instance is
    /// serialized.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

/*
 * A protobuf-net contract pairing a required 64-bit guid with a required string code; instances
 * only hold data, with no behavior beyond get and set.
 */
using ProtoBuf;
using System;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"cmsg_battle_link")]
  public class cmsg_battle_link : IExtensible
  {
    private ulong _guid;
    private string _code;
    private IExtension extensionObject;

    #region constructor
    public cmsg_battle_link() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"guid", DataFormat = DataFormat.TwosComplement)]
    public ulong guid
    {
      get { return _guid; }
      set { _guid = value; }
    }

    /// <summary>
    /// code has no "" initializer, unlike the optional strings in other messages here, so a new
    /// instance holds null until assigned.
    /// </summary>
    [ProtoMember(2, IsRequired = true, Name=@"code", DataFormat = DataFormat.Default)]
    public string code
    {
      get { return _code; }
      set { _code = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

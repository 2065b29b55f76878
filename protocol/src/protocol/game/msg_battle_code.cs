/*
 * A protobuf-net contract with two required 32-bit ints, zhen and code.
 */
using ProtoBuf;
using System;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"msg_battle_code")]
  public class msg_battle_code : IExtensible
  {
    private int _zhen;
    private int _code;
    private IExtension extensionObject;

    #region constructor
    public msg_battle_code() {}
    #endregion
    #region given name 

    /// <summary>
    /// TwosComplement encodes an int as a standard varint: small non-negative values take one byte,
    /// but any negative value, such as -1, takes ten bytes on the wire.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"zhen", DataFormat = DataFormat.TwosComplement)]
    public int zhen
    {
      get { return _zhen; }
      set { _zhen = value; }
    }

    [ProtoMember(2, IsRequired = true, Name=@"code", DataFormat = DataFormat.TwosComplement)]
    public int code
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

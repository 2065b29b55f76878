/*
 * A protobuf-net contract carrying one required int, post_num, under tag 1.
 */
using ProtoBuf;
using System;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"smsg_post_num")]
  public class smsg_post_num : IExtensible
  {
    private int _post_num;
    private IExtension extensionObject;

    #region constructor
    public smsg_post_num() {}
    #endregion
    #region given name 

    /// <summary>
    /// Same tag and type as post_num in smsg_login_player; because it is required, it is sent even
    /// when 0, and values from 0 to 127 take one value byte.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"post_num", DataFormat = DataFormat.TwosComplement)]
    public int post_num
    {
      get { return _post_num; }
      set { _post_num = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}

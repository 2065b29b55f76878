/*
 * Loads a game's Lua scripts from one signed, AES-encrypted package and serves them by name. The
 * IceLuaPackage constructor checks the layout, verifies an RSA SHA-256 signature over the header
 * and ciphertext, decrypts, and indexes the entries. After that the entries are only read.
 * IceProtectedLua keeps a single lazily built package and maps either module names or absolute
 * paths under IceLocalLua onto entry names. Every name passes SafeName both when it is stored and
 * when it is looked up.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

[assembly: System.Reflection.AssemblyVersion("2.0.0.668")]
[assembly: System.Reflection.AssemblyFileVersion("2.0.0.668")]

public sealed class IceLuaPackage
{
    private readonly System.Collections.Generic.Dictionary<string, byte[]> files = new System.Collections.Generic.Dictionary<string, byte[]>(System.StringComparer.OrdinalIgnoreCase);
    private static readonly byte[] Magic = System.Text.Encoding.ASCII.GetBytes("ICECLASH-LUA-01\n");
    public const int MaximumPackageBytes = 33554432;
    public int Count { get { return files.Count; } }

    /// <summary>
    /// Layout is magic, 16-byte IV, int32 ciphertext length, ciphertext, int32 signature length,
    /// signature, and nothing after. Each failure throws; there is no partial result. The signature
    /// is checked before any decryption happens.
    /// </summary>
    public IceLuaPackage(byte[] package, byte[] contentKey, string publicKey)
    {
        // The 16-byte magic plus 32 makes 48 the smallest length that can pass this check; the
        // later reads enforce the real minimum.
        if (package==null || package.Length>MaximumPackageBytes || package.Length<Magic.Length+32 || contentKey==null || contentKey.Length!=32) throw new System.IO.InvalidDataException("Lua package format is invalid.");
        byte[] iv,encrypted,signature; int signedLength;
        using (var stream=new System.IO.MemoryStream(package,false)) using (var reader=new System.IO.BinaryReader(stream)) {
            var magic=Exact(reader,Magic.Length); for(int i=0;i<Magic.Length;i++) if(magic[i]!=Magic[i]) throw new System.IO.InvalidDataException("Lua package version is invalid.");
            iv=Exact(reader,16); encrypted=Exact(reader,reader.ReadInt32()); if(encrypted.Length==0 || encrypted.Length%16!=0) throw new System.IO.InvalidDataException("Lua ciphertext length is invalid.");
            // The signature covers only the bytes before its own length prefix. With 16 magic, 16
            // IV, 4 length and 32 ciphertext bytes, signedLength is 68.
            signedLength=(int)stream.Position; int signatureLength=reader.ReadInt32(); if(signatureLength<256 || signatureLength>512) throw new System.IO.InvalidDataException("Lua signature length is invalid."); signature=Exact(reader,signatureLength);
            if(stream.Position!=stream.Length) throw new System.IO.InvalidDataException("Unexpected Lua package suffix.");
        }
        using(var rsa=new System.Security.Cryptography.RSACryptoServiceProvider()) using(var sha=System.Security.Cryptography.SHA256.Create()){ rsa.PersistKeyInCsp=false; rsa.FromXmlString(publicKey); if(!rsa.VerifyHash(sha.ComputeHash(package,0,signedLength),System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA256"),signature)) throw new System.Security.Cryptography.CryptographicException("Lua package signature verification failed."); }
        byte[] plaintext;
        // A wrong key or corrupted padding makes TransformFinalBlock throw CryptographicException.
        using(var aes=System.Security.Cryptography.Aes.Create()){ aes.Key=contentKey; aes.IV=iv; aes.Mode=System.Security.Cryptography.CipherMode.CBC; aes.Padding=System.Security.Cryptography.PaddingMode.PKCS7; using(var decryptor=aes.CreateDecryptor()) plaintext=decryptor.TransformFinalBlock(encrypted,0,encrypted.Length); }
        try{
            // The UTF-8 encoding throws on invalid bytes, so a malformed name is rejected instead
            // of being silently replaced.
            using(var stream=new System.IO.MemoryStream(plaintext,false)) using(var reader=new System.IO.BinaryReader(stream,new System.Text.UTF8Encoding(false,true))){
                int count=reader.ReadInt32(); if(count<1 || count>4096) throw new System.IO.InvalidDataException("Lua entry count is invalid.");
                var names=new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                // Names must start with Game/ or ToLua/, compared case-sensitively, but duplicates
                // are caught case-insensitively. So Game/A.lua and Game/a.lua together are
                // rejected.
                for(int index=0;index<count;index++){ int n=reader.ReadInt32(); if(n<1 || n>960) throw new System.IO.InvalidDataException("Lua entry name length is invalid."); string name=new System.Text.UTF8Encoding(false,true).GetString(Exact(reader,n)); if(!SafeName(name) || (!name.StartsWith("Game/",System.StringComparison.Ordinal) && !name.StartsWith("ToLua/",System.StringComparison.Ordinal)) || !names.Add(name)) throw new System.IO.InvalidDataException("Lua entry name is unsafe or duplicated."); int length=reader.ReadInt32(); if(length<1 || length>4194304) throw new System.IO.InvalidDataException("Lua entry length is invalid."); files.Add(name,Exact(reader,length)); }
                // Trailing plaintext bytes, or a missing entry point for either tree, reject the
                // whole package.
                if(stream.Position!=stream.Length || !files.ContainsKey("Game/Main.lua") || !files.ContainsKey("ToLua/tolua.lua")) throw new System.IO.InvalidDataException("Lua package inventory is incomplete.");
            }
        } finally { System.Array.Clear(plaintext,0,plaintext.Length); }
    }

    /// <summary>
    /// The guard also catches negative lengths read from the stream. A short read means truncation
    /// and throws instead of returning fewer bytes.
    /// </summary>
    private static byte[] Exact(System.IO.BinaryReader reader,int count){ if(count<0 || count>MaximumPackageBytes) throw new System.IO.InvalidDataException("Lua package length is invalid."); var data=reader.ReadBytes(count); if(data.Length!=count) throw new System.IO.InvalidDataException("Lua package is incomplete."); return data; }
    /// <summary>
    /// Every slash-separated segment must be non-empty and not end in a space or dot, so
    /// Game//a.lua, Game/../a.lua and Game/x./a.lua all fail.
    /// </summary>
    public static bool SafeName(string name){ if(string.IsNullOrEmpty(name) || name.Length>240 || name.IndexOf('\\')>=0 || name.IndexOf(':')>=0 || name.StartsWith("/") || !name.EndsWith(".lua",System.StringComparison.OrdinalIgnoreCase)) return false; foreach(var part in name.Split('/')) if(part.Length==0 || part=="." || part==".." || part.EndsWith(" ") || part.EndsWith(".")) return false; return true; }
    /// <summary>
    /// Returns a clone so callers cannot alter stored bytes. It returns null for an unsafe or
    /// absent name.
    /// </summary>
    public byte[] ReadEntry(string name){ byte[] data; return SafeName(name) && files.TryGetValue(name,out data)?(byte[])data.Clone():null; }
    /// <summary>
    /// The .lua suffix is added when missing, and Game wins over ToLua. For example, util becomes
    /// util.lua, which tries Game/util.lua and then ToLua/util.lua.
    /// </summary>
    public byte[] ReadModule(string name){
        if(string.IsNullOrEmpty(name) || name.IndexOf('\\')>=0 || name.IndexOf(':')>=0 || name.StartsWith("/")) return null;
        if(!name.EndsWith(".lua",System.StringComparison.OrdinalIgnoreCase)) name+=".lua";
        if(!SafeName(name)) return null;
        return ReadEntry("Game/"+name) ?? ReadEntry("ToLua/"+name);
    }
}

public static class IceProtectedLua
{
    private static IceLuaPackage package;
    /// <summary>
    /// Runs once per process; later calls return at once. The file size is checked before
    /// ReadAllBytes so an oversized file is never loaded.
    /// </summary>
    public static void Initialize(){ if(package!=null) return; string path=Path.Combine(UnityEngine.Application.streamingAssetsPath,"ice-lua.pack"); var info=new FileInfo(path); if(!info.Exists || info.Length>IceLuaPackage.MaximumPackageBytes) throw new InvalidDataException("Protected game scripts are missing or damaged. Repair the game installation."); package=new IceLuaPackage(File.ReadAllBytes(path),Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA="),"<RSAKeyValue><Modulus>pMhEj6dhUekHbTFwnFVkX/mFpopBieogZ4cZBHA5yNkTbj4YJ1/B2WtEaDrz6LDTsaxCp+MPUdvtVabKWJo7GdqkoaTYAxRjFZ1pE1DhgpagIeyLVgVLZqDMCY2mgCxa3bjiPyeg7D4xY38CsckP7nGSCUAB8rWUVKXYSXD48oufefaj4YER0wE5hkbRpg2UH4bcYb39y2W07ws5iEJg/B1peJK9T58hUrH7uPMqMGgzcGhxK1u4O9RQGNjK2r5cHYARWw4ofRdVj7pmpG1XPgz2HNrfIAXZhmW+rjSi0b1Nppv1FMqhbGDrICEmVsGmoatJpNfnIe2PCvdwLrxMJwyz5tWzI0ifuHUEfByOHBSMWX7M0OZ6i0Bd6HJEYmzJQ7T2LmjEZiCE31Xw5FilMQpnGQ//Shw66Y1qEHC99QvunWC4NNIkCU9WdmCBO98ljnrNBHexm4I4ELT0PTg2MMfUu54q6R2EhoA7QGbRrmL1T7XW+LWpUctQ1SMgnNiT</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"); }
    public static byte[] Read(string name){
        Initialize();
        // A rooted path is accepted only under streamingAssets/IceLocalLua/, and its remainder is
        // used as the full entry name. For example, .../IceLocalLua/Game/Main resolves to
        // Game/Main.lua.
        if(Path.IsPathRooted(name)) {
            string full=Path.GetFullPath(name).Replace('\\','/');
            // The trailing slash stops a sibling such as IceLocalLuaX from matching the prefix.
            string local=Path.GetFullPath(Path.Combine(UnityEngine.Application.streamingAssetsPath,"IceLocalLua")).Replace('\\','/') + "/";
            if(!full.StartsWith(local,System.StringComparison.OrdinalIgnoreCase)) return null;
            string relative=full.Substring(local.Length);
            if(!relative.EndsWith(".lua",System.StringComparison.OrdinalIgnoreCase)) relative+=".lua";
            return package.ReadEntry(relative);
        }
        return package.ReadModule(name);
    }
}

/*
 * Gives the machine a stable hashed identifier and keeps per-key secrets in encrypted files. The
 * identifier is derived from a registry value when one can be read, otherwise from a random ID
 * kept in a file under DirectoryPath, and it is cached for later calls. Save, Read and Forget map
 * each key to a hashed file name, and Protect encrypts or decrypts the contents through the
 * Windows data protection API. A direct registry helper also feeds a firmware check for virtual
 * machine markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace RalriZo.Security
{
    public static class DeviceIdentity
    {
        /// <summary>
        /// Matches the native data blob layout: a byte count followed by a pointer to the bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Blob
        {
            public int length;
            public IntPtr data;
        }

        [DllImport("crypt32.dll", EntryPoint = "CryptProtectData", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CryptProtectData(
            ref Blob input, string description, IntPtr entropy, IntPtr reserved, IntPtr prompt, int flags, out Blob output);

        [DllImport("crypt32.dll", EntryPoint = "CryptUnprotectData", SetLastError = true)]
        private static extern bool CryptUnprotectData(
            ref Blob input, IntPtr description, IntPtr entropy, IntPtr reserved, IntPtr prompt, int flags, out Blob output);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree")]
        private static extern IntPtr LocalFree(IntPtr pointer);

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr key, string sub, int options, int rights, out IntPtr result);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(IntPtr key, string name, IntPtr reserved, out int kind, byte[] bytes, ref int size);

        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKey(IntPtr key);

        /// <summary>
        /// Returns an empty string when the key cannot be opened, the query fails, or the stored
        /// type is not 1 or 2, so callers only ever test for emptiness.
        /// </summary>
        private static string RegistryValue(string path, string name)
        {
            const int rights = 0x20119;
            if (RegOpenKeyEx(new IntPtr(unchecked((int)0x80000002)), path, 0, rights, out var implementation) != 0) return "";
            try
            {
                int kind;
                // size starts as the buffer capacity and is overwritten with the bytes actually
                // written, so values larger than 4096 bytes make the query fail and yield an empty
                // string.
                int size = 4096;
                var bytes = new byte[size];
                if (RegQueryValueEx(implementation, name, IntPtr.Zero, out kind, bytes, ref size) != 0 || kind != 1 && kind != 2) return "";
                // The data is decoded as UTF-16, and trailing terminator characters are removed.
                return Encoding.Unicode.GetString(bytes, 0, size).TrimEnd('\0');
            }
            finally
            {
                RegCloseKey(implementation);
            }
        }

        private static string identity;

        /// <summary>
        /// Produces 64 lowercase hex characters: the 32 digest bytes become "AB-CD-…", the dashes
        /// are dropped and the text is lowercased.
        /// </summary>
        public static string Hash(string value)
        {
            using var sha = SHA256.Create();
            var data = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Rewrites only an exact https URL for that host on the default port with root path, no
        /// user info, query or fragment, and no surrounding whitespace, into a fixed origin. Any
        /// other input, including null, comes back unchanged.
        /// </summary>
        public static string ServiceStorageOrigin(string service)
        {
            if (!string.IsNullOrEmpty(service) && string.Equals(service, service.Trim(), StringComparison.Ordinal) &&
                Uri.TryCreate(service, UriKind.Absolute, out var uri) && uri.Scheme == "https" && uri.Port == 443 &&
                string.Equals(uri.Host, "service.example", StringComparison.OrdinalIgnoreCase) && uri.AbsolutePath == "/" &&
                string.IsNullOrEmpty(uri.UserInfo) && string.IsNullOrEmpty(uri.Query) && string.IsNullOrEmpty(uri.Fragment))
                return "https://203.0.113.10:18443";
            return service;
        }

        public static string Id
        {
            get
            {
                // The first computed value is reused for the rest of the process.
                if (identity != null) return identity;
                var seed = "";
                try { seed = RegistryValue(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid"); }
                catch {}
                if (string.IsNullOrWhiteSpace(seed))
                {
                    Directory.CreateDirectory(DirectoryPath);
                    var path = Path.Combine(DirectoryPath, "device.id");
                    // CreateNew fails with an IOException if another process created the file
                    // first; that is swallowed, and the file is read either way.
                    if (!File.Exists(path))
                    {
                        try { using (var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read)) { var value = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N")); stream.Write(value, 0, value.Length); } }
                        catch (IOException) {}
                    }
                    seed = File.ReadAllText(path);
                }
                // Trimming and lowercasing make "ABC\n" and "abc" give the same identifier.
                identity = Hash("ICE-CLASH-device-v1:" + seed.Trim().ToLowerInvariant());
                return identity;
            }
        }

        public static string MutexName
        {
            get { return "Global\\IceClash.Game." + Id; }
        }

        /// <summary>
        /// Copies value into unmanaged memory, runs the protect or unprotect call chosen by
        /// decrypt, and returns a managed copy of the output. The input copy is zeroed before it is
        /// freed. The output is released with LocalFree, and only if the call produced one.
        /// </summary>
        public static byte[] Protect(byte[] value, bool decrypt = false)
        {
            var input = new Blob { length = value.Length, data = Marshal.AllocHGlobal(value.Length) };
            Blob output = new();
            try
            {
                Marshal.Copy(value, 0, input.data, value.Length);
                const int currentUserOnly = 1;
                var ok = decrypt
                    ? CryptUnprotectData(ref input, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                        currentUserOnly, out output)
                    : CryptProtectData(ref input, "ICE CLASH credentials", IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                        currentUserOnly, out output);
                // A failed call in either direction throws; Read relies on this to fall back to an
                // empty string.
                if (!ok) throw new CryptographicException("Credential protection failed");
                var result = new byte[output.length];
                Marshal.Copy(output.data, result, 0, result.Length);
                return result;
            }
            finally
            {
                for (var index = 0; index < input.length; index++) Marshal.WriteByte(input.data, index, 0);
                Marshal.FreeHGlobal(input.data);
                if (output.data != IntPtr.Zero) LocalFree(output.data);
            }
        }

        public static readonly string DirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalriZo", "Identity");
        private static string PathFor(string key)
        {
            return Path.Combine(DirectoryPath, Hash(key) + ".protected");
        }

        public static void Save(string key, string value)
        {
            Directory.CreateDirectory(DirectoryPath);
            var path = PathFor(key);
            // The random suffix keeps concurrent saves of the same key from sharing a temporary
            // file.
            var temporary = path + "." + Guid.NewGuid().ToString("N");
            var plain = Encoding.UTF8.GetBytes(value);
            try
            {
                File.WriteAllBytes(temporary, Protect(plain));
                // The encrypted data is first fully written to the temporary file, so an existing
                // file is only replaced once the new contents are complete.
                if (File.Exists(path)) File.Replace(temporary, path, null);
                else File.Move(temporary, path);
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
                // The temporary file still exists here only if encryption, writing or the swap
                // failed.
                if (File.Exists(temporary)) File.Delete(temporary);
            }
        }

        public static string Read(string key)
        {
            try
            {
                // Any failure, such as a missing file or data that cannot be decrypted, yields "".
                // A stored empty value therefore reads the same as an absent one.
                var data = Protect(File.ReadAllBytes(PathFor(key)), true);
                try { return Encoding.UTF8.GetString(data); } finally { Array.Clear(data, 0, data.Length); }
            }
            catch { return ""; }
        }

        public static void Forget(string key)
        {
            var path = PathFor(key);
            if (File.Exists(path)) File.Delete(path);
        }

        public static string[] VirtualMachineSignals()
        {
            var signals = new List<string>();
            try
            {
                const string hardware = @"HARDWARE\DESCRIPTION\System\BIOS";
                // The three firmware strings are joined and lowercased, so, for example, "QEMU
                // Standard PC" matches only "qemu". A registry value that cannot be read adds
                // nothing.
                var firmware = (RegistryValue(hardware, "SystemManufacturer") + " " + RegistryValue(hardware, "SystemProductName") + " " + RegistryValue(hardware, "BIOSVendor")).ToLowerInvariant();
                foreach (var marker in new[] { "vmware", "virtualbox", "virtual machine", "qemu", "kvm", "xen", "parallels", "bochs" })
                    if (firmware.Contains(marker)) signals.Add(marker);
            }
            catch {}
            // The result lists the matched markers in list order and is empty when none match.
            return signals.ToArray();
        }
    }
}

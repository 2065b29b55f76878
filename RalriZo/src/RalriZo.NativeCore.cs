/*
 * Declares plain data holders for a launcher's update flow: a configuration with feed and website
 * addresses, an envelope pairing a payload with a signature, a release manifest listing assets
 * with sizes and SHA-256 digests, a record of the current install, and objects reporting outcome
 * and progress. Also defines two IOException subclasses, one for a concurrent update and one
 * carrying a network failure's diagnostic fields. A LauncherNetworkEvent is turned into a
 * LauncherNetworkException through its constructor, which copies the fields and sets the
 * user-facing message from the code alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;

namespace RalriZo {
  public class Configuration { public string feedUrl; public string websiteUrl; }

  public class Envelope { public string payload; public string signature; }
  public class Asset { public string path; public long size; public string sha256; }
  public class Release { public int schema; public string version; public long sequence; public string minimumLauncherVersion; public string gameServiceUrl; public string websiteUrl; public string entrypoint; public Asset[] files; }
  public class Current { public string version; public string directory; public long sequence; public string manifestSha256; }
  public class Outcome {
    public bool ok;
    public string version;
    public long downloadedBytes;
    public int reusedFiles;
    public bool activated;
    public string error;
    public int launchedInstances;
    public bool windowShown;
  }

  public class Progress {
    public string message;
    public int percent;
    public bool downloading;
    public long downloadedBytes;
    public double bytesPerSecond;
  }

  public sealed class UpdateBusyException : IOException {
    /// <summary>
    /// The constructor takes no arguments, so every instance carries the same text, passed through
    /// DesktopLocale.T.
    /// </summary>
    public UpdateBusyException() : base(DesktopLocale.T("Another update is running. Please wait, then retry.")) {
    }
  }

  /* Machine-safe network failure. Identifiers and digests are intentionally absent from the message. */
  public sealed class LauncherNetworkEvent {
    public readonly string Code, Stage, RequestId, Host, AssetHash, WebStatus;
    /// <summary>
    /// Succeeded exists only on the event; the exception copies every other field but this one.
    /// </summary>
    public readonly int HttpStatus, Attempt, ErrorHResult; public readonly long DurationMs; public readonly bool Retryable, Succeeded;
    /// <summary>
    /// Callers may omit the last two arguments, leaving WebStatus as an empty string and
    /// ErrorHResult as 0.
    /// </summary>
    public LauncherNetworkEvent(string code, string stage, int status, string requestId, bool retryable, string host, string assetHash, int attempt, long durationMs, bool succeeded, string webStatus = "", int errorHResult = 0) {
      Code=code; Stage=stage; HttpStatus=status; RequestId=requestId; Retryable=retryable; Host=host; AssetHash=assetHash; Attempt=attempt; DurationMs=durationMs; Succeeded=succeeded; WebStatus=webStatus; ErrorHResult=errorHResult;
    }
  }
  public sealed class LauncherNetworkException : IOException {
    public readonly string Code, Stage, RequestId, Host, AssetHash, WebStatus; public readonly int HttpStatus, Attempt, ErrorHResult; public readonly long DurationMs; public readonly bool Retryable;
    /// <summary>
    /// The message depends on value.Code alone, so two exceptions with the same code show identical
    /// text whatever their host, status or request id. A null value throws NullReferenceException
    /// while the base arguments are evaluated.
    /// </summary>
    public LauncherNetworkException(LauncherNetworkEvent value) : base(Describe(value.Code)) {
      Code=value.Code; Stage=value.Stage; HttpStatus=value.HttpStatus; RequestId=value.RequestId; Retryable=value.Retryable; Host=value.Host; AssetHash=value.AssetHash; Attempt=value.Attempt; DurationMs=value.DurationMs; WebStatus=value.WebStatus; ErrorHResult=value.ErrorHResult;
    }
    private static string Describe(string code) {
      // Codes are matched exactly and case-sensitively: "NETWORK_TIMEOUT" gets the slow-response
      // text, while a null, empty or unlisted code such as "network_timeout" falls to the default
      // interrupted-connection text.
      switch(code){case "NETWORK_DNS":return DesktopLocale.T("The service address could not be resolved. Check your network or DNS, then retry.");case "NETWORK_TIMEOUT":return DesktopLocale.T("The service took too long to respond. Please retry.");case "NETWORK_TLS_TRUST":return DesktopLocale.T("The secure connection certificate could not be verified. Check the computer's date and trusted certificates.");case "NETWORK_TLS_HANDSHAKE":return DesktopLocale.T("A secure connection could not be established. Check your network or proxy and retry.");case "NETWORK_PROXY_AUTH":return DesktopLocale.T("Your network proxy requires sign-in. Complete proxy sign-in and retry.");case "NETWORK_ACCESS_DENIED":return DesktopLocale.T("The network gateway refused access to the service. Check your network or contact support.");case "NETWORK_SERVER":return DesktopLocale.T("The service is temporarily unavailable. Please retry shortly.");case "NETWORK_RESPONSE":return DesktopLocale.T("The service returned an unexpected response. Please retry or contact support.");case "NETWORK_CONNECT":return DesktopLocale.T("The service could not be reached. Check your connection or system proxy and retry.");case "NETWORK_RATE_LIMIT":return DesktopLocale.T("Too many requests. Wait a moment and try again.");default:return DesktopLocale.T("The connection was interrupted. Please retry.");}
    }
  }
}

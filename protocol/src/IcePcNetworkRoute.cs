/*
 * Chooses the web proxy for a request from three environment variables that are read once and then
 * removed from the process environment. If none is set, the default system proxy is returned.
 * Otherwise the origin must be a bare absolute URL matching the target's authority, and the mode
 * must be "direct" with no proxy or "system-http" with a bare http(s) proxy URL; anything else
 * throws IcePcProxyConfigurationException. diagnosticMode names the path taken.
 */
using System;
using System.Net;

internal static class IcePcNetworkRoute
{
    static string Read(string name)
    {
        string value = System.Environment.GetEnvironmentVariable(name) ?? "";
        // Removing the variable means processes started later by this one do not inherit it; the
        // value lives on only in the static fields.
        System.Environment.SetEnvironmentVariable(name, null);
        return value;
    }
    /// <summary>
    /// Static initializers run in this order when the class is first used.
    /// </summary>
    static readonly string origin = Read("ICE_NETWORK_ORIGIN");
    static readonly string mode = Read("ICE_NETWORK_PROXY_MODE");
    static readonly string proxy = Read("ICE_NETWORK_PROXY");
    // direct: explicit no-proxy covers an inherited system proxy.
    // system-http: only an account service may use an explicit proxy URI.
    // Malformed controller state fails closed for an account service; an
    // ordinary production game still uses Unity's system/no-proxy default.
    internal static IWebProxy Resolve(Uri target, out string diagnosticMode)
    {
        // Only when all three are empty does the default proxy apply; a single set variable
        // switches to strict checking.
        if (origin.Length == 0 && mode.Length == 0 && proxy.Length == 0)
        {
            IWebProxy system = WebRequest.DefaultWebProxy;
            diagnosticMode = system == null ? "direct" : "system_default";
            return system;
        }
        diagnosticMode = "invalid";
        Uri expected;
        // The authority comparison covers scheme, host and port and ignores case.
        if (!Uri.TryCreate(origin, UriKind.Absolute, out expected) ||
            expected.AbsolutePath != "/" ||
            expected.Query.Length != 0 || expected.Fragment.Length != 0 ||
            expected.UserInfo.Length != 0 ||
            !string.Equals(expected.GetLeftPart(UriPartial.Authority),
                target.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
            throw new IcePcProxyConfigurationException();
        if (mode == "direct" && proxy.Length == 0)
        {
            diagnosticMode = "tool_direct";
            // Returning null means no proxy at all, which overrides any inherited system proxy.
            return null;
        }
        Uri proxyUrl;
        if (mode != "system-http" || !Uri.TryCreate(proxy, UriKind.Absolute, out proxyUrl) ||
            (proxyUrl.Scheme != "http" && proxyUrl.Scheme != "https") ||
            proxyUrl.UserInfo.Length != 0 || proxyUrl.Query.Length != 0 ||
            proxyUrl.Fragment.Length != 0 || proxyUrl.AbsolutePath != "/")
            throw new IcePcProxyConfigurationException();
        diagnosticMode = "tool_system_proxy";
        // BypassOnLocal is false, so local addresses also go through the proxy.
        return new WebProxy(proxyUrl, false);
    }
}
internal sealed class IcePcProxyConfigurationException : Exception
{
}

/*
 * Holds string gates for trade and gift identity checks and for deciding whether a browser URL may
 * be opened. Reason is the shared normaliser: IsIdentityGiftStop runs input through it, while
 * Approved and IsTradeRejection compare raw strings exactly. BrowserUrlAllowed parses both the
 * candidate and the service URL, then requires matching hosts and an allowed scheme.
 */
using System;

// Final wire/rule gates for trade and friend IDENTITY_REQUIRED.
public static class IceTradeIdentityPolicy
{
    public static bool Approved(string status, bool eligible)
    {
        // Both must hold; the status comparison is ordinal, so "Approved" or "APPROVED" returns
        // false.
        return eligible && string.Equals(status, "approved", StringComparison.Ordinal);
    }

    public static string Reason(string value)
    {
        // Example: null gives "", and " identity_pending " gives "IDENTITY_PENDING".
        return (value ?? "").Trim().ToUpperInvariant();
    }

    public static bool IsTradeRejection(string code)
    {
        // No normalisation here, so "trade_level_required" is not treated as a rejection.
        return code == "TRADE_LEVEL_REQUIRED" || code == "TRADE_IDENTITY_REQUIRED";
    }

    public static bool IsIdentityGiftStop(string reason)
    {
        string normalized = Reason(reason);
        return normalized == "IDENTITY_REQUIRED" || normalized == "IDENTITY_PENDING" ||
            normalized == "IDENTITY_REJECTED" || normalized == "IDENTITY_REVOKED";
    }

    // Only a non-empty, fragment-bearing URL on the configured service host may be opened:
    // HTTPS, or plain HTTP when both the URL and the service are loopback.
    public static bool BrowserUrlAllowed(string value, string service)
    {
        // Surrounding whitespace causes rejection rather than being trimmed away.
        if (string.IsNullOrWhiteSpace(value) || value.Length > 8192 || value != value.Trim())
            return false;
        Uri url;
        Uri origin;
        if (!Uri.TryCreate(value, UriKind.Absolute, out url) ||
            !Uri.TryCreate(service, UriKind.Absolute, out origin))
            return false;
        foreach (char character in value)
            if (char.IsControl(character)) return false;
        // Uri.Fragment includes the leading '#', so the length check rejects a bare "#" with
        // nothing after it.
        if (!string.IsNullOrEmpty(url.UserInfo) || !string.IsNullOrEmpty(url.Query) ||
            string.IsNullOrEmpty(url.Fragment) || url.Fragment.Length < 2) return false;
        // Only hosts are compared, case-insensitively in IDN form; the service URL's port and path
        // play no part.
        bool trustedOrigin = string.Equals(url.IdnHost, origin.IdnHost, StringComparison.OrdinalIgnoreCase);
        return trustedOrigin && (url.Scheme == Uri.UriSchemeHttps ||
            (url.Scheme == Uri.UriSchemeHttp && url.IsLoopback && origin.IsLoopback));
    }
}

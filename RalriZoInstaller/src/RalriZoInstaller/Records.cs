using System.Collections.Generic;

namespace RalriZoInstaller {
/// <summary>
/// The JSON records of setup. Field names are the JSON keys: JavaScriptSerializer reads and writes
/// them as they stand (the install state, the transaction log and the payload's own index).
/// </summary>
public sealed class InstallProgress { public int percent; public string text; }

/// <summary>
/// ".ralrizo-install.json": which product, mode and folder owns the install, and the files it put there.
/// </summary>
public sealed class InstallState { public string productId; public string installPath; public string installedAt; public bool testMode; public List<string> files; }

/// <summary>
/// ".setup-transaction.json": the staging folder, the state file to put back, and every file to
/// restore or remove when the install did not commit.
/// </summary>
public sealed class InstallTransaction { public string productId; public string staging; public string previousState; public bool committed; public List<TransactionFile> files; }

public sealed class TransactionFile { public string path; public bool hadOriginal; }

/// <summary>
/// "payload-index.json" inside the payload zip (and the base64 payload of a release.json).
/// </summary>
public sealed class PayloadIndex { public string productId; public string version; public List<PayloadFile> files; }

public sealed class PayloadFile { public string path; public long size; public string sha256; }
}

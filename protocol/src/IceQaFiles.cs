/*
 * Gives QA tooling file reads and writes that survive brief conflicts with other processes. Reads
 * and writes retry specific IOException codes up to eight times, sleeping 10 ms between tries.
 * Writes go through a flushed temporary file that is swapped in, so readers see whole content.
 * IceQaReportWriter sends report snapshots through these writes on a background task chain owned
 * by one thread.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

public static class IceQaFiles
{
    private const int Attempts = 8;
    /// <summary>
    /// Only the low 16 bits of HResult are compared. These four codes are retried; any other
    /// IOException propagates at once.
    /// </summary>
    private static bool SharingConflict(IOException error)
    {
        int code = error.HResult & 0xffff;
        return code == 2 || code == 3 || code == 32 || code == 33;
    }

    public static string ReadText(string path)
    {
        // With Attempts at 8 there are at most eight tries and seven 10 ms sleeps before the last
        // error is rethrown.
        for (int attempt = 0; ; attempt++)
            try {
                // The wide sharing mode lets a concurrent writer keep or replace the file while it
                // is being read.
                using (var stream = new FileStream(
                    path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(
                    stream, new UTF8Encoding(false, true))) return reader.ReadToEnd();
            } catch (IOException error) {
                if (!SharingConflict(error) || attempt >= Attempts - 1) throw;
                Thread.Sleep(10);
            }
    }
    /// <summary>
    /// Returns false when the file is absent or vanishes mid-read. Other failures still throw.
    /// </summary>
    public static bool TryReadText(string path, out string text)
    {
        if (!File.Exists(path)) { text = null; return false; }
        try { text = ReadText(path); return true; }
        catch (FileNotFoundException) { text = null; return false; }
        catch (DirectoryNotFoundException) { text = null; return false; }
    }
    public static void WriteText(string path, string text)
    {
        // A unique temp name keeps concurrent writers from colliding on the staging file.
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            byte[] data = new UTF8Encoding(false, true).GetBytes(text);
            using (var stream = new FileStream(
                temp, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
            {
                stream.Write(data, 0, data.Length);
                // Flush(true) pushes the data to disk before the swap, so the target never points
                // at unwritten content.
                stream.Flush(true);
            }
            for (int attempt = 0; ; attempt++) {
                try {
                    if (File.Exists(path)) File.Replace(temp, path, null);
                    else File.Move(temp, path); return;
                } catch (IOException error) {
                    if (!SharingConflict(error) || attempt >= Attempts - 1) throw;
                    Thread.Sleep(10);
                }
            }
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
}

public static class IceQaGuard { public static bool Local { get { return false; } } }

// One-deep writer plus an exit drain: checkpoints never overtake or
// join the latest report while the process is running.
public sealed class IceQaReportWriter
{
    /// <summary>
    /// Captured at construction; Publish rejects every other thread.
    /// </summary>
    private readonly int ownerThread=Thread.CurrentThread.ManagedThreadId;
    private System.Threading.Tasks.Task pending;
    private bool finalQueued;
    public bool Busy { get { return pending!=null && !pending.IsCompleted; } }
    public bool CanCheckpoint { get { return !finalQueued && !Busy; } }
    public void Check()
    {
        // pending is never cleared, so once a write fails every later Check and Publish throws
        // again.
        if(pending!=null && pending.IsFaulted) throw new InvalidOperationException("ICE_QA_REPORT_FAILED",pending.Exception);
        if(pending!=null && pending.IsCanceled) throw new InvalidOperationException("ICE_QA_REPORT_FAILED cancelled");
    }
    public bool Publish(string path,Func<string> serialize,bool final)
    {
        if(Thread.CurrentThread.ManagedThreadId!=ownerThread) throw new InvalidOperationException("QA report must be frozen by its owner thread");
        Check();
        if(finalQueued) throw new InvalidOperationException("QA report already finalized");
        // A checkpoint is dropped, returning false, while a write is in flight. A final report is
        // always queued behind it.
        if(!final && Busy) return false;
        if(final) finalQueued=true;
        var previous=pending;
        pending=System.Threading.Tasks.Task.Run(()=>{
            // Waiting on the previous task keeps writes in order and rethrows its failure, so a
            // failed checkpoint also blocks the final write.
            if(previous!=null) previous.GetAwaiter().GetResult();
            // serialize runs on a thread-pool thread, not the owner thread.
            IceQaFiles.WriteText(path,serialize());
            // The marker is written only after the final report write succeeds.
            if(final) IceQaFiles.WriteText(path+".complete","{\"complete\":true}");
        });
        return true;
    }
    public void FinishOnQuit()
    {
        // Waits at most 5000 ms; on timeout the write keeps running and TimeoutException is
        // thrown.
        if(pending!=null && !pending.Wait(5000))
            throw new TimeoutException("ICE_QA_REPORT_FAILED shutdown flush timed out");
        Check();
    }
}

namespace ResizePicture.App;

// Coordination between simultaneous invocations (one per selected file), so
// that selecting many files resizes them all in one pass. Every invocation
// writes its own "<guid>.in" listing of the files it was called for into a
// per-preset queue directory, then races a named mutex:
//
//   - the instance that acquires the mutex waits until the queue stops
//     growing, claims every queued "<guid>.in" and returns all files of the
//     batch; it must call `Finish` afterwards to release the mutex.
//   - everyone else polls until either its own queue file has been claimed
//     by the leader (it exits) or the mutex becomes free (it takes over as
//     the next leader).
internal static class Batching
{
    /// <summary>
    /// Set only in the instance that became leader; Finish releases and clears it.
    /// </summary>
    private static Mutex? _mutex;

    /// <summary>
    /// The Local\ prefix limits the mutex to the current logon session; one mutex per preset so
    /// different presets never batch together.
    /// </summary>
    private static string MutexName(string presetId) =>
        @"Local\ResizePicture.App." + presetId;

    private static string QueueDir(string presetId) =>
        Path.Combine(Path.GetTempPath(), "resizepic_batch_" + presetId + ".d");

    // Returns false if this invocation's files were taken by the leader (or no
    // leader slot came free in time). Returns true with `allFiles` = every file
    // in the batch when this invocation became the leader.
    public static bool TryJoin(string presetId, List<string> ownFiles, out List<string> allFiles)
    {
        // Preset to the caller's own list so the out value is set on every return path.
        allFiles = ownFiles;
        var dir = QueueDir(presetId);
        var mutex = new Mutex(false, MutexName(presetId));

        bool acquired;
        try
        {
            // A zero timeout tests the mutex without blocking.
            acquired = mutex.WaitOne(0);
        }
        catch (AbandonedMutexException)
        {
            // An abandoned mutex is owned by this thread once the exception is thrown, so it
            // counts as acquired.
            acquired = true;
        }

        var ownFile = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".in");
        // Written even by the leader, so its own list is both in ownFiles and the queue; ClaimAll
        // removes the duplicates.
        var wrote = WriteOwnQueue(dir, ownFile, ownFiles);

        if (acquired)
        {
            _mutex = mutex;
            // The leader waits up to 1.5 s for other invocations to queue before claiming.
            allFiles = ClaimAll(dir, ownFiles, 400);
            return true;
        }

        // 600 polls of 200 ms: a follower gives up after about two minutes and processes nothing.
        for (var waited = 0; waited < 600; waited++)
        {
            Thread.Sleep(200);

            // Our queue file is gone: the leader claimed it.
            if (wrote && !File.Exists(ownFile))
            {
                return false;
            }

            try
            {
                acquired = mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                acquired = true;
            }
            if (acquired)
            {
                // Re-check after acquiring — the previous leader may have
                // claimed our file just before releasing the mutex.
                if (wrote && !File.Exists(ownFile))
                {
                    try
                    {
                        // Releasing lets the next waiting invocation check its own file.
                        mutex.ReleaseMutex();
                    }
                    catch
                    {
                    }
                    return false;
                }
                _mutex = mutex;
                allFiles = ClaimAll(dir, ownFiles, 400);
                return true;
            }
        }

        return false;
    }

    // Called by whichever instance holds `_mutex` once the batch has been
    // processed. Should be called from a `finally` so a crash or cancel still
    // releases the mutex for whoever queued next.
    public static void Finish()
    {
        try
        {
            // ReleaseMutex throws if called from a thread that does not own the mutex; that is
            // ignored, and the field is cleared either way.
            _mutex?.ReleaseMutex();
        }
        catch
        {
        }

        _mutex = null;
    }

    // Writes a contributor's own "<guid>.in" file, retrying a few times on I/O errors.
    private static bool WriteOwnQueue(string dir, string ownFile, List<string> files)
    {
        // Nothing to queue; returning false stops the caller from treating a missing file as
        // claimed.
        if (files.Count == 0)
        {
            return false;
        }

        for (var attempt = 0; attempt < 10; attempt++)
        {
            try
            {
                Directory.CreateDirectory(dir);
                // UTF-8 without a byte order mark, one path per line, read back line by line in
                // ClaimAll.
                File.WriteAllLines(ownFile, files, new System.Text.UTF8Encoding(false));
                return true;
            }
            catch
            {
            }

            Thread.Sleep(50);
        }

        return false;
    }

    private static List<string> ClaimAll(string dir, List<string> ownFiles, int stableMs)
    {
        const int maxWaitMs = 1500;

        var waited = 0;
        var stableFor = 0;
        // -1 cannot match any count, so the first poll always counts as a change.
        var lastCount = -1L;
        // Stops once the count of .in files has held still for stableMs, or after 1.5 s at most,
        // e.g. with 400 ms it needs three equal 150 ms polls in a row.
        while (waited < maxWaitMs)
        {
            Thread.Sleep(150);
            waited += 150;

            var count = CountPending(dir);
            if (count == lastCount)
            {
                stableFor += 150;
                if (stableFor >= stableMs)
                {
                    break;
                }
            }
            else
            {
                stableFor = 0;
                lastCount = count;
            }
        }

        // Our own files first, then everything claimed from the queue.
        var all = new List<string>(ownFiles);
        var pending = TakePending(dir);
        foreach (var file in pending)
        {
            // Renaming before reading makes a file's own waiter see it gone; a move that fails is
            // skipped.
            var claimed = file + "." + Guid.NewGuid().ToString("N") + ".claimed";
            if (!TryMove(file, claimed))
            {
                continue;
            }

            try
            {
                // A claimed file that cannot be read is dropped silently.
                foreach (var line in File.ReadAllLines(claimed))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        all.Add(line.Trim());
                    }
                }
            }
            catch
            {
            }

            try
            {
                File.Delete(claimed);
            }
            catch
            {
            }
        }

        // Duplicates are removed ignoring case, keeping the first occurrence, so this instance's
        // own files stay first.
        return [.. all.Distinct(StringComparer.OrdinalIgnoreCase)];
    }

    private static long CountPending(string dir)
    {
        try
        {
            return Directory.GetFiles(dir, "*.in").Length;
        }
        catch
        {
            // A missing or unreadable directory counts as empty.
            return 0;
        }
    }

    private static List<string> TakePending(string dir)
    {
        try
        {
            return Directory.EnumerateFiles(dir, "*.in").ToList();
        }
        catch
        {
            return [];
        }
    }

    private static bool TryMove(string from, string to)
    {
        try
        {
            File.Move(from, to);
            return true;
        }
        catch
        {
            return false;
        }
    }
}

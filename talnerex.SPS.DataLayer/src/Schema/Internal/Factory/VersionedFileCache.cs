using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory;

/// <summary>
/// Generic, version-aware file cache guarded by a single cross-process mutex with a wait timeout.
/// Cleanup deletes the files of every version except the one just built, so the choice of which
/// version to keep is made once per cycle.
/// </summary>
public sealed class VersionedFileCache<T>
{
    private const string FileEnding = ".xml";
    private readonly string _dir;
    private readonly string _prefix; // e.g. "cache"
    private readonly string _mutexName; // not versioned
    private readonly TimeSpan _mutexWait;

    /// <param name="directory">Directory to store cache files.</param>
    /// <param name="prefix">Prefix for file names, e.g., "cache".</param>
    /// <param name="mutexBaseName">
    /// A stable application/module identifier. The mutex is cross-process and NOT version-specific.
    /// </param>
    /// <param name="mutexWait">
    /// Maximum time to wait for the mutex. Defaults to 10 minutes.
    /// </param>
    public VersionedFileCache(
        string directory,
        string prefix,
        string mutexBaseName,
        TimeSpan? mutexWait = null)
    {
        _dir = directory ?? throw new ArgumentNullException(nameof(directory));
        _prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));
        _mutexName = BuildMutexName(mutexBaseName ?? throw new ArgumentNullException(nameof(mutexBaseName)));
        _mutexWait = mutexWait ?? TimeSpan.FromMinutes(10);
        Directory.CreateDirectory(_dir);
    }

    /// <summary>
    /// Returns true if a file for the current version already existed.
    /// Returns false if it had to build from DB (and wrote the file).
    /// </summary>
    public bool TryLoadFromCacheOrBuildFromDb(
        Func<string> getCurrentVersion,
        Func<(string Version, T Data)> buildFromDb,
        Func<string, T> deserialize,
        Action<T, Stream> serialize,
        out T data)
    {
        // Fast path without lock
        string version = getCurrentVersion();
        var path = FilePathForVersion(version);
        if (File.Exists(path))
        {
            data = deserialize(path);
            if (data != null)
            {
                return true;
            }
            // If null (corrupt), fall through to lock-path
        }

        // Held until the method returns. It serialises building, writing and cleanup across
        // processes on this machine.
        using var mutex = new MutexRelease(AcquireMutex());

        // Re-check within lock to avoid duplicate builds
        version = getCurrentVersion();
        path = FilePathForVersion(version);
        if (File.Exists(path))
        {
            data = deserialize(path);
            if (data != null)
            {
                return true;
            }
        }

        // Build from the DB under the mutex
        (string builtVersion, T builtData) = buildFromDb();
        data = builtData;

        var newPath = FilePathForVersion(builtVersion);
        // Another process may already have written this version. Skipping the write avoids a Move
        // onto an existing file, which would throw.
        if (!File.Exists(newPath))
            AtomicWrite(newPath, builtData, serialize);

        // Keep ONLY builtVersion's file set; delete all other versions in the folder.
        CleanupExcept(builtVersion);

        return false; // built fresh
    }

    /// <summary>
    /// Returns an owned mutex that the caller must release and dispose. An abandoned mutex still counts as
    /// acquired, and a timeout throws TimeoutException.
    /// </summary>
    private Mutex AcquireMutex()
    {
        var m = new Mutex(false, _mutexName);
        bool acquired = false;
        try
        {
            try
            {
                acquired = m.WaitOne(_mutexWait);
            }
            catch (AbandonedMutexException)
            {
                acquired = true; // we now own it; keep going
            }

            if (!acquired)
            {
                m.Dispose();
                throw new TimeoutException($"Could not acquire cache mutex '{_mutexName}' within {_mutexWait}.");
            }
        }
        catch
        {
            if (!acquired) m.Dispose();
            throw;
        }

        return m;
    }

    private void AtomicWrite(string finalPath, T data, Action<T, Stream> serialize)
    {
        // A unique temp name lets writers work side by side; readers only ever see a complete
        // file, moved into place after a flush to disk.
        var tmp = finalPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 256 * 1024, FileOptions.WriteThrough))
            {
                serialize(data, fs);
                fs.Flush(true);
            }

            File.Move(tmp, finalPath);
        }
        catch
        {
            try
            {
                File.Delete(tmp);
            }
            catch
            {
            }

            throw;
        }
    }

    /// <summary>
    /// Deletes any cache files whose version stamp is NOT equal to <paramref name="keepVersion"/>.
    /// </summary>
    private void CleanupExcept(string keepVersion)
    {
        // Keeps both runtime variants of the kept version, so .NET Framework and .NET processes do
        // not delete each other's current file. Files that are locked or access-denied are left
        // for a later cycle.
        var keepNames = FileNamesForVersion(keepVersion);
        foreach (var file in Directory.EnumerateFiles(_dir, $"{_prefix}.*.xml"))
        {
            var fileName = Path.GetFileName(file);
            if (Array.Exists(keepNames, keepName => string.Equals(fileName, keepName, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            try
            {
                File.Delete(file);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private string FilePathForVersion(string version)
    {
        // The runtime tag separates the files, since the two runtimes may serialise differently.
        return Path.Combine(_dir, $"{_prefix}{(IsRunningOnDotNetFramework() ? ".FRW" : ".NET")}.{MakeSafeToken(version)}{FileEnding}");
    }

    private string[] FileNamesForVersion(string version) => [
            $"{_prefix}.FRW.{MakeSafeToken(version)}{FileEnding}",
            $"{_prefix}.NET.{MakeSafeToken(version)}{FileEnding}"
    ];

    public static bool IsRunningOnDotNetFramework()
    {
        string desc = RuntimeInformation.FrameworkDescription; // e.g. ".NET Framework 4.8.x" or ".NET 8.x"
        return desc.StartsWith(".NET Framework");
    }

    private static string MakeSafeToken(string version)
    {
        // Invalid filename characters become underscores, and the token is cut to 64 characters.
        // Versions that differ only after 64 characters would share one file.
        if (string.IsNullOrWhiteSpace(version)) throw new ArgumentException("Version must not be empty.");
        // remove invalid chars and limit length to keep Windows name limits happy
        var safe = string.Join("_", version.Split(Path.GetInvalidFileNameChars()));
        return safe.Length > 64 ? safe.Substring(0, 64) : safe;
    }

    private static string BuildMutexName(string baseName)
    {
        // Session-local mutex on Windows
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? @"Local\" + baseName
            : baseName;
    }

    private sealed class MutexRelease : IDisposable
    {
        private readonly Mutex _m;

        public MutexRelease(Mutex m) => _m = m;

        public void Dispose()
        {
            try
            {
                _m.ReleaseMutex();
            }
            finally
            {
                _m.Dispose();
            }
        }
    }
}

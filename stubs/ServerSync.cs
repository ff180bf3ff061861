// Stand-in for the ServerSync library, written for this project and no copy of it: no server runs
// here, so ConfigSync only keeps the entries it is given, each with its synchronized flag, and the
// locking entry.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync(string name)
    {
        public readonly string Name = name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        public readonly List<SyncedConfigEntry> Entries = new();
        public ConfigEntryBase LockingConfig { get; private set; }

        public SyncedConfigEntry AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            var synced = new SyncedConfigEntry(configEntry);
            Entries.Add(synced);
            return synced;
        }

        public void AddLockingConfigEntry(ConfigEntryBase lockingConfig) => LockingConfig = lockingConfig;
    }

    public class SyncedConfigEntry(ConfigEntryBase baseConfig)
    {
        public readonly ConfigEntryBase BaseConfig = baseConfig;
        public bool SynchronizedConfig = true;
    }
}

/*
 * Holds string data under string keys, each with an integer version that rises when the data is
 * overwritten locally through `Put`. Merging keeps whichever copy has the higher version. The
 * store can write itself to network packets as the store version, the entry count, and then each
 * key and version, optionally with data. A reader can rebuild a store from that full form, and a
 * set of remote versions can be turned into a delta of newer entries. Access to the dictionary is
 * guarded by locking the instance. The `Serializable` classes at the end give a flat form of the
 * store that can be converted back and forth.
 */
using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework.Net;

namespace DistributedStorage
{
    /// <summary>
    /// Handlers get the whole store after `Put(string, string)` and `UpdateWith`. After
    /// `Put(string, StoreEntry)` they get a new store holding a copy of just that one entry.
    /// </summary>
    public delegate void StoreUpdatedCallback(KeyValueStore updatedStore);

    public class KeyValueStore
    {

        public event StoreUpdatedCallback Updated;

        private readonly Dictionary<string, StoreEntry> store;

        /// <summary>
        /// Two stores exchange deltas only when these strings are equal.
        /// </summary>
        public string StoreVersion { get; private set; }

        public int Count { get { return store.Count; } }

        public KeyValueStore(string storeVersion)
        {
            store = new Dictionary<string,StoreEntry>();
            StoreVersion = storeVersion;
        }

        /// <summary>
        /// Entries are copied. A duplicate key in `Pairs` makes `Dictionary.Add` throw.
        /// </summary>
        public KeyValueStore(SerializableStore serializableStore)
        {
            StoreVersion = serializableStore.StoreVersion;
            this.store = new Dictionary<string, StoreEntry>();

            foreach (var pair in serializableStore.Pairs)
                    store.Add(pair.Key, new StoreEntry(pair.Value));
        }

        /// <summary>
        /// Expects the full form written by `Serialize`, with data. A versions-only packet from
        /// `SerializeVersions` would be misread. Received versions are kept as they are.
        /// </summary>
        public KeyValueStore(PacketReader reader)
        {
            store = new Dictionary<string, StoreEntry>();

            StoreVersion = reader.ReadString();
            int nKeys = reader.ReadInt32();

            for (int i = 0; i < nKeys; i++)
            {
                string key = reader.ReadString();
                int version = reader.ReadInt32();
                string data = reader.ReadString();

                Put(key, new StoreEntry(data, version));
            }
        }

        /// <summary>
        /// An existing key has its data replaced and its version raised by one. A new key starts at
        /// version 0, so putting "x" twice leaves it at version 1. `Updated` is raised while the
        /// lock is held.
        /// </summary>
        public void Put(string key, string data)
        {
            StoreEntry entry;

            lock (this)
            {
                if (store.TryGetValue(key, out entry))
                {
                    entry.UpdateData(data);
                }
                else
                {
                    entry = new StoreEntry(data);
                    store.Add(key, entry);
                }

                if (Updated != null)
                    Updated(this);
            }
        }

        /// <summary>
        /// Overwrites the entry whatever its version is, and keeps the entry object itself rather
        /// than a copy.
        /// </summary>
        public void Put(string key, StoreEntry entry)
        {
            lock (this)
            {
                store[key] = entry;
                if (Updated != null)
                {
                    var newstore = new KeyValueStore(StoreVersion);
                    newstore.Put(key, new StoreEntry(entry));
                    Updated(newstore);
                }
            }
        }

        public void UpdateWith(KeyValueStore other)
        {
            UpdateWith(other, true);
        }

        /// <summary>
        /// Equal versions keep the local entry. The event is raised after the lock is released, and
        /// it is raised even when nothing was replaced.
        /// </summary>
        public void UpdateWith(KeyValueStore other, bool raiseEvent)
        {
            lock (this)
            {
                foreach (var pair in other.store)
                {
                    if (localVersionIsOlder(pair.Key, pair.Value.Version))
                    {
                        store[pair.Key] = pair.Value;
                    }
                }
            }

            if (raiseEvent && this.Updated != null)
                Updated(this);
        }

        /// <summary>
        /// The delta has the same store version. It has no subscribers, so filling it raises no
        /// events.
        /// </summary>
        public KeyValueStore GetDelta(Dictionary<string, int> remoteVersions)
        {
            var delta = new KeyValueStore(StoreVersion);

            lock (this)
            {
                foreach (var pair in store)
                {
                    if (localVersionIsNewer(pair, remoteVersions))
                    {
                        delta.Put(pair.Key, pair.Value);
                    }
                }
            }

            return delta;
        }

        private bool localVersionIsNewer(KeyValuePair<string, StoreEntry> localPair,
            Dictionary<string, int> remoteVersions)
        {
            bool result = false;
            lock (this)
            {
                // A key counts as newer when the remote side lacks it or holds a lower version.
                result = !remoteVersions.ContainsKey(localPair.Key)
                        || (remoteVersions[localPair.Key] < localPair.Value.Version);
            }
            return result;
        }

        private bool localVersionIsOlder(string key, int version)
        {
            bool result = false;
            lock (this)
            {
                StoreEntry localEntry;
                // A missing local key counts as older, so unknown keys are always accepted.
                result = !store.TryGetValue(key, out localEntry)
                        || localEntry.Version < version;
            }
            return result;
        }

        /// <summary>
        /// Returns a separate dictionary, so callers can change it without touching the store.
        /// </summary>
        public Dictionary<string, int> GetVersions()
        {
            var versions = new Dictionary<string, int>();

            lock (this)
            {
                foreach (var pair in store)
                {
                    versions.Add(pair.Key, pair.Value.Version);
                }
            }

            return versions;
        }

        public void SerializeVersions(PacketWriter writer)
        {
            serialize(writer, false);
        }

        public void Serialize(PacketWriter writer)
        {
            serialize(writer, true);
        }

        /// <summary>
        /// The field order here must match the readers in `onChallenged` and in the `PacketReader`
        /// constructor.
        /// </summary>
        private void serialize(PacketWriter writer, bool serializeData)
        {
            lock (this)
            {
                writer.Write(StoreVersion);
                writer.Write(store.Count);

                foreach (var pair in store)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Version);

                    if (serializeData)
                        writer.Write(pair.Value.Data);
                }
            }
        }

        /// <summary>
        /// Each entry is copied, so changing the result does not change the versions or data held
        /// by the store.
        /// </summary>
        public Dictionary<string, StoreEntry> GetStore()
        {
            var store = new Dictionary<string, StoreEntry>();

            lock (this)
            {
                foreach (var pair in this.store)
                {
                    store.Add(pair.Key, new StoreEntry(pair.Value));
                }
            }

            return store;
        }

        public SerializableStore GetSerializableStore()
        {
            var serializable = new SerializableStore(StoreVersion);

            lock (this)
            {
                foreach (var pair in store)
                    serializable.Pairs.Add(new SerializablePair(pair.Key, new StoreEntry(pair.Value)));
            }

            return serializable;
        }
    }

    [Serializable]
    public class SerializableStore
    {
        public string StoreVersion { get; set; }
        public List<SerializablePair> Pairs { get; set; }

        /// <summary>
        /// Starts `Pairs` as an empty list, so an instance made without arguments can be filled
        /// straight away.
        /// </summary>
        public SerializableStore()
        {
            Pairs = new List<SerializablePair>();
        }

        public SerializableStore(string version)
        {
            StoreVersion = version;
            Pairs = new List<SerializablePair>();
        }
    }

    [Serializable]
    public class SerializablePair
    {
        public SerializablePair() { }
        public SerializablePair(string key, StoreEntry value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public StoreEntry Value { get; set; }
    }

    [Serializable]
    public class StoreEntry
    {
        /// <summary>
        /// Compared as a plain integer during merges and deltas. A higher value always wins.
        /// </summary>
        public int Version { get; set; }
        public string Data { get; set; }

        public StoreEntry() { }

        public StoreEntry(string data, int version)
        {
            Version = version;
            Data = data;
        }

        public StoreEntry(string data)
            : this(data, 0)
        {
        }

        public StoreEntry(StoreEntry storeEntry)
            : this(storeEntry.Data, storeEntry.Version)
        {
        }

        /// <summary>
        /// Bumping the version here is what lets a local change win over other peers' copies on the
        /// next exchange.
        /// </summary>
        public void UpdateData(string data)
        {
            Data = data;
            ++Version;
        }
    }
}

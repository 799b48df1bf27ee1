/*
 * Persists text files through one storage device and keeps at most one container open, switching
 * with a close and an asynchronous reopen. Every file is written as a hash line followed by its
 * content, and a read whose hash does not match surfaces as an IOException. An
 * InvalidOperationException from the device drops it and raises StorageError. A key-value store is
 * saved as one file per key and rebuilt from all files in its container. Callbacks may run on a
 * pool thread or in the open-container callback, so callers must not assume they have finished
 * when a method returns.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using DistributedStorage;
using run.Ingame;
using Microsoft.Xna.Framework.Storage;

namespace run
{
    internal static class Storage
    {
        private enum ExistenceCheck
        {
            File, Directory
        }

        /// <summary>
        /// The static constructor sets this to an empty handler, so raising it never meets null.
        /// </summary>
        public static event Action StorageError;
        public static bool StorageAvailable { get; private set; }

        private static StorageContainer currentContainer;
        private static StorageDevice storageDevice;

        static Storage()
        {
            StorageError = () => { };
            StorageDevice.DeviceChanged += onStorageDeviceChanged;
        }

        /// <summary>
        /// A null device means unavailable. A connected device turns availability on, and a
        /// disconnected one turns it off. Any other change leaves the flag as it is.
        /// </summary>
        private static void onStorageDeviceChanged(object sender, EventArgs e)
        {
            if (storageDevice == null)
            {
                StorageAvailable = false;
            }
            else if (!StorageAvailable && storageDevice != null && storageDevice.IsConnected)
            {
                StorageAvailable = true;
            }
            else if (StorageAvailable && !storageDevice.IsConnected)
            {
                StorageAvailable = false;
            }
        }
        
        /// <summary>
        /// Availability drops first, so save calls made during the switch return early and Load
        /// throws. The device is stored only after the old container is closed, possibly on a pool
        /// thread. A null device leaves storage unavailable.
        /// </summary>
        public static void SetDevice(StorageDevice device, Action onDone)
        {
            StorageAvailable = false;
            closeContainer(() =>
            {
                storageDevice = device;
                if (device != null)
                {
                    StorageAvailable = true;
                }
                onDone();
            });
        }

        /// <summary>
        /// A file that fails with IOException is skipped, so the other entries are still written.
        /// If the container must be opened first, the lambda runs in openContainer's callback, and
        /// that callback's catches handle its exceptions.
        /// </summary>
        public static void Save(string containerName, string fileName, KeyValueStore store)
        {
            if (storageDevice == null || !StorageAvailable)
            {
                return;
            }
            lock (typeof(Storage))
            {
                try
                {
                    ensureCorrectContainer(containerName, () => 
                    {
                        foreach (var pair in store.GetStore())
                        {
                            // Each entry gets its own file, named by its key with the extension of
                            // fileName, holding the store version and its data version ahead of
                            // its data, as LoadKeyValueStore reads them.
                            var writer = new StringBuilder();
                            writer.AppendLine(store.StoreVersion);
                            writer.AppendLine(pair.Value.Version.ToString());
                            writer.Append(pair.Value.Data);
                            try
                            {
                                // Example: key "scores" with fileName "game.sav" is written as
                                // "scores.sav". Only the extension of fileName is used.
                                writeText(pair.Key + Path.GetExtension(fileName), writer.ToString());
                            }
                            catch (IOException)
                            {
                            }
                        }
                    });
                }
                catch (InvalidOperationException)
                {
                    storageDevice = null;
                    StorageError();
                }
            }
        }

        /// <summary>
        /// Here an IOException is caught outside the lambda and raises no StorageError.
        /// </summary>
        public static void Save(string containerName, string fileName, string content)
        {
            if (storageDevice == null || !StorageAvailable)
            {
                return;
            }
            try
            {
                lock (typeof(Storage))
                {
                    ensureCorrectContainer(containerName, () =>
                    {
                        writeText(fileName, content);
                    });
                }
            }
            catch (InvalidOperationException)
            {
                storageDevice = null;
                StorageError();
            }
            catch (IOException)
            {
            }
        }

        public static void CreateDirectory(string containerName, string dirName)
        {
            if (storageDevice == null || !StorageAvailable)
            {
                return;
            }
            lock (typeof(Storage))
            {
                ensureCorrectContainer(containerName, () =>
                {
                    try
                    {
                        // This inner lock matters when the lambda runs on the open callback's
                        // thread, which holds no lock. On the calling thread, Monitor reentry lets
                        // it pass.
                        lock (typeof(Storage))
                        {
                            currentContainer.CreateDirectory(dirName);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        storageDevice = null;
                        StorageError();
                    }
                });
            }
        }

        /// <summary>
        /// Without storage this answers false at once. Otherwise the answer may arrive later on
        /// another thread, and it never arrives when the device is dropped.
        /// </summary>
        public static void FileExists(string containerName, string fileName, Action<bool> onDone)
        {
            if(storageDevice == null || !StorageAvailable)
            {
                onDone(false);
                return;
            }
            try
            {
                checkExistence(containerName, fileName, ExistenceCheck.File, onDone);
            }
            catch (InvalidOperationException)
            {
                storageDevice = null;
                StorageError();
            }
        }

        public static void DirectoryExists(string containerName, string dirName, Action<bool> onDone)
        {
            if (storageDevice == null || !StorageAvailable)
            {
                onDone(false);
                return;
            }
            try
            {
                checkExistence(containerName, dirName, ExistenceCheck.Directory, onDone);
            }
            catch (InvalidOperationException)
            {
                storageDevice = null;
                StorageError();
            }
        }

        /// <summary>
        /// Unlike the save calls, this throws when storage is unavailable and rethrows after
        /// raising StorageError. An IOException from readAllText reaches the caller when the
        /// container is already open.
        /// </summary>
        public static void Load(string containerName, string fileName, Action<string> onDone)
        {
            if (storageDevice == null || !StorageAvailable)
            {
                throw new InvalidOperationException();
            }
            lock (typeof(Storage))
            {
                try
                {
                    ensureCorrectContainer(containerName, () =>
                        {
                            lock (typeof(Storage))
                            {
                                onDone(readAllText(fileName));
                            }
                        });
                }
                catch (InvalidOperationException)
                {
                    storageDevice = null;
                    StorageError();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads every file in the container as one entry keyed by file name without extension;
        /// files with bad hashes or another store version are skipped. Without storage, cont gets
        /// an empty store.
        /// </summary>
        public static void LoadKeyValueStore(string containerName, string kvStoreVersion, Action<KeyValueStore> cont)
        {
            if (storageDevice == null || !StorageAvailable)
            {
                cont(new KeyValueStore(kvStoreVersion));
                return;
            }
            lock (typeof(Storage))
            {
                ensureCorrectContainer(containerName, () =>
                    {
                        lock (typeof(Storage))
                        {
                            // Checked again because the lambda can run after SetDevice or an error
                            // has cleared the device.
                            if (storageDevice == null || !StorageAvailable)
                            {
                                cont(new KeyValueStore(kvStoreVersion));
                                return;
                            }
                            var store = new KeyValueStore(kvStoreVersion);
                            foreach (string file in currentContainer.GetFileNames())
                            {
                                int i = 0;
                                string allText;
                                try
                                {
                                    allText = readAllText(file);
                                }
                                catch (IOException)
                                {
                                    continue;
                                }
                                catch (InvalidOperationException)
                                {
                                    storageDevice = null;
                                    StorageError();
                                    // Reading stops at the first device failure, but cont still
                                    // receives the entries read so far.
                                    break;
                                }
                                string[] lines = GameString.SplitLines(allText);
                                // readAllText has already removed the hash line, so the store
                                // version comes first. A version mismatch skips the file and keeps
                                // it on disk.
                                string version = lines[i++];
                                if (version != kvStoreVersion)
                                {
                                    continue;
                                }
                                // A second line that is not an integer makes int.Parse throw
                                // FormatException, which no catch here handles.
                                int dataVersion = int.Parse(lines[i++]);
                                string data = "";
                                // Example: lines "v", "3", "a", "b" give dataVersion 3 and data of
                                // "a" and "b", each followed by a line break.
                                while (i < lines.Length)
                                {
                                    // Lines are rejoined with the platform's line break, as
                                    // AppendLine wrote them, so data always ends with one.
                                    data += lines[i] + Environment.NewLine;
                                    i++;
                                }
                                string key = Path.GetFileNameWithoutExtension(file);
                                store.Put(key, new StoreEntry(data, dataVersion));
                            }
                            cont(store);
                        }
                    });
            }
        }

        /// <summary>
        /// Runs the directory or file query, chosen by checkType, once the named container is open,
        /// and hands the result to onDone under the lock.
        /// </summary>
        private static void checkExistence(string container, string fileName, ExistenceCheck checkType, Action<bool> onDone)
        {
            ensureCorrectContainer(container, () =>
                {
                    lock (typeof(Storage))
                    {
                        onDone(checkType == ExistenceCheck.Directory ? currentContainer.DirectoryExists(fileName) : currentContainer.FileExists(fileName));
                    }
                });
        }

        private static string readAllText(string fileName)
        {
            // OpenFile with FileMode.Open expects an existing file.
            using (var stream = currentContainer.OpenFile(fileName, FileMode.Open))
            {
                using (StreamReader sreader = new StreamReader(stream))
                {
                    string hash = sreader.ReadLine();
                    string content = sreader.ReadToEnd();
                    string newHash = createHash(content);
                    // A hash mismatch is reported as an IOException, so callers treat a damaged
                    // file like an unreadable one.
                    if (hash != newHash)
                    {
                        throw new IOException();
                    }
                    return content;
                }
            }
        }

        private static void writeText(string fileName, string content)
        {
            // FileMode.Create replaces any existing file of that name.
            using (var stream = currentContainer.OpenFile(fileName, FileMode.Create))
            {
                using (StreamWriter swriter = new StreamWriter(stream))
                {
                    string hash = createHash(content);
                    // The hash covers exactly the text written after this line, which is what
                    // readAllText hashes again.
                    swriter.WriteLine(hash);
                    swriter.Write(content);
                }
            }
        }

        private static void ensureCorrectContainer(string containerName, Action onDone)
        {
            // The container is matched by DisplayName. With the same name, onDone runs at once on
            // the caller's thread. Example: with "A" open, a request for "B" closes "A" on a pool
            // thread, begins opening "B", and runs onDone in the open callback.
            if (currentContainer == null || currentContainer.DisplayName != containerName)
            {
                closeContainer(() =>
                {
                    openContainer(containerName, onDone);
                });
            }
            else
            {
                onDone();
            }
        }

        private static void openContainer(string containerName, Action onDone)
        {
            try
            {
                storageDevice.BeginOpenContainer(containerName, ar =>
                {
                    try
                    {
                        // onDone runs inside this try, so failures in the caller's work are
                        // handled by these catches too.
                        currentContainer = storageDevice.EndOpenContainer(ar);
                        onDone();
                    }
                    catch (InvalidOperationException)
                    {
                        storageDevice = null;
                        currentContainer = null;
                        StorageError();
                    }
                    catch (IOException)
                    {
                        // A missing or damaged file is swallowed here, as the callers catch it
                        // when the container is already open, so it cannot end the process.
                    }
                }, null);
            }
            catch (InvalidOperationException)
            {
                // A synchronous failure clears the container and rethrows to the caller's catch.
                currentContainer = null;
                throw;
            }
        }

        /// <summary>
        /// Disposal runs on a pool thread and onDone follows there, so callers cannot assume it
        /// completes before returning. Both run under the lock that the other container calls
        /// take, so none of them uses or reopens the container in between.
        /// </summary>
        private static void closeContainer(Action onDone)
        {
            if (currentContainer == null)
            {
                // With no open container, onDone runs synchronously on the caller's thread.
                onDone();
                return;
            }
            ThreadPool.QueueUserWorkItem(x =>
            {
                lock (typeof(Storage))
                {
                    try
                    {
                        currentContainer.Dispose();
                        while (!currentContainer.IsDisposed) ;
                    }
                    finally
                    {
                        // Clearing the field in finally keeps a failed Dispose from leaving a
                        // stale container. The exception still escapes, and onDone is then
                        // skipped.
                        currentContainer = null;
                    }
                    onDone();
                }
            });
        }

        /// <summary>
        /// An MD5 of the UTF-8 text: the same text gives the same hash in every process.
        /// </summary>
        private static string createHash(string text)
        {
            // Convert.ToHexString yields 32 uppercase hex digits for the 16-byte MD5, compared as
            // a string in readAllText.
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}

// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame lacks: one storage device, a
// folder on disk named by the environment variable XNA_STORAGE_DIR (by default "XnaStorage" under
// the user's local data folder), with each container a subfolder of it. Real file I/O; only the
// members the game calls. Every Begin call completes at once and runs its callback on the caller's
// thread.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string root;

        /// <summary>
        /// Never raised: the one device stays connected.
        /// </summary>
        public static event EventHandler<EventArgs> DeviceChanged;

        private StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected { get { return true; } }

        /// <summary>
        /// There is one device, so the selector picks it without asking.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            var root = Environment.GetEnvironmentVariable("XNA_STORAGE_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XnaStorage");
            return complete(new StorageDevice(root), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            var path = Path.Combine(root, displayName);
            Directory.CreateDirectory(path);
            return complete(new StorageContainer(displayName, path), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult complete<T>(T value, AsyncCallback callback)
        {
            var result = Task.FromResult(value);
            if (callback != null)
                callback(result);
            return result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string displayName, string path)
        {
            DisplayName = displayName;
            this.path = path;
        }

        public string DisplayName { get; private set; }
        public bool IsDisposed { get; private set; }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(path, file), mode);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(path, file));
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(Path.Combine(path, directory));
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(Path.Combine(path, directory));
        }

        /// <summary>
        /// The names of the files at the container's root, relative to it.
        /// </summary>
        public string[] GetFileNames()
        {
            return Directory.GetFiles(path).Select(Path.GetFileName).ToArray();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

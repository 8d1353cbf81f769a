// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Storage), which is not to be had: one device,
// always connected, whose container "name" is the folder SavedGames/name under the user's home folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice() { }
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(home, "SavedGames", titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path) { Path = path; }
        public string Path { get; private set; }
        public void Dispose() { }
    }
}

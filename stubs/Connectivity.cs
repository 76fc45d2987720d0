// Stand-in for the Windows Phone SDK's Microsoft.SmartDevice.Connectivity and the emulator or phone
// behind it: each device keeps its installed applications in a folder of its own under the temp path.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    public class DatastoreManager
    {
        /// <summary>
        /// The locale id is ignored in this stub, whereas the SDK's DatastoreManager uses it to
        /// choose the locale of the device datastore it reads.
        /// </summary>
        public DatastoreManager(int localeId)
        {
        }

        public IEnumerable<Platform> GetPlatforms() => new[] { new Platform() };
    }

    public class Platform
    {
        public string Name => "Windows Phone 7";

        public IEnumerable<Device> GetDevices() => new[] { new Device("Windows Phone Emulator"), new Device("Windows Phone Device") };
    }

    public class Device
    {
        private readonly string folder;

        internal Device(string name)
        {
            Name = name;
            folder = Path.Combine(Path.GetTempPath(), "WindowsPhoneStandIn", name);
        }

        public string Name { get; }

        /// <summary>
        /// Connect here only creates the device folder, whereas the SDK's Connect opens a
        /// connection to the emulator or phone.
        /// </summary>
        public void Connect() => Directory.CreateDirectory(folder);

        public bool IsApplicationInstalled(Guid productId) => Directory.Exists(ApplicationFolder(productId));

        public RemoteApplication GetApplication(Guid productId) => new RemoteApplication(ApplicationFolder(productId));

        private string ApplicationFolder(Guid productId) => Path.Combine(folder, productId.ToString());

        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath)
        {
            if (IsApplicationInstalled(productId))
                throw new InvalidOperationException("Already installed.");

            string application = Directory.CreateDirectory(ApplicationFolder(productId)).FullName;
            try
            {
                File.Copy(xapPath, Path.Combine(application, Path.GetFileName(xapPath)));
                File.Copy(iconPath, Path.Combine(application, Path.GetFileName(iconPath)));
            }
            catch
            {
                Directory.Delete(application, true);
                throw;
            }
            return new RemoteApplication(application);
        }
    }

    public class RemoteApplication
    {
        private readonly string folder;

        internal RemoteApplication(string folder) => this.folder = folder;

        public void Uninstall() => Directory.Delete(folder, true);

        public void Launch()
        {
            if (!Directory.Exists(folder))
                throw new InvalidOperationException("Not installed.");
            File.WriteAllText(Path.Combine(folder, "launched"), DateTime.Now.ToString("o"));
        }
    }
}

/*
 * Installs and launches a XAP package on a Windows Phone 7 emulator or device, using the paths,
 * application id and target given on the command line. Main stores the arguments in static fields,
 * then LaunchApp finds the device, connects, removes any copy already installed under that id,
 * installs the package and launches it. Any failure inside LaunchApp is printed and sets exit code
 * 1.
 */
using System;
using System.Linq;
using Microsoft.SmartDevice.Connectivity;

namespace Emulator
{
    class Program
    {
        /// <summary>
        /// Set once by Main before LaunchApp runs; LaunchApp reads them rather than taking
        /// parameters.
        /// </summary>
        private static string xapFile;
        private static string applicationId;
        private static string iconPath;
        private static bool useEmulator;

        static void Main(string[] args)
        {
            // Expects at least four arguments: XAP path, icon path, application GUID, target;
            // fewer throws here, outside LaunchApp's handler.
            xapFile = args[0];
            applicationId = args[2];
            iconPath = args[1];

            // Only the exact, case-sensitive "emulator" selects the emulator; "Emulator" or
            // "device" pick the physical device.
            if (args[3].Equals("emulator"))
            {
                useEmulator = true;
            }
            else
            {
                useEmulator = false;
            }

            // The target text is used only in console messages.
            LaunchApp(args[3]);
        }

        private static void LaunchApp(string target)
        {

            try
            {
                // Get a reference to the Windows Phone 7 platform.
                DatastoreManager dm = new DatastoreManager(1033);
                Platform wp7 = dm.GetPlatforms().Single(p => p.Name == "Windows Phone 7");

                // Get a reference to the Windows Phone 7 emulator or device.
                Device wp = null;
                if (useEmulator)
                {
                    try
                    {
                        // If no single device has this name, Single throws and the second emulator
                        // name is tried; a second failure reaches the outer catch.
                        wp = wp7.GetDevices().Single(d => d.Name == "Windows Phone 7 Emulator");
                    }
                    catch (Exception)
                    {
                        try
                        {
                            wp = wp7.GetDevices().Single(d => d.Name == "Windows Phone Emulator");
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
                else
                    wp = wp7.GetDevices().Single(d => d.Name == "Windows Phone Device");


                // Connect to the Windows Phone emulator or device.
                Console.WriteLine("Connecting to Windows Phone 7 " + target + "...");
                wp.Connect();
                Console.WriteLine("Connected to Windows Phone 7 " + target + ".");

                // A malformed id makes Guid.Parse throw, ending the run with exit code 1 after
                // connecting.
                Guid appGuid = Guid.Parse(applicationId);

                RemoteApplication app;
                // Removing an existing copy first means the install below never meets an installed
                // copy with this id.
                if (wp.IsApplicationInstalled(appGuid))
                {
                    app = wp.GetApplication(appGuid);
                    app.Uninstall();
                }

                Console.WriteLine("Installing application to Windows Phone 7 " + target + "...");
                app = wp.InstallApplication(appGuid, appGuid, "ZendStudio", iconPath, xapFile);
                Console.WriteLine("Installed application to Windows Phone 7 " + target + ".");

                Console.WriteLine("Launching application on Windows Phone 7 " + target + "...");
                app.Launch();
                Console.WriteLine("Launched application on Windows Phone 7 " + target + ".");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                // A successful run leaves the default exit code 0.
                Environment.ExitCode = 1;
            }
        }
    }
}

/*
 * Runs the Emulator program's entry point in the same process with the console redirected, then
 * checks both its last output line and the per-device folders that the Connectivity stub writes
 * under the temp path. Each test uses a fresh Guid as product id, so installs from different tests
 * or earlier runs never share a folder.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Emulator.Tests
{
    // One class: the tests share the console.
    public class ProgramTests
    {
        private const string Emulator = "Windows Phone Emulator";

        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            // DoNotWrapExceptions lets an exception thrown by Main reach the caller as its own
            // type instead of a TargetInvocationException, which FewerThanFourArgumentsThrow
            // depends on.
            Assembly.Load("Emulator").EntryPoint.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args }, null);
            // TrimEnd removes the trailing newline so EndsWith can match the last printed line.
            return output.ToString().TrimEnd();
        }

        private static string[] Arguments(Guid id, string target, string package = "package")
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "deploy-" + id)).FullName;
            File.WriteAllText(Path.Combine(folder, "app.xap"), package);
            File.WriteAllText(Path.Combine(folder, "icon.png"), "icon");
            // The order is xap path, icon path, product id, then the target word, "emulator" or
            // "device".
            return new[] { Path.Combine(folder, "app.xap"), Path.Combine(folder, "icon.png"), id.ToString(), target };
        }

        /// <summary>
        /// Follows the stub's layout of temp path, device name, product id; with no file name it
        /// gives the application folder itself.
        /// </summary>
        private static string Installed(string device, Guid id, string file = "") =>
            Path.Combine(Path.GetTempPath(), "WindowsPhoneStandIn", device, id.ToString(), file);

        [Fact]
        public void DeploysToTheEmulator()
        {
            Guid id = Guid.NewGuid();
            Assert.EndsWith("Launched application on Windows Phone 7 emulator.", Run(Arguments(id, "emulator")));
            Assert.True(File.Exists(Installed(Emulator, id, "launched")));
        }

        [Fact]
        public void DeploysToThePhone()
        {
            Guid id = Guid.NewGuid();
            Assert.EndsWith("Launched application on Windows Phone 7 device.", Run(Arguments(id, "device")));
            Assert.True(File.Exists(Installed("Windows Phone Device", id, "launched")));
            Assert.False(Directory.Exists(Installed(Emulator, id)));
        }

        [Fact]
        public void DeployingAgainReplacesTheEarlierInstall()
        {
            Guid id = Guid.NewGuid();
            Run(Arguments(id, "emulator", "first"));
            // The stub throws when the product is already installed, so this run only succeeds if
            // the program replaces the earlier install.
            string output = Run(Arguments(id, "emulator", "second"));
            Assert.DoesNotContain("Exception: ", output);
            Assert.EndsWith("Launched application on Windows Phone 7 emulator.", output);
            Assert.Equal("second", File.ReadAllText(Installed(Emulator, id, "app.xap")));
        }

        [Fact]
        public void AFailingStepIsReported()
        {
            Guid id = Guid.NewGuid();
            string[] arguments = Arguments(id, "emulator");
            arguments[0] += ".missing";
            string output = Run(arguments);
            Assert.Single(output.Split('\n'), line => line.StartsWith("Exception: "));
            Assert.DoesNotContain("Launched", output);
            Assert.False(Directory.Exists(Installed(Emulator, id)));
        }

        [Fact]
        public void FewerThanFourArgumentsThrow()
        {
            Assert.Throws<IndexOutOfRangeException>(() => Run("app.xap"));
        }
    }
}

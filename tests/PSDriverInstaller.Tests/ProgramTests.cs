/*
 * Each test runs PSDriverInstaller.exe under mono with one flag and the install folder, then
 * checks the text files it leaves under a temporary WINDIR. xUnit builds a new instance per test,
 * so the field initializer gives each test its own temp directory, the constructor fills it with a
 * copy of stubs/install, and Dispose deletes it. A test seeds the endpoint listing and the
 * activator, calls Run and compares the files afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PSDriverInstaller.Tests
{
    /// <summary>
    /// Runs PSDriverInstaller.exe under mono as its installer calls it, on a temp copy of
    /// stubs/install and a temp WINDIR, where the stand-ins keep the audio endpoints.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Endpoint lines hold an instance id, a tab and a friendly name; this one belongs to no
        /// driver, so every flag must leave it in place.
        /// </summary>
        const string Other = "HDAUDIO\\FUNC_01\tSpeakers (Realtek Audio)";
        /// <summary>
        /// Install must leave this exact line, replacing the older "1.0" name seeded in the first
        /// test.
        /// </summary>
        const string Driver = "*MSVADSimple\tProfound Sound Audio Device";

        readonly string temp = Directory.CreateTempSubdirectory("psdriverinstaller").FullName;

        string Install => Path.Combine(temp, "install");
        string Endpoints => Path.Combine(temp, "audio-endpoints");
        string DefaultEndpoint => Path.Combine(temp, "default-endpoint");
        /// <summary>
        /// Because WINDIR is set to temp, the program writes the activator to temp/Sysnative.
        /// </summary>
        string Activator => Path.Combine(temp, "Sysnative", "ProfoundSoundActivator.dat");

        public ProgramTests()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the build output until it reaches a folder that holds stubs.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }
            string stubs = Path.Combine(root, "stubs", "install");
            foreach (string file in Directory.GetFiles(stubs, "*", SearchOption.AllDirectories))
            {
                // Keeps the relative layout, so stubs/install/Driver64/ProfoundSound.inf lands at
                // temp/install/Driver64/ProfoundSound.inf.
                string copy = Path.Combine(Install, Path.GetRelativePath(stubs, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The tests write the old activator here before Run, so the folder must already exist.
            Directory.CreateDirectory(Path.Combine(temp, "Sysnative"));
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        int Run(string flag)
        {
            var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PSDriverInstaller.exe"));
            start.ArgumentList.Add(flag);
            start.ArgumentList.Add(Install);
            start.Environment["WINDIR"] = temp;
            using (Process p = Process.Start(start))
            {
                // The tools that the program starts and does not wait for write to these streams
                // too, so reading them to their end waits for those tools as well.
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void InstallReplacesTheDriverAndMakesItTheDefault()
        {
            File.WriteAllLines(Endpoints, new[] { Other, "*MSVADSimple\tProfound Sound Audio Device 1.0" });
            File.WriteAllText(Activator, "older activator");

            Assert.Equal(0, Run("-i"));

            Assert.Equal(new[] { Other, Driver }, File.ReadAllLines(Endpoints));
            // The installed activator must match the copy in the install folder byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Install, "ProfoundSoundActivator.dat")), File.ReadAllBytes(Activator));
            Assert.Equal(new[] { Driver }, File.ReadAllLines(DefaultEndpoint));
        }

        [Fact]
        public void UninstallRemovesTheDriverAndTheActivator()
        {
            File.WriteAllLines(Endpoints, new[] { Other, Driver });
            File.WriteAllText(Activator, "");

            Assert.Equal(0, Run("-u"));

            Assert.Equal(new[] { Other }, File.ReadAllLines(Endpoints));
            Assert.False(File.Exists(Activator));
        }

        [Fact]
        public void InstallGoesOnWhenTheListingNamesNoDriverEndpoint()
        {
            // With the inf removed, install still exits 0 and copies the activator, but it neither
            // changes the listing nor writes a default endpoint.
            File.Delete(Path.Combine(Install, "Driver64", "ProfoundSound.inf"));
            File.WriteAllLines(Endpoints, new[] { Other });

            Assert.Equal(0, Run("-i"));

            Assert.Equal(new[] { Other }, File.ReadAllLines(Endpoints));
            Assert.True(File.Exists(Activator));
            Assert.False(File.Exists(DefaultEndpoint));
        }

        [Fact]
        public void AnotherFlagChangesNothing()
        {
            File.WriteAllLines(Endpoints, new[] { Other, Driver });
            File.WriteAllText(Activator, "older activator");

            // An unknown flag still exits 0 and leaves every file as seeded.
            Assert.Equal(0, Run("-x"));

            Assert.Equal(new[] { Other, Driver }, File.ReadAllLines(Endpoints));
            Assert.Equal("older activator", File.ReadAllText(Activator));
            Assert.False(File.Exists(DefaultEndpoint));
        }
    }
}

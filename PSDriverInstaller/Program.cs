/*
 * Installs or removes a virtual audio driver by running a bundled helper executable, chosen from a
 * 32-bit or 64-bit driver subfolder of the install folder given as the second argument. Install
 * first removes any existing copy of the driver. It then replaces an activator data file in the
 * system folder and installs the driver. Finally it runs an audio-interface tool once to list
 * devices, takes the id of the matching device from that output, and starts the tool again with
 * that id. Uninstall runs the same removal and deletes the activator file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace PSDriverInstaller
{
    class Program
    {
        /// <summary>
        /// The first argument must exactly match "-i" (install) or "-u" (uninstall),
        /// case-sensitively, and any other value does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            //psdriverinstall.exe remove <driverid>
            //psdriverinstall.exe install <driverinffile> <driverid>

            if (String.Compare(args[0], "-i") == 0) //Install the driver, needs params (install folder)
            {
                string driverFolder;
                
                string sysFolder;
                // Sysnative lets a 32-bit process on 64-bit Windows reach the real System32
                // instead of being redirected to SysWOW64.
                if (Environment.Is64BitOperatingSystem)
                {
                    driverFolder = Path.Combine(args[1], "Driver64");
                    sysFolder = Path.Combine(Environment.ExpandEnvironmentVariables("%WINDIR%"), "Sysnative");
                }
                else
                {
                    driverFolder = Path.Combine(args[1], "Driver32");
                    sysFolder = Environment.SystemDirectory;
                }

                Process p = new Process();
                // Waiting for the removal keeps it from overlapping the install below. A failure
                // here is only printed, and the install still goes ahead.
                try
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = driverFolder + "\\psdriverinstall.exe";
                    p.StartInfo.Arguments = "remove *MSVADSimple";
                    p.StartInfo.Verb = "runas";
                    p.StartInfo.WorkingDirectory = driverFolder;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    p.WaitForExit();
                }
                catch (Exception e1)
                {
                    System.Console.WriteLine(e1.Message);
                }

                // File.Copy without overwrite throws if the target exists, so the old copy is
                // deleted first. File.Delete does nothing if the file is missing.
                File.Delete(Path.Combine(sysFolder, "ProfoundSoundActivator.dat"));
                string activatorFilename = Path.Combine(args[1], "ProfoundSoundActivator.dat");
                File.Copy(activatorFilename, Path.Combine(sysFolder, "ProfoundSoundActivator.dat"));

                // This reuses the same Process object with install arguments. It is the only
                // failure in this program that sets a nonzero exit code.
                try
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = driverFolder + "\\psdriverinstall.exe";
                    p.StartInfo.Arguments = "install ProfoundSound.inf *MSVADSimple";
                    p.StartInfo.Verb = "runas";
                    p.StartInfo.WorkingDirectory = driverFolder;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    p.WaitForExit();
                }
                catch (Exception e2)
                {
                    System.Console.WriteLine(e2.Message);
                    Environment.ExitCode = 1;
                }

                // The audio-interface tool sits in the install folder root, not in the driver
                // subfolder.
                driverFolder = args[1];
                Process p2 = new Process();
                try
                {
                    p2.StartInfo.UseShellExecute = false;
                    p2.StartInfo.FileName = driverFolder + "\\SoundSwitch.AudioInterface.exe";
                    p2.StartInfo.Arguments = "";
                    p2.StartInfo.Verb = "runas";
                    p2.StartInfo.WorkingDirectory = driverFolder;
                    p2.StartInfo.CreateNoWindow = true;
                    p2.StartInfo.RedirectStandardOutput = true;
                    p2.Start();
                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // block the child process while this process waits.
                    string result = p2.StandardOutput.ReadToEnd();
                    p2.WaitForExit();
                    int psAudioId = ParseEndpointOutput(result);
                    // The second launch passes only the parsed id and is not waited on. If no
                    // device matched, the id passed is 0.
                    p2.StartInfo.Arguments = psAudioId.ToString();
                    p2.Start();
                }
                catch (Exception e2)
                {
                    System.Console.WriteLine(e2.Message);
                }
            }
            else if (String.Compare(args[0], "-u") == 0) //Uninstall the driver, needs params (install folder)
            {
                string driverFolder = args[1];
                string sysFolder;

                if (Environment.Is64BitOperatingSystem)
                {
                    driverFolder = Path.Combine(args[1], "Driver64");
                    sysFolder = Path.Combine(Environment.ExpandEnvironmentVariables("%WINDIR%"), "Sysnative");
                }
                else
                {
                    driverFolder = Path.Combine(args[1], "Driver32");
                    sysFolder = Environment.SystemDirectory;
                }


                // Unlike install, this removal is not waited on, so the delete below can run while
                // removal is still in progress.
                Process p = new Process();
                try
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = driverFolder + "\\psdriverinstall.exe";
                    p.StartInfo.Arguments = "remove *MSVADSimple";
                    p.StartInfo.Verb = "runas";
                    p.StartInfo.WorkingDirectory = driverFolder;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                }
                catch (Exception e1)
                {
                    System.Console.WriteLine(e1.Message);
                }

                File.Delete(Path.Combine(sysFolder, "ProfoundSoundActivator.dat"));
            }
        }

        /// <summary>
        /// Returns the first run of digits on the first line containing the device name. For
        /// example, the line "12 &lt;device name&gt;" yields 12. A matching line with no digits
        /// makes Convert.ToInt32 throw FormatException, which the caller's catch prints.
        /// </summary>
        private static int ParseEndpointOutput(string output)
        {
            Regex ifaceRegex = new Regex("Profound Sound Audio Device");
            Regex idRegex = new Regex("(?<id>[0-9]+)");
            foreach (string device in output.Split('\n'))
            {
                Match ifaceMatch = ifaceRegex.Match(device);
                if (ifaceMatch.Success == true)
                {
                    Match idMatch = idRegex.Match(device);
                    int id = Convert.ToInt32(idMatch.Groups["id"].Value);
                    return id;
                }
            }
            // No line named the device.
            return 0;
        }
    }
}

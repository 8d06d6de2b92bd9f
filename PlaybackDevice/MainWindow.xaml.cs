/*
 * Fills a list with the working sound devices that WMI reports and preselects the one whose name
 * is stored in a machine-wide registry value. Picking another entry writes its name to that value,
 * waits until the value reads back, and then restarts a named Windows service, polling until it
 * reports Running. The init flag keeps the selection handler idle while the constructor fills the
 * list. Failures are shown in a Message dialog, with a run-as-administrator hint when the error
 * text mentions a registry key.
 */
namespace PlaybackDevice
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Microsoft.Win32;
    using System.ServiceProcess;
    using System.Text.RegularExpressions;
    using System.Threading;  //needed for the sleep function
    using System.Management; // needed to query WMI
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True only while the constructor fills the list, so that preselecting the saved device
        /// does not trigger the registry write and service restart in listBox1_SelectionChanged.
        /// </summary>
        bool init;

        public MainWindow()
        {
            InitializeComponent();
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Index 0 of GetCommandLineArgs is the program path, so this needs the first real
            // argument to be exactly "Start"; nothing returns here, so the rest of the constructor
            // still runs after Close.
            if (commandLineArgs.Length < 2 || commandLineArgs[1] != "Start") { Close(); } //for security

            string PV_KeyLocal = "HKEY_LOCAL_MACHINE";
            string PV_KeySub = @"Software\NordaNex";
            string PV_Key = "SoundDevice";
            string PV_KeyPath = PV_KeyLocal + "\\" + PV_KeySub;
            // Registry.GetValue gives the default "none" when the value name is missing and null
            // when the key is missing; Convert.ToString turns that null into an empty string, so
            // neither case matches a device name.
            string PV_KeyValue = "";
            // get current setting
            PV_KeyValue = Convert.ToString(Registry.GetValue(PV_KeyPath, PV_Key, "none"));
            init = true;


            var searcher = new ManagementObjectSearcher("select * from Win32_SoundDevice");

            foreach (ManagementObject mo in searcher.Get())
            {
                string DeviceID = mo.GetPropertyValue("DeviceId").ToString();
                string Name = mo.GetPropertyValue("Name").ToString();
                string SystemCreationClassName = mo.GetPropertyValue("SystemCreationClassName").ToString();
                string Status = mo.GetPropertyValue("Status").ToString();

                // Case-insensitive search for a fixed vendor name; a new Regex is built for each
                // device.
                Regex Special_reg_name = new Regex("NordaNex", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                MatchCollection Special_mc_name = Special_reg_name.Matches(Name);

                // A device is listed only if its Status is "OK" and the pattern does not occur
                // exactly once in its Name; for example, a name with the vendor word once is left
                // out.
                if (!(Special_mc_name.Count == 1) & Status == "OK")
                {
                    listBox1.Items.Add(Name);
                    // Exact, case-sensitive match against the stored name; the resulting
                    // SelectionChanged is ignored because init is still true.
                    if (PV_KeyValue == Name)
                    {
                        listBox1.SelectedItem = Name;
                    }
                }
            }

            init = false;
        }

        /// <summary>
        /// Does nothing while init is set; otherwise it runs on the UI thread, so every Sleep below
        /// blocks the window, hence the wait cursor.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init)
            {
                Cursor storeCursor;
                storeCursor = this.Cursor;
                this.Cursor = Cursors.Wait;
                try
                {

                    string PV_KeyLocal = "HKEY_LOCAL_MACHINE";
                    string PV_KeySub = @"Software\NordaNex";
                    string PV_Key = "SoundDevice";
                    string PV_KeyPath = PV_KeyLocal + "\\" + PV_KeySub;
                    string PV_KeyValue = "";
                    int PV_loop;

                    string DeviceName = listBox1.SelectedItem.ToString();

                    // Writing under HKEY_LOCAL_MACHINE needs write access to that key; the
                    // exception from a failed write lands in the catch below, which looks for
                    // "registry key" in its message.
                    Registry.SetValue(PV_KeyPath, PV_Key, DeviceName);

                    Thread.Sleep(1000);
                    // After a one-second pause, reads the value back up to 100 times, 100 ms apart
                    // (about 10 s), stopping as soon as it equals DeviceName.
                    for (PV_loop = 0; (PV_KeyValue != DeviceName & PV_loop < 100); PV_loop = PV_loop + 1)
                    {
                        PV_KeyValue = Convert.ToString(Registry.GetValue(PV_KeyPath, PV_Key, "none"));
                        Thread.Sleep(100);
                    }

                    PV_loop = 0;
                    if (PV_loop < 100)
                    {
                        ServiceController[] services = ServiceController.GetServices();
                        // Walks every installed service and acts only on an exact ServiceName
                        // match; if none matches, the method just restores the cursor.
                        foreach (ServiceController service in services)
                        {
                            if (service.ServiceName == "NordaNex Service")
                            {
                                ServiceController sc1 = new ServiceController("NordaNex Service");

                                // Only a service that can take a stop now is stopped; a stopped one goes
                                // straight to the start.
                                if (sc1.CanStop)
                                {
                                    sc1.Stop();
                                    // Rechecks once a second until Refresh reports Stopped; this
                                    // wait has no upper bound.
                                    while ((!(sc1.Status == ServiceControllerStatus.Stopped) | sc1.Status == ServiceControllerStatus.StopPending))
                                    {
                                        Thread.Sleep(1000);
                                        sc1.Refresh();
                                    }
                                }

                                // Polls up to 100 times one second apart, about 100 s, stopping as soon
                                // as the service reports Running; Start is sent only while it is Stopped.
                                for (PV_loop = 0; (!(sc1.Status == ServiceControllerStatus.Running) & PV_loop < 100); PV_loop = PV_loop + 1)
                                {
                                    if (sc1.Status == ServiceControllerStatus.Stopped)
                                    {
                                        sc1.Start();
                                    }
                                    Thread.Sleep(1000);
                                    sc1.Refresh();
                                }
                                Thread.Sleep(1000);
                                sc1.Refresh();
                                // PV_loop reaches 100 only when the start loop ran out without
                                // seeing Running.
                                if (PV_loop >= 100)
                                {
                                    string Information = "Could not Start the Service.";
                                    string Information1 = "\nThe device may be disabled or not connected.";
                                    // ShowDialog is modal, so the handler waits here until the
                                    // user closes the dialog.
                                    Message MessageWindow = new Message(Information, Information1); //Create Message box
                                    MessageWindow.IsEnabled = true;
                                    MessageWindow.ShowDialog(); // open Message Box
                                }
                            }
                        }
                    }
                    this.Cursor = storeCursor;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    // Exactly one case-insensitive occurrence of "registry key" in the exception
                    // message selects the administrator hint; any other message is shown as it is.
                    Regex reg = new Regex("registry key", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    MatchCollection mc = reg.Matches(error);
                    string Information;
                    string Information1;
        
                    if (mc.Count == 1)
                    {
                        Information = "This feature requires cSharp to be run as an Administrator.";
                        Information1 = "\nClose cSharp then right click on the cSharp shortcut and choose Run as administrator.\n\nIf you use this feature frequently then you can choose the run as administrator option under the shortcut Properties->Compatibility";
                    }
                    else
                    {
                        Information = error;
                        Information1 = "\nContact support for help.";
                    }
 
                    Message MessageWindow = new Message(Information, Information1); //Create Message box
                    MessageWindow.IsEnabled = true;
                    MessageWindow.ShowDialog(); // open Message Box

                    // Restores the cursor saved before the try, since the restore at the end of
                    // the try is skipped when an exception is thrown.
                    this.Cursor = storeCursor;

                }

            }
        }
        private void Close_button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Minimize_button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// DragMove needs the left button held down, which holds inside this MouseLeftButtonDown
        /// handler.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)   //allow window to be moved if use lower tool bar
        {
            this.DragMove();
        }
    }
}

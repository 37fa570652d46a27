/*
 * Checks a Thunderbolt controller's firmware from inside the main window's constructor and reports
 * through console text and the process exit code. The constructor first probes WMI to set
 * rtd3enable, which decides whether controller power is forced on and off. It then checks the
 * power-management driver and BIOS support through TBT_Control before reading the controller name,
 * NVM version and build ID into shared fields. Those reads come from an external detection tool
 * run through cmd.exe and from the FwUpdateAPI WMI classes. compare then matches the values
 * against a reference text file named by the first command-line argument and ends the process with
 * the result. The shared Process p, the shared fields and tbtControl are reused across steps, so
 * the constructor's call order must be kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using FwUpdateAPI;
using Microsoft.Win32;
using System.ComponentModel;
using System.Timers;


namespace Detect
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        //main variables
        public int tbtstatus = 0;
        /// <summary>
        /// 1 when WMI lists a Plug and Play device whose name contains "Thunderbolt", otherwise 0,
        /// and 0 once get_PD_Build_ID has forced power on; only the value 0 makes tbton and tbtoff
        /// force controller power through TBT_Control.
        /// </summary>
        public int rtd3enable = 0;
        /// <summary>
        /// Set by get_PD_Build_ID to the first controller that LoadControllers returns; only that
        /// controller's build ID is read.
        /// </summary>
        public FwUpdateAPI.SdkTbtBase CurrentController { private get; set; }

        //Function to detect whether device is RTD3 (xx50) or RTD2(xx20)
        public void Detect_RTD3()
        {
            // Any exception from the WMI query or the loop falls to the catch below, so a failed
            // query counts as the RTD2 case.
            try
            {
                // Enumerates every Plug and Play device through WMI; the query is not narrowed, so
                // the name test below does the filtering.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    // A device whose Name property is null gives an empty name and the scan goes on.
                    string name = Convert.ToString(obj["Name"]);
                    // The substring test is case-sensitive, so a device named with "thunderbolt"
                    // in lower case does not count.
                    if (name.IndexOf("Thunderbolt") >= 0)
                    {
                        rtd3enable = 1;//RTD3
                        // One matching device is enough, so the scan stops at the first match.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // An exception can only come before a match, because the loop breaks right after
                // setting 1, so this keeps the starting value 0.
                rtd3enable = 0;//RTD2
            }
        }

        /// <summary>
        /// All work runs in the constructor, and each step can end the process through exit or
        /// Environment.Exit. Codes seen: 3000 from the driver check, 1 when tbtstatus marks BIOS
        /// trouble, -1 on read failures, and compare's 0, 1 or -1 result.
        /// </summary>
        public MainWindow()
        {
            // Must run before tbton and tbtoff, because both read rtd3enable to decide whether to
            // force power.
            Detect_RTD3();
            InitializeComponent();
            // tbtcheck may exit the process itself with 3000 when the power-management driver
            // check fails; otherwise it leaves 0 or 1 in tbtstatus.
            tbtcheck();
            // tbtstatus is 1 when the BIOS interface, force-power or PD reset query failed or the
            // TBT_Control call raised a Win32Exception.
            if (tbtstatus == 1)
            {
                exit(tbtstatus);
            }
            // Power must be on before the controller can be enumerated and queried in command_rec.
            tbton();
            // command_rec reads the project name, repeats the controller reads and calls compare,
            // which always ends the process with its result code.
            command_rec();
            get_controllers();
            get_currentNVM();
            get_PD_Build_ID();
            tbtoff();
            exit(0);
        }

        /// <summary>
        /// True for a null array or one of length 0; command_rec uses it to tell a run with no
        /// product argument.
        /// </summary>
        public static bool IsNullOrEmpty<T>(T[] array)
        {
            return (array == null || array.Length == 0);

        }

        //Recevie the para from the commands
        public void command_rec()
        {
            try
            {
                // Skip(1) drops the executable path, which GetCommandLineArgs returns first, so
                // userArgs[0] is the first real argument.
                string[] userArgs = Environment.GetCommandLineArgs().Skip(1).ToArray();//retrive all the arguments

                //If arguments is null (arg[0]), set project = "LCFCTESTONLY" to exit the app
                if (IsNullOrEmpty(userArgs))
                {
                    // The leading space does no harm, because compare tests the marker with
                    // EndsWith rather than equality.
                    project = " LCFCTESTONLY";
                }
                else
                {
                    // Only the first argument is used, and it is upper-cased here; compare
                    // lowercases it again to build the reference file name, so "v530" and "V530"
                    // give the same path.
                    project = userArgs[0].ToUpper();//The product (EX : V530, S230)
                }

                // These reads fill controller, nvm and build_id, which compare needs;
                // get_currentNVM depends on controller, so the order must stay.
                get_controllers();
                get_currentNVM();
                get_PD_Build_ID();
                compare();
                tbtoff();
            }
            catch (Exception ex)
            {
                // The exception type is tested by its full name string; an
                // IndexOutOfRangeException does not exit here but falls through to tbtoff and
                // returns to the constructor.
                if (ex.GetType().ToString() != "System.IndexOutOfRangeException")//Restrict App to enter Index out of Range
                {
                    Environment.Exit(-1);
                    tbtoff();
                }
                tbtoff();
            }

        }

        /// <summary>
        /// Exit code set by compare: 0 when the reference file is newer, 1 when the controller is
        /// at or above it, -1 when compare fails; it stays 0 on the marker and missing-file paths.
        /// </summary>
        int compare_result = 0;//var for detecting the result of the build ID and NVM version compare
        /// <summary>
        /// Product name from the first argument, or the test-only marker when there is none.
        /// </summary>
        string project;//var for user commanding type
        /// <summary>
        /// Shared by get_controllers and get_currentNVM; each call reassigns StartInfo and calls
        /// Close after reading, which lets the same object be started again.
        /// </summary>
        Process p = new Process();//running the commands
        /// <summary>
        /// Holds the last tool command line built by get_controllers or get_currentNVM.
        /// </summary>
        string command;//Store the command 
        /// <summary>
        /// Output of the enumerate command with its last two characters removed; get_currentNVM
        /// strips its quotes and quotes it again as one argument.
        /// </summary>
        string controller;
        /// <summary>
        /// Holds the trimmed NVM output such as "30.25"; compare overwrites it with only the part
        /// before the first dot.
        /// </summary>
        string nvm;//to store NVM version from FWDetectCMD
        /// <summary>
        /// Build ID string from the controller; compare parses the two characters at index 5 and 6
        /// as an integer.
        /// </summary>
        string build_id;//to store Build ID from the controller
        string message;

        public int PM_CHECK()
        {
            string pm = "1.67.12.19";

            // These seven-element arrays are replaced by the Split results below, so their initial
            // size plays no part in the comparison.
            string[] tbt_system_fileversion = new string[7] { "", "", "", "", "", "", "" };
            string[] tbt_arguments_fileversion = new string[7] { "", "", "", "", "", "", "" };

            string pmpath = @"C:\Windows\System32\drivers\ibmpmdrv.sys";

            // A missing driver file gives the same 3000 as an old version, so the caller cannot
            // tell the two apart.
            if (!System.IO.File.Exists(pmpath))
            {
                System.Console.WriteLine("PM Driver not installed on this system, please install the PM driver first. ");
                return 3000;
            }
            else
            {
                FileVersionInfo myFileVersionInfo_tbt;
                myFileVersionInfo_tbt = FileVersionInfo.GetVersionInfo(pmpath);
                string curr_version = myFileVersionInfo_tbt.FileVersion;
                // FileVersion is split on dots; fields 0 to 3 are compared as integers with the
                // threshold's fields, and a field decides only when all the fields before it are
                // equal.
                tbt_system_fileversion = curr_version.Split(new char[] { '.' });
                tbt_arguments_fileversion = pm.Split(new char[] { '.' });

                if (int.Parse(tbt_system_fileversion[0]) > int.Parse(tbt_arguments_fileversion[0]))
                {
                    System.Console.WriteLine("PM Driver version is OK. ");
                    return 0;
                }
                else
                {
                    if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_arguments_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) > int.Parse(tbt_arguments_fileversion[1]))
                    {
                        System.Console.WriteLine("PM Driver version is OK. ");
                        return 0;
                    }
                    else
                    {
                        if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_arguments_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_arguments_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) > int.Parse(tbt_arguments_fileversion[2]))
                        {
                            System.Console.WriteLine("PM Driver version is OK. ");
                            return 0;
                        }
                        else
                        {
                            if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_arguments_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_arguments_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) == int.Parse(tbt_arguments_fileversion[2]) && int.Parse(tbt_system_fileversion[3]) >= int.Parse(tbt_arguments_fileversion[3]))
                            {
                                System.Console.WriteLine("PM Driver version is OK. ");
                                return 0;
                            }
                            else
                            {
                                System.Console.WriteLine("PM Driver version is not the latest one,please update the PM driver first. ");
                                return 3000;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the detection tool twice: once to get the controller name, then once more to query
        /// its enumeration method. It maps output containing "Native" to "Native" and output
        /// containing "Legacy" to "Assist"; any other output gives the fallback text.
        /// </summary>
        public string Thunderbolt_mode()
        {
                Process Thunderbolt_legacy_native = new Process();
                Process process_tbt = new Process();
                // The command is passed through "cmd.exe /c", so the tool is found through cmd's
                // normal search of the working directory and PATH.
                string tbt_command = "fwdetectcmd1911.exe EnumControllers";
                Thunderbolt_legacy_native.StartInfo.FileName = "cmd.exe";
                Thunderbolt_legacy_native.StartInfo.Arguments = "/c " + tbt_command;
                Thunderbolt_legacy_native.StartInfo.UseShellExecute = false;
                Thunderbolt_legacy_native.StartInfo.RedirectStandardInput = true;
                Thunderbolt_legacy_native.StartInfo.RedirectStandardOutput = true;
                Thunderbolt_legacy_native.StartInfo.RedirectStandardError = true;
                Thunderbolt_legacy_native.StartInfo.CreateNoWindow = true;
                Thunderbolt_legacy_native.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                Thunderbolt_legacy_native.Start();
                string tbt_controller = Thunderbolt_legacy_native.StandardOutput.ReadToEnd();
                // Drops the last two characters, the line ending of the tool's output; output
                // shorter than two characters throws here.
                tbt_controller = tbt_controller.Substring(0, tbt_controller.Length - 2);
                Thunderbolt_legacy_native.Close();
                // Any quotes in the controller text are removed and the whole text is wrapped in
                // one pair of quotes, so it reaches the tool as a single argument.
                string tbt_command_native_legacy_get = "fwdetectcmd1911.exe GetCurrentTbtEnumMethod \""+tbt_controller.Replace("\"", "")+"\"";
                process_tbt.StartInfo.FileName = "cmd.exe";
                process_tbt.StartInfo.Arguments = "/c " + tbt_command_native_legacy_get;
                process_tbt.StartInfo.UseShellExecute = false;
                process_tbt.StartInfo.RedirectStandardInput = true;
                process_tbt.StartInfo.RedirectStandardOutput = true;
                process_tbt.StartInfo.RedirectStandardError = true;
                process_tbt.StartInfo.CreateNoWindow = true;
                process_tbt.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process_tbt.Start();
                string  tbt_thunderbolt_mode = process_tbt.StandardOutput.ReadToEnd();
                // "Native" is tested first, so output containing both words reports Native.
                if (tbt_thunderbolt_mode.IndexOf("Native") >= 0)
                {
                    return ("Native");
                }
                else if(tbt_thunderbolt_mode.IndexOf("Legacy") >= 0)
                {
                  return ("Assist");
                }
                else
                    return ("Can't get thunderbolt mode");
        }

        public int thunderbolt_driver_check()//check the thunderbolt driver version
        {
            // Threshold compared field by field: a field decides only when all the fields before
            // it are equal, and the last field also passes when equal.
            string ver = "16.2.51.2";
            string[] tbt_command_fileversion = new string[7] { "", "", "", "", "", "", "" };
            string[] tbt_system_fileversion = new string[7] { "", "", "", "", "", "", "" };
            try
            {
                // Sysnative lets a 32-bit process on 64-bit Windows reach the real System32
                // folder, which file-system redirection would otherwise hide. A missing file
                // throws and moves on to the next driver name in the catch.
                string tbt_driver_path = @"C:\Windows\Sysnative\drivers\tbt81x.sys";
                FileVersionInfo myFileVersionInfo_tbt;
                myFileVersionInfo_tbt = FileVersionInfo.GetVersionInfo(tbt_driver_path);
                string currVersion = myFileVersionInfo_tbt.FileVersion;
                tbt_system_fileversion = currVersion.Split(new char[] { '.' });
                tbt_command_fileversion = ver.Split(new char[] { '.' });

                if (int.Parse(tbt_system_fileversion[0]) > int.Parse(tbt_command_fileversion[0]))
                {
                    // A passing version still fails when the Thunderbolt process is not running;
                    // for this first driver file that gives 1570 on the first three fields.
                    if (thunderbolt_software_run() == 1500)
                    {
                        System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                        return 1570;
                    }
                    else
                    {
                        System.Console.WriteLine("Thunderbolt driver version is OK. ");
                        return 0;
                    }
                }
                else
                {
                    if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) > int.Parse(tbt_command_fileversion[1]))
                    {
                        if (thunderbolt_software_run() == 1500)
                        {
                            System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                            return 1570;
                        }
                        else
                        {
                            System.Console.WriteLine("Thunderbolt driver version is OK. ");
                            return 0;
                        }
                    }
                    else
                    {
                        if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_command_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) > int.Parse(tbt_command_fileversion[2]))
                        {
                            if (thunderbolt_software_run() == 1500)
                            {
                                System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                return 1570;
                            }
                            else
                            {
                                System.Console.WriteLine("Thuderbolt driver version is OK. ");
                                return 0;
                            }
                        }
                        else
                        {
                            if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_command_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) == int.Parse(tbt_command_fileversion[2]) && int.Parse(tbt_system_fileversion[3]) >= int.Parse(tbt_command_fileversion[3]))
                            {
                                if (thunderbolt_software_run() == 1500)
                                {
                                    System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                    // With this first driver file, the last-field pass with the
                                    // process absent returns 1510 rather than 1570, and an older
                                    // version returns 1511 below.
                                    return 1510;
                                }
                                else
                                {
                                    System.Console.WriteLine("Thuderbolt driver version is OK. ");
                                    return 0;
                                }
                            }
                            else
                            {
                                System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                return 1511;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

                // Second driver file, reached when the first file's version read or parse threw.
                // Here every "process not running" result is 1510, and an older version gives
                // 1512.
                try
                {
                    string tbt_driver_path = @"C:\Windows\Sysnative\drivers\tbt100x.sys";
                    FileVersionInfo myFileVersionInfo_tbt;
                    myFileVersionInfo_tbt = FileVersionInfo.GetVersionInfo(tbt_driver_path);
                    string currVersion = myFileVersionInfo_tbt.FileVersion;
                    tbt_system_fileversion = currVersion.Split(new char[] { '.' });
                    tbt_command_fileversion = ver.Split(new char[] { '.' });

                    if (int.Parse(tbt_system_fileversion[0]) > int.Parse(tbt_command_fileversion[0]))
                    {
                        if (thunderbolt_software_run() == 1500)
                        {
                            System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                            return 1510;
                        }
                        else
                        {
                            System.Console.WriteLine("Thunderbolt driver version is OK. ");
                            return 0;
                        }
                    }
                    else
                    {
                        if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) > int.Parse(tbt_command_fileversion[1]))
                        {
                            if (thunderbolt_software_run() == 1500)
                            {
                                System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                return 1510;
                            }
                            else
                            {
                                System.Console.WriteLine("Thunderbolt driver version is OK. ");
                                return 0;
                            }
                        }
                        else
                        {
                            if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_command_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) > int.Parse(tbt_command_fileversion[2]))
                            {
                                if (thunderbolt_software_run() == 1500)
                                {
                                    System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                    return 1510;
                                }
                                else
                                {
                                    System.Console.WriteLine("Thuderbolt driver version is OK. ");
                                    return 0;
                                }
                            }
                            else
                            {
                                if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_command_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) == int.Parse(tbt_command_fileversion[2]) && int.Parse(tbt_system_fileversion[3]) >= int.Parse(tbt_command_fileversion[3]))
                                {
                                    if (thunderbolt_software_run() == 1500)
                                    {
                                        System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                        return 1510;
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("Thuderbolt driver version is OK. ");
                                        return 0;
                                    }
                                }
                                else
                                {
                                    System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                    return 1512;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Third driver file, reached when both earlier attempts threw; it returns 1570
                    // when the process is absent and 1571 when the version is older.
                    try
                    {
                        string tbt_driver_path = @"C:\Windows\Sysnative\drivers\tbt70x.sys";
                        FileVersionInfo myFileVersionInfo_tbt;
                        myFileVersionInfo_tbt = FileVersionInfo.GetVersionInfo(tbt_driver_path);
                        string currVersion = myFileVersionInfo_tbt.FileVersion;
                        tbt_system_fileversion = currVersion.Split(new char[] { '.' });
                        tbt_command_fileversion = ver.Split(new char[] { '.' });

                        if (int.Parse(tbt_system_fileversion[0]) > int.Parse(tbt_command_fileversion[0]))
                        {
                            if (thunderbolt_software_run() == 1500)
                            {
                                System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                return 1570;
                            }
                            else
                            {
                                System.Console.WriteLine("Thunderbolt driver version is OK. ");
                                return 0;
                            }
                        }
                        else
                        {
                            if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) > int.Parse(tbt_command_fileversion[1]))
                            {
                                if (thunderbolt_software_run() == 1500)
                                {
                                    System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                    return 1570;
                                }
                                else
                                {
                                    System.Console.WriteLine("Thunderbolt driver version is OK. ");
                                    return 0;
                                }
                            }
                            else
                            {
                                if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_command_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) > int.Parse(tbt_command_fileversion[2]))
                                {
                                    if (thunderbolt_software_run() == 1500)
                                    {
                                        System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                        return 1570;
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("Thuderbolt driver version is OK. ");
                                        return 0;
                                    }
                                }
                                else
                                {
                                    if (int.Parse(tbt_system_fileversion[0]) == int.Parse(tbt_command_fileversion[0]) && int.Parse(tbt_system_fileversion[1]) == int.Parse(tbt_command_fileversion[1]) && int.Parse(tbt_system_fileversion[2]) == int.Parse(tbt_command_fileversion[2]) && int.Parse(tbt_system_fileversion[3]) >= int.Parse(tbt_command_fileversion[3]))
                                    {
                                        if (thunderbolt_software_run() == 1500)
                                        {
                                            System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                            return 1570;
                                        }
                                        else
                                        {
                                            System.Console.WriteLine("Thuderbolt driver version is OK. ");
                                            return 0;
                                        }
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                                        return 1571;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Reached when none of the three driver files could be read and parsed,
                        // which gives 1572.
                        System.Console.WriteLine("Please update the Thunderbolt driver to the latest version ");
                        return 1572;
                    }
                }
            }
        }

        /// <summary>
        /// Runs tasklist through cmd and searches its full text output for the process image name.
        /// It returns 1500 when the name is absent and 0 when present, and the driver check treats
        /// 1500 as failure.
        /// </summary>
        public int thunderbolt_software_run()//check thunderbolt software is running or not
        {
            Process process_task = new Process();
            string tasklist = "tasklist";
            string tasklist_output = "";

            process_task.StartInfo.FileName = "cmd.exe";
            process_task.StartInfo.Arguments = "/c " + tasklist;
            process_task.StartInfo.UseShellExecute = false;
            process_task.StartInfo.RedirectStandardInput = true;
            process_task.StartInfo.RedirectStandardOutput = true;
            process_task.StartInfo.RedirectStandardError = true;
            process_task.StartInfo.CreateNoWindow = true;
            process_task.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
            process_task.Start();
            tasklist_output = process_task.StandardOutput.ReadToEnd();
            // Plain substring search in tasklist's output; any listed image whose name contains
            // this text counts as running.
            if (tasklist_output.IndexOf("Thunderbolt.exe") < 0)
            {
                System.Console.WriteLine("Thuderbolt driver is not installed. ");
                return 1500;
            }
            else
                return 0;
        }

        /// <summary>
        /// Checks in order: the PM driver version, the BIOS interface, force-power support and PD
        /// reset support. Each later query only runs when the earlier one passed. It sets tbtstatus
        /// to 1 on the first failure and to 0 when all pass.
        /// </summary>
        public void tbtcheck()
        {
            int pm_check = PM_CHECK();
            if (pm_check == 3000)
            {
                // A failed driver check ends the process at once with 3000, before any BIOS query.
                System.Environment.Exit(pm_check);
            }

            try
            {
                // A new TBT_SCRQ is created here and again in tbton, tbtoff and get_PD_Build_ID,
                // so each use starts from a fresh instance.
                tbtControl = new TBT_Control.TBT_SCRQ();

                // A result of 0 means the BIOS interface is not present.
                uint u32Result = tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.QUERY_SCRQ);

                if (u32Result == 0)
                {
                    System.Console.WriteLine("BIOS is not ready! Please update BIOS to the latest one");
                    tbtstatus = 1;
                }
                else
                {
                    System.Console.WriteLine("The interface is checked and the BIOS supports the interface.");
                    u32Result = tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.QUERY_TBT_FORCE_PWR);
                    // For the force-power and PD reset queries, both 0 and 0x80000000 count as
                    // unsupported; any other value passes.
                    if ((u32Result == 0x80000000) || (u32Result == 0))
                    {
                        System.Console.WriteLine("Error, TBT_FORCE_PWR not supported! Please update BIOS first.");
                        tbtstatus = 1;
                    }
                    else
                    {
                        System.Console.WriteLine("The TBT_FORCE_PWR is checked and the BIOS supports the function.");
                        u32Result = tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.QUERY_PDCRESET);
                        if ((u32Result == 0x80000000) || (u32Result == 0))
                        {
                            System.Console.WriteLine("Error, PDC_RESET not supported! Please update BIOS first.");
                            tbtstatus = 1;
                        }
                        else
                        {
                            System.Console.WriteLine("The PD Controller is checked and the BIOS supports the function.");
                            // Only reached when all three queries passed, so the constructor
                            // proceeds to power the controller.
                            tbtstatus = 0;
                        }
                    }
                }
            }
            catch (Win32Exception)
            {
                // A Win32Exception from creating or querying the control object is treated like a
                // missing driver and stops the run through tbtstatus.
                System.Console.WriteLine("Evritra PM Driver is not the latest / not installed on the system!");
                tbtstatus = 1;
            }
        }

        /// <summary>
        /// Forces the controller on only for the RTD2 case (rtd3enable 0); in the other case it
        /// does nothing.
        /// </summary>
        public void tbton()
        {
            if (rtd3enable == 0)
            {
                tbtControl = new TBT_Control.TBT_SCRQ();
                tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.TBT_FORCE_PWR_ON);
                System.Console.WriteLine("Wait 7 seconds to force Thunderbolt device to be power on... ");
                // Fixed 7-second wait after the power-on command, so the controller can appear
                // before it is enumerated.
                delay(7000);
            }
        }

        /// <summary>
        /// Mirror of tbton; callers use it before most exits so a forced-on controller is not left
        /// powered.
        /// </summary>
        public void tbtoff()
        {
            if (rtd3enable == 0)
            {
                tbtControl = new TBT_Control.TBT_SCRQ();
                tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.TBT_FORCE_PWR_OFF);
                System.Console.WriteLine("Wait few seconds to force Thunderbolt device to be power off ... ");
                // Fixed 2-second wait after the power-off request, which compare calls just before
                // exit.
                delay(2000);
            }
        }

        /// <summary>
        /// Ends the process at once with the given exit code; code after a call to it does not run.
        /// </summary>
        public void exit(int code)
        {
            Environment.Exit(code);
        }

        /// <summary>
        /// Runs the detection tool's enumerate command and keeps its output, minus the line ending,
        /// in controller for the later NVM query. Any failure prints a message and exits with -1.
        /// </summary>
        public void get_controllers()
        {
            try
            {
                command = "fwdetectcmd1911.exe EnumControllers";
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.Arguments = "/c " + command;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.Start();
                controller = p.StandardOutput.ReadToEnd();
                // Removes the trailing line ending; output shorter than two characters throws and
                // exits through the catch.
                controller = controller.Substring(0, controller.Length - 2);
                // Close frees the finished process so p can be started again by get_currentNVM.
                p.Close();
            }
            catch
            {
                System.Console.WriteLine("Get controller information failed!");
                exit(-1);
            }
        }

        /// <summary>
        /// Needs controller from get_controllers, because it passes that name to the tool. It
        /// stores the trimmed NVM version in nvm for compare.
        /// </summary>
        public void get_currentNVM()
        {
            try
            {
                System.Console.WriteLine("Capturing Current NVM version....");
                // Quotes in the controller text are removed and the whole text is quoted again, so
                // the name is one tool argument.
                command = "fwdetectcmd1911.exe GetCurrentNvmVersion \"" + controller.Replace("\"", "") + "\"";
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.Arguments = "/c " + command;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.Start();
                nvm = p.StandardOutput.ReadToEnd();
                // The tool reports failure in its output text, so any output containing "Error" is
                // printed and, after a 5-second pause and tbtoff, ends the process with -1.
                if (nvm.IndexOf("Error") >= 0)
                {
                    System.Console.WriteLine("Capturing Current NVM version failed!");
                    System.Console.WriteLine(nvm);
                    delay(5000);
                    tbtoff();
                    exit(-1);
                }
                // For output "30.25" followed by a line ending, this leaves "30.25".
                nvm = nvm.Substring(0, nvm.Length - 2);//trim blank line
                message = "The Current Thunderbolt NVM firmware version is " + nvm;
                System.Console.WriteLine(message);
                p.Close();
            }
            catch
            {
                // On any exception the controller is powered off before the process exits with -1.
                tbtoff();
                System.Console.WriteLine("Capturing Current Nvm Version failed!");
                exit(-1);
            }
        }

        /// <summary>
        /// Makes sure WMI can see a controller, powering it on through the BIOS interface if not.
        /// It then reads the first controller's build ID into build_id and prints it with the
        /// driver version and the enumeration mode. Any exception, including InitException from
        /// controller discovery, prints the exception and exits with -1 after 4 seconds.
        /// </summary>
        public void get_PD_Build_ID()
        {
            try
            {
                // When WMI already lists a controller, the power-up steps below are skipped.
                if (CheckTbtForceOn())
                {

                }
                else
                {
                    // Repeats the three BIOS queries from tbtcheck; here a query result of 0 only
                    // fails for the interface query, not for the other two.
                    tbtControl = new TBT_Control.TBT_SCRQ();

                    uint u32ResultQuery = tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.QUERY_SCRQ);
                    uint u32ResultQueryForcePower = tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.QUERY_TBT_FORCE_PWR);
                    uint u32ResultQueryPDC = tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.QUERY_PDCRESET);

                    // On failure a message box is shown and the window is closed, but execution
                    // continues with the power-on call below.
                    if ((u32ResultQuery == 0 || u32ResultQueryForcePower == 0x80000000) || (u32ResultQueryPDC == 0x80000000))
                    {
                        MessageBox.Show("BIOS is not ready for Thunderbolt FW Update.\nPlease update BIOS to the latest one first.");
                        this.Close();
                    }

                    // Forces power on through the BIOS interface whatever rtd3enable says, so this
                    // path also covers the RTD3 case; rtd3enable is then set to 0 so that tbtoff
                    // powers the controller off again.
                    tbtControl.TbtIoControl(TBT_Control.TBT_SCRQ.SCRQ_Command.TBT_FORCE_PWR_ON);
                    rtd3enable = 0;

                    CheckTbtForceOn();
                }

                System.Console.WriteLine("Capturing Current Build ID....");

                // Waits, with user retries, until WMI returns at least one controller, or throws
                // InitException.
                var controllers = LoadControllers().Values.ToList();
                // Only the first controller from the dictionary's values is used.
                CurrentController = controllers[0];

                Utilities.WakeTbtController(CurrentController);
                // The returned string is kept for compare, which takes the two characters at index
                // 5 and 6 as the build number.
                build_id = Utilities.GetCurrentBuildId(CurrentController);
                message = "The Current version is " + build_id;
                System.Console.WriteLine(message);
                p.Close();

                // The "N/A" default is returned when the value name is missing under the key.
                string strThunderboltDriverVer = Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\ThunderboltService\\Intel_WMI::TbtSWDetails_impl\\Default", "DriverVersion", "N/A").ToString();
                string strThunderboltSvcVer = Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\ThunderboltService\\Intel_WMI::TbtSWDetails_impl\\Default", "ServiceVersion", "N/A").ToString();
                System.Console.WriteLine("Thunderbolt SW version: " + strThunderboltDriverVer);
                // Thunderbolt_mode runs the detection tool twice more, so this line adds two
                // process runs to the read.
                System.Console.WriteLine("Thunderbolt Mode: " + Thunderbolt_mode());
            }
            catch (Exception ex)
            {
                // Prints the whole exception, including its type and stack, and pauses 4 seconds
                // before exiting with -1.
                System.Console.WriteLine(ex);
                delay(4000);
                exit(-1);
            }
        }

        /// <summary>
        /// Blocks the calling thread, which here is the UI thread running the constructor.
        /// </summary>
        public void delay(int ms)
        {
            System.Threading.Thread.Sleep(ms);
        }

        /// <summary>
        /// Reads the reference file for the product, compares its NVM major version and build
        /// number with the controller's, and always ends the process with compare_result. For the
        /// marker or a missing file it exits early with compare_result still 0.
        /// </summary>
        public void compare()
        {
            try
            {
                string path;
                string baseDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;

                // With no product argument, the run ends here with code 0 after powering off and
                // reads no reference file.
                if (project.ToLower().EndsWith("LCFCTESTONLY", StringComparison.CurrentCultureIgnoreCase))//when type is null, the project would be "LCFCTESTONLY" and exit the app
                {
                    tbtoff();
                    exit(compare_result);
                }

                // The product name is lowercased and ".txt" is added unless present, so argument
                // "V530" maps to "v530.txt" in the program's base directory.
                if (project.ToLower().EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase))//When the file name has .txt in end or not
                {
                    path = baseDirectoryPath + project.ToLower();
                }
                else
                {
                    path = baseDirectoryPath + project.ToLower() + ".txt";//make the file name has .txt in end
                }

                // A missing reference file prints the banner and exits with compare_result, which is
                // still 0 at this point.
                if (!File.Exists(path))
                {
                    System.Console.WriteLine("*******************************************");
                    System.Console.WriteLine("*                                         *");
                    System.Console.WriteLine("* Error : Please type the exist file name *");
                    System.Console.WriteLine("*                                         *");
                    System.Console.WriteLine("*******************************************");
                    System.Console.WriteLine("Done");
                    tbtoff();
                    exit(compare_result);
                }

                // The file must hold "NVM,Build" such as "31,45"; only the first two comma fields
                // are read, and a file without a comma throws and gives -1.
                string project_file_text = File.ReadAllText(path);//read the project file
                string[] project_fields = project_file_text.Split(new char[] { ',' });//Split NVM and Build ID from project file
                float nvm_id_project = float.Parse(project_fields[0]);//put the NVM version from project file
                // int.Parse accepts leading and trailing white space, so a trailing line ending
                // after the build number still parses.
                int build_id_project_int = int.Parse(project_fields[1]);//put the Build ID from project file

                //transform the build_id format 
                string build_id_part = build_id.Substring(5, 2);//cut the string to get the build ID
                // Throws when build_id is shorter than 7 characters or those two characters are
                // not a number, which gives -1.
                int build_id_int = int.Parse(build_id_part);//trans the build ID into integer type

                //Grabe the NVM version from the Thunderbolt Detect command
                string[] nvm_new = nvm.Split(new char[] { '.' });//split the NVM version
                // nvm is overwritten with its major part, so compare can only be run once per
                // process.
                nvm = nvm_new[0];//NVM version only need the Major version (EX. 30.25 -> 30)

                // Update is needed when either reference value is higher. With reference "31,45"
                // and controller 30.25 build 45, 31 > 30 gives compare_result = 0. With reference
                // "30,40" and controller 30 build 42, neither test passes, which gives
                // compare_result = 1.
                if (nvm_id_project > int.Parse(nvm) || build_id_project_int > build_id_int)
                {
                    compare_result = 0;
                }
                else
                {
                    compare_result = 1;
                }
            }
            catch
            {
                // Any parse or read failure pauses 4 seconds and sets the exit code -1.
                delay(4000);
                compare_result = -1;
            }
            System.Console.WriteLine("Done");
            tbtoff();
            // Every path that gets past the early exits ends here, so compare never returns to
            // command_rec.
            exit(compare_result);
        }

        /// <summary>
        /// Shared BIOS control instance; each method that uses it assigns a new instance first.
        /// </summary>
        TBT_Control.TBT_SCRQ tbtControl;

        /// <summary>
        /// Loops until WMI reports at least one controller, asking the user between attempts; OK
        /// retries and any other answer stops. Stopping, a WMI ManagementException or any other
        /// exception shows a message and ends in InitException, so a return always holds at least
        /// one controller.
        /// </summary>
        private static Dictionary<string, SdkTbtController> LoadControllers()
        {
            try
            {
                while (true)
                {
                    var controllers = SdkTbtController.GetControllersFromWmi();
                    if (controllers.Count != 0)
                    {
                        return controllers;
                    }

                    MessageBoxResult result = MessageBox.Show(
                        FwUpdateAPI.Resources.NoControllerStringPart0 + "\n" + FwUpdateAPI.Resources.NoDeviceStringPart1 + "\n" + FwUpdateAPI.Resources.NoDeviceStringPart2GUI,
                        FwUpdateAPI.Resources.MessageBoxCaption,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation);

                    // Cancel, or closing the box, leaves the loop and reaches the InitException
                    // below.
                    if (result != MessageBoxResult.OK)
                    {
                        break;
                    }
                }
            }
            catch (ManagementException)
            {
                // A ManagementException is reported as the software not being installed, then
                // falls through to InitException.
                MessageBox.Show(FwUpdateAPI.Resources.SWNotInstalled, FwUpdateAPI.Resources.MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, FwUpdateAPI.Resources.MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached only after the loop was stopped or an exception was shown, so callers can
            // tell a given-up discovery from a result.
            throw new InitException();
        }
        /// <summary>
        /// Single WMI lookup with no retry: true when at least one controller is listed and false
        /// when none are. A lookup error shows a message box and throws InitException instead of
        /// returning false.
        /// </summary>
        private static bool CheckTbtForceOn()
        {
            try
            {
                var controllers = SdkTbtController.GetControllersFromWmi();
                if (controllers.Count != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (ManagementException)
            {
                MessageBox.Show(FwUpdateAPI.Resources.SWNotInstalled, FwUpdateAPI.Resources.MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, FwUpdateAPI.Resources.MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Only reached after a caught exception, because both branches of the try return.
            throw new InitException();
        }
        /// <summary>
        /// Carries no message; it only marks that controller discovery was given up, and
        /// get_PD_Build_ID's general catch turns it into exit -1.
        /// </summary>
        private class InitException : Exception
        {
            public InitException() { }
        }
    }
}

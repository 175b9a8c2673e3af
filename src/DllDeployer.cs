using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Unpacks the embedded native DLLs into a fresh temp folder and loads each one, and later
    /// frees and deletes them.
    /// </summary>
    public class DllDeployer:IDllDeployer
    {
        //Extracts, loads the dlls from the resources
        //Cleans up the extracted dlls and calls FreeLibrary for them
        private readonly string _embeddedPath = "TalbeRia.Files.";
        //Where we will put them
        private string _deployFolder = "";
        public DllDeployer()
        {
            // Shows a diagnostic message box only when that marker file exists.
            if (File.Exists(@"c:\db\ShowMsg.txt"))
            {
                MessageBox.Show("DllDeployer");
            }
            GetDllInfo();
            // Deployment runs inside the constructor, so IsDeployedOk is already set when
            // construction returns.
            IsDeployedOk = DeployDlls();
        }
        public bool DeployDlls()
        {
            // The folder name is a second-resolution timestamp followed by the current
            // milliseconds, which keeps each run in its own folder.
            _deployFolder = Path.Combine(Path.GetTempPath(), "ALDA__" + DateTime.Now.ToString("yyyyMMddHHmmss" + DateTime.Now.TimeOfDay.Milliseconds.ToString().Trim()));
            try
            {
                Directory.CreateDirectory(_deployFolder);
            }
            catch
            {
                //Ignore that and check afterwards if the dir exists
            }
            // CreateDirectory failures are swallowed, so the existence check is the real success
            // test.
            if (!Directory.Exists(_deployFolder))
            {
                return false;
            }
            foreach (DeployedDll deployedDll in _lstDeployedDlls)
            {
                // Removing the embedded prefix leaves the file name, for example
                // TalbeRia.Files.x.dll becomes x.dll.
                var strDllName = deployedDll.ResourceFullPath.Replace(_embeddedPath, "");
                var deployedPath = Path.Combine(_deployFolder, strDllName);
                deployedDll.DeployedFullPath = deployedPath;
                try
                {
                    using (var input = Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream(_embeddedPath + strDllName))
                    {
                        using (var output = new FileStream(deployedPath, FileMode.Create))
                        {
                            // Copies the resource one byte at a time for its whole length.
                            for (var i = 0; i < input.Length; i++)
                            {
                                output.WriteByte((byte) input.ReadByte());
                            }
                            output.Close();
                        }
                    }
                    // The library is loaded from the deployed copy, and its handle is kept for
                    // FreeLibrary in the cleanup step.
                    deployedDll.Ptr = NativeMethods.LoadLibrary(deployedDll.DeployedFullPath);
                    if (deployedDll.Ptr == IntPtr.Zero)
                    {
                        return false;
                    }
                }
                catch
                {
                    //Ignore all the error on those
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Frees every handle, deletes the files, and then deletes the folder; a failure at any
        /// step is ignored.
        /// </summary>
        public void CleanupDlls()
        {
            //Remove the resources, call FreeLibrary
            foreach (var deployedDll in _lstDeployedDlls)
            {
                //Remove the pointer to the library
                for (int i = 1; i < 500; i++)
                {
                    try
                    {
                        if (!NativeMethods.FreeLibrary(deployedDll.Ptr))
                        {
                            break;
                        }
                    }
                    catch
                    {
                        //Keep doing it until it no longer succeeds
                    }
                }
                //Remove the dlls
                for (int i = 1; i < 50; i++)
                {
                    // Deletion is retried up to 49 times while the file still exists, in case the
                    // freed library still holds a lock on it.
                    try
                    {
                        if (!File.Exists(deployedDll.DeployedFullPath))
                        {
                            break;
                        }
                        File.Delete(deployedDll.DeployedFullPath);
                    }
                    catch
                    {
                        //Keep doing it as long as it does not work
                    }
                }
            }
            //Try to delete the folder
            try
            {
                Directory.Delete(_deployFolder, true);
            }
            catch
            {
                //Ignore for now. We will try this at the next startup
            }
        }
        public bool IsDeployedOk { get; private set; }
        private List<DeployedDll> _lstDeployedDlls = new List<DeployedDll>();
        /// <summary>
        /// Only resources under the embedded prefix that end in .dll, matched case-insensitively,
        /// are deployed.
        /// </summary>
        private void GetDllInfo()
        {
            //Find all the dlls resources
            foreach (string resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (resourceName.StartsWith(_embeddedPath) && resourceName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    var ddll = new DeployedDll();
                    ddll.ResourceFullPath = resourceName;
                    _lstDeployedDlls.Add(ddll);
                }
            }
        }
    }

    /// <summary>
    /// Tracks one embedded DLL from its resource name to its deployed path and its loaded handle.
    /// </summary>
    class DeployedDll
    {
        //Full path of the resource
        private string _resourceFullPath = "";

        public string ResourceFullPath
        {
            get { return _resourceFullPath; }
            set { _resourceFullPath = value; }
        }

        //Full path of the deployed resource
        private string _deployedFullPath = "";

        public string DeployedFullPath
        {
            get { return _deployedFullPath; }
            set { _deployedFullPath = value; }
        }

        //Pointer to the deployed dll
        private IntPtr _ptr = IntPtr.Zero;

        /// <summary>
        /// Zero until LoadLibrary has run for this DLL.
        /// </summary>
        public IntPtr Ptr
        {
            get { return _ptr; }
            set { _ptr = value; }
        }
    }
}

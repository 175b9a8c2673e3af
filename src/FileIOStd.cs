/*
 * Wraps direct file, Windows service and network calls behind IFileIO. Most failures become a
 * false result instead of an exception, and for copying and service control the exception message
 * goes into a ref string. RestartServiceIfRunning combines StopService and StartService. Each of
 * them looks the service up again by name and then polls its status every 100 ms for about 30
 * seconds. The class keeps no state between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class FileIOStd : IFileIO
    {
        public bool WriteTextFile(string filename, string textToWrite)
        {
            try
            {
                File.WriteAllText(filename, textToWrite);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false without touching fileContents when the file is missing or reading throws;
        /// only a successful read assigns it.
        /// </summary>
        public bool ReadTextFile(string filename, ref string fileContents)
        {
            if (!File.Exists(filename))
            {
                return false;
            }
            try
            {
               fileContents = File.ReadAllText(filename);
            }
            catch //Don't throw an error if this fails, but return false which means that the file was not read
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// errInfo is written only on failure, so it holds no new message after a true result.
        /// </summary>
        public bool CopyFile(string source, string dest, ref string errInfo)
        {
            try
            {
                File.Copy(source, dest, true); //Overwrite
            }
            catch (Exception e)
            {
                errInfo = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A service that is missing or not running is left alone and reported as true. Only a
        /// running one is stopped and started again, and errInfo gets an exception message only if
        /// the failing step caught one.
        /// </summary>
        public bool RestartServiceIfRunning(string serviceName, ref string errInfo)
        {
            // ServiceName is compared with ==, so the match is ordinal and case-sensitive.
            var svc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            if (svc != null && svc.Status == ServiceControllerStatus.Running)
            {
                if (!StopService(serviceName, ref errInfo))
                {
                    return false;
                }
                if (!StartService(serviceName, ref errInfo))
                {
                    return false;
                }
            }
            return true;
        }
        private bool StartService(string serviceName, ref string errMsg)
        {
            //We start it only if it is stopped of course
            var svc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            if (svc == null)
            {
                return false;
            }
            // A service in any state other than Stopped, such as a pending one, is not started;
            // the result is just whether its status reads Running.
            if (svc.Status == ServiceControllerStatus.Stopped)
            {
                //Attempt to start and wait up to 30 seconds (only service) to start 
                var totalMaxDelay = 30000;
                var totalDelay = 0;
                var loopDelay = 100;
                try
                {
                    svc.Start();
                    // totalDelay starts at 0 and the test is <=, so the loop can sleep 301 times
                    // (0 to 30000 in steps of 100), a wait of about 30.1 seconds. A timeout throws
                    // nothing and simply leads to false below.
                    while (totalDelay <= totalMaxDelay && svc.Status != ServiceControllerStatus.Running)
                    {
                        //Wait in 100 ms steps
                        Thread.Sleep(loopDelay);
                        totalDelay += loopDelay;
                        svc.Refresh();
                    }
                }
                catch (Exception e)
                {
                    // An exception from Start or Refresh is kept in errMsg, but the return value
                    // still comes from the status check below.
                    errMsg = e.Message;
                }
            }
            return svc.Status == ServiceControllerStatus.Running;
        }
        public bool StopService(string serviceName, ref string errMsg)
        {
            //We stop it only if it is started of course
            var svc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            if (svc == null)
            {
                return false;
            }
            // Stopping mirrors starting: only a Running service is stopped, and the same 301-step
            // polling limit applies before the final status check.
            if (svc.Status == ServiceControllerStatus.Running)
            {
                //Attempt to stop and wait up to 30 seconds (only service) to stop 
                var totalMaxDelay = 30000;
                var totalDelay = 0;
                var loopDelay = 100;
                try
                {
                    svc.Stop();
                    while (totalDelay <= totalMaxDelay && svc.Status != ServiceControllerStatus.Stopped)
                    {
                        //Wait in 100 ms steps
                        Thread.Sleep(loopDelay);
                        totalDelay += loopDelay;
                        svc.Refresh();
                    }
                }
                catch (Exception e)
                {
                  errMsg = e.Message;  
                }
              
            }
            return svc.Status == ServiceControllerStatus.Stopped;
        }
        //Able to write on that folder
        public bool CheckFolWriteAccess(string folPath)
        {
            // A missing folder is created as part of the check and stays behind even if the later
            // write test fails.
            if (!Directory.Exists(folPath))
            {
                try
                {
                    Directory.CreateDirectory(folPath);
                }
                catch
                {
                    //Ignore, we will go out right after
                }
                // Try again: we may have received a path that I cannot create (ProgramFiles)
                if (!Directory.Exists(folPath))
                {
                    return false;
                }
            }
            //Create a random guid file name
            string fileName = Guid.NewGuid().ToString();
            // Retrying until the GUID name is unused keeps the test from overwriting an existing
            // file.
            while (File.Exists(Path.Combine(folPath, fileName)))
            {
                fileName = Guid.NewGuid().ToString();
            }
            try
            {
                // If the write succeeds but the delete throws, the result is false and the empty
                // test file remains in the folder.
                File.WriteAllText(Path.Combine(folPath, fileName), "");
                File.Delete(Path.Combine(folPath, fileName));
            }
            catch
            {
                return false;
            }
            return true;
        }
        public string GetLocalMachineName()
        {
            return Environment.MachineName;
        }

        public bool FileExists(string fn)
        {
            return File.Exists(fn);
        }

        public bool IsConnectedToInternet()
        {
            var bRes = false;
            try
            {
                using (var client = new WebClient())
                {
                    // Being connected means only that this one request opened a response stream;
                    // any exception, from name resolution to an HTTP error status, gives false.
                    using (client.OpenRead("https://www.licensevendor.example"))
                    {
                        bRes = true;
                    }
                }
            }
            catch (Exception)
            {
                //Whenever it does not work, assume we are not connected
            }
            return bRes;
        }
    }
}

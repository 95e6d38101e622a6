/*
 * Stores and restores named configuration files (jobs) in the director's jobs folder, and serves
 * job commands arriving over the Ethernet server. A job is a complete configuration file named
 * JobName.cfg. Saving writes the director's current settings; opening reloads them through
 * InitPxVision without touching the camera or server settings. Server dispatches on the
 * sub-command byte at index 5 of the received message to list, save or select jobs. Each handler
 * writes its reply into the server's shared send buffer and sends it.
 */
using System.Text;
using System.IO;
using PxVisionUtility;

namespace PxVisionDirector
{
    public class PxVisionJobs
    {
        PxDirector MyVisionDirector;
        //-----------------------------------------
        public PxVisionJobs(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }
        //-----------------------------------------
        public void SaveJob(string JobName)
        {
            string PathCfg = MyVisionDirector.JobsFolderPath + "\\" + JobName + ".cfg";
            MyVisionDirector.SavePxVisionCfg(PathCfg);
        }
        //-----------------------------------------
        public void SaveDefaultJob()
        {
            MyVisionDirector.SavePxVisionCfg();
        }
        //-----------------------------------------
        public NorreVo.PxCore.PxVisionError OpenJob(string JobName)
        {
            string PathCfg = MyVisionDirector.JobsFolderPath + "\\" + JobName + ".cfg";
            // A missing job returns YourProductNotFound without reloading anything, so the current
            // settings stay active.
            if (File.Exists(PathCfg) == false) return (NorreVo.PxCore.PxVisionError.YourProductNotFound);

            // InitCamera false keeps the camera and Ethernet server sections from being reloaded.
            NorreVo.PxCore.PxVisionError e = MyVisionDirector.InitPxVision(PathCfg, false, true);
            return (e);
        }
        //-----------------------------------------
        public NorreVo.PxCore.PxVisionError OpenDefaultJob()
        {
            // Reloads the default config path recorded by the public InitPxVision overloads.
            NorreVo.PxCore.PxVisionError e = MyVisionDirector.InitPxVision(MyVisionDirector.PathPxVisionCfg, false, true);
            return (e);
        }
        //-----------------------------------------
        public string[] GetJobs()
        {
            // Folder and extension are stripped, leaving bare job names in the order
            // Directory.GetFiles returns them.
            string[] names = Directory.GetFiles(MyVisionDirector.JobsFolderPath, "*.cfg");

            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                    names[i] = Path.GetFileNameWithoutExtension(names[i]);
            }
            return (names);
        }
        //-----------------------------------------
        public bool Exists(string JobName)
        {
            string PathCfg = MyVisionDirector.JobsFolderPath + "\\" + JobName + ".cfg";
            return (File.Exists(PathCfg));
        }
        //-----------------------------------------
        internal void Server()
        {
            // Sub-command 0 lists the jobs, 1 saves one and 2 selects one. Any other value sends
            // no reply.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == 0) _Read();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == 1) _Save();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == 2) _Set();
        }
        //-----------------------------------------
        private void _Set()
        {
            // The name string is read starting at offset 6, just past the sub-command byte.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            // Status 23 is sent on success and 0 on failure.
            byte Err = 23; // OK

            string JobName = MyVisionDirector.MyPxEthServer.MyCommandManager.GetString();
            if (JobName == "")
            {
                // An empty name reloads the default config. Its result does not change the status,
                // so 23 is sent.
                MyVisionDirector.MyPxVisionJobs.OpenDefaultJob();
            }
            else
            {
                // Any extension is stripped, so "Part.cfg" and "Part" both open Part.cfg in the
                // jobs folder.
                JobName = Path.GetFileNameWithoutExtension(JobName);
                if (PxGeneral.GetValidFileName(JobName) == false)
                {
                    Err = 0;
                }
                else
                {
                    NorreVo.PxCore.PxVisionError e = MyVisionDirector.MyPxVisionJobs.OpenJob(JobName);
                    if (e != NorreVo.PxCore.PxVisionError.VisionNoError) Err = 0;
                }
            }

            // The status goes into byte 4 and five bytes are sent, so the reply carries nothing
            // after the status.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = Err;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Job Set");
        }
        //-----------------------------------------
        private void _Save()
        {
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte Err = 23; // OK

            string JobName = MyVisionDirector.MyPxEthServer.MyCommandManager.GetString();
            if (JobName == "")
            {
                // An empty name overwrites the default config file rather than a job file.
                MyVisionDirector.MyPxVisionJobs.SaveDefaultJob();
            }
            else
            {
                // The extension is stripped as in _Set, and a name that fails GetValidFileName is
                // not saved and gets status 0.
                JobName = Path.GetFileNameWithoutExtension(JobName);
                if (PxGeneral.GetValidFileName(JobName) == false) Err = 0;
                else MyVisionDirector.MyPxVisionJobs.SaveJob(JobName);
            }

            MyVisionDirector.MyPxEthServer.SendMessage[4] = Err;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Job Save");
        }
        //-----------------------------------------
        private void _Read()
        {
            // The reply is built from offset 5: the job count first, then each name. BufferPointer
            // after the writes is the length passed to Send.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 23;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            string[] Jobs = MyVisionDirector.MyPxVisionJobs.GetJobs();
            if (Jobs == null)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(0);
            }
            else
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Jobs.Length);
                int n = Jobs.Length;
                for (int i = 0; i < n; i++)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(Jobs[i]);
            }
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Jobs Read");
        }
    }
}

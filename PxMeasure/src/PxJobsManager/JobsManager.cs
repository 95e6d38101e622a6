/*
 * Saves, lists and selects jobs on the device through command number 23, choosing the action with
 * the second byte: 0 reads the job list, 1 saves and 2 sets. The public Save and Set entry points
 * are thin wrappers that pass either a name or the empty string to a private helper. That helper
 * sends the empty string as a single zero byte in place of a name. Every method writes into the
 * shared client buffer, sends, reads one reply and checks that its command byte echoes 23 before
 * reporting CommandOk.
 */
using System;
using System.Text;

//Conventions used in this file:
//_Variable: parameter in function

namespace PxJobsManager
{
    //This class manages Jobs
    public static class JobsManager
    {
        #region Save Job
        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult SaveJobName(string JobName)
        {
            return _SaveJob(JobName);
        }

         public static PxEthClientLib.PxEthClient.PxEthClientResult SaveJobDefault()
        {
            // The empty string is the marker that makes _SaveJob send a zero byte instead of a
            // name.
            return _SaveJob("");
        }

        private static PxEthClientLib.PxEthClient.PxEthClientResult _SaveJob(string _JobName)
        {
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 23;                       //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = 1;                        //Save job
            PxEthClientLib.DataClient.GetClient.DataPointer = 2;
            // An empty name is encoded as one zero byte rather than through SetString. Either way,
            // DataPointer ends past the last written byte and becomes the send length.
            if (_JobName == "") PxEthClientLib.DataClient.GetClient.SetByte(0);
            else PxEthClientLib.DataClient.GetClient.SetString(_JobName);

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 23) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        #endregion

        #region Read Jobs

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadJobs(out String[] Jobs)
        {
            // Jobs is set to null first so it has a defined value on every error return.
            Jobs = null;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 23;                       //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = 0;                        //Read job

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 23) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;

            // The job count is the first value of the reply payload at offset 5, followed by Cnt
            // strings read one after another.
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            int Cnt = PxEthClientLib.DataClient.GetClient.GetInt();
            // Negative counts and counts above RXcount, the number of received bytes, are rejected
            // as ReceiveError before any array is allocated. For example, RXcount 40 with Cnt 500
            // fails here.
            if (Cnt < 0 || Cnt > RXcount) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            // With Cnt equal to 0 the method still returns CommandOk, but Jobs stays null rather
            // than an empty array, so callers must check for null.
            if (Cnt != 0)
            {
                Jobs = new String[Cnt];
                for (int i = 0; i < Cnt; i++) Jobs[i] = PxEthClientLib.DataClient.GetClient.GetString();
            }

            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        #endregion

        #region Set jobs

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult SetJobDefault()
        {
            // Passing the empty string selects the zero-byte form in _SetJob.
            return _SetJob("");
        }

        public static PxEthClientLib.PxEthClient.PxEthClientResult SetJobName(string JobName)
        {
            return _SetJob(JobName);
        }

        /// <summary>
        /// Uses the same request layout as _SaveJob, differing only in subcommand 2 in the second
        /// byte.
        /// </summary>
        private static PxEthClientLib.PxEthClient.PxEthClientResult _SetJob(string _JobName)
        {
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 23;                       //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = 2;                        //Set job
            PxEthClientLib.DataClient.GetClient.DataPointer = 2;
            if (_JobName == "") PxEthClientLib.DataClient.GetClient.SetByte(0);
            else PxEthClientLib.DataClient.GetClient.SetString(_JobName);

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 23) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }
        #endregion

    }

}

/*
 * Reads and writes a farm's policy data, which a server's COM object exposes as one byte array,
 * and splits or joins it as a machine stream and a user stream. Each access builds the COM object
 * through GetFarmCom, which sets its proxy security, then reads or assigns the Gpo property and
 * releases the object in a finally block. The array holds two 4-byte lengths in BitConverter byte
 * order, then the machine bytes, then the user bytes. GetFarmGpo fills new MemoryStreams,
 * RefreshFarmGpo empties and refills the caller's streams, and SetFarmGpo joins two streams back
 * into one array.
 */
namespace Obrotro.CMI.PSE.FarmGpo
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using PSE;
    using XenAppCOM;

    public static class GpoComClient
    {
        /// <summary>
        /// Returns true whenever no exception is thrown; the new streams are left positioned after
        /// the written bytes, so readers must seek to zero first.
        /// </summary>
        public static bool GetFarmGpo(string serverName, out Stream machinePolicyDocument, out Stream userPolicyDocument)
        {
            Trace.WriteLine("Entered GetFarmGpo...");

            var data = ReadFarmGpo(serverName);

            machinePolicyDocument = new MemoryStream();
            userPolicyDocument = new MemoryStream();

            WriteGpoIntoStreams(
                data,
                machinePolicyDocument,
                userPolicyDocument);

            Trace.WriteLine("Leaving GetFarmGpo...");
            return true;
        }

        public static bool RefreshFarmGpo(string serverName, Stream machinePolicyDocument, Stream userPolicyDocument)
        {
            Trace.WriteLine("Entered RefreshFarmGpo...");

            // Null streams end the call with false before the server is contacted.
            if (machinePolicyDocument == null || userPolicyDocument == null)
            {
                return false;
            }

            var data = ReadFarmGpo(serverName);

            // Truncating first makes the new data replace the old; shorter data would otherwise
            // leave stale bytes at the end.
            machinePolicyDocument.SetLength(0);
            userPolicyDocument.SetLength(0);

            WriteGpoIntoStreams(
                data,
                machinePolicyDocument,
                userPolicyDocument);

            Trace.WriteLine("Leaving RefreshFarmGpo...");
            return true;
        }

        private static byte[] ReadFarmGpo(string serverName)
        {
            IXenAppFarm xenAppFarm = null;
            byte[] data = null;

            try
            {
                xenAppFarm = GetFarmCom(serverName);

                // A null Gpo reaches WriteGpoIntoStreams, which then writes nothing.
                data = xenAppFarm.Gpo;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Trace.WriteLine(ex);
                // COM errors are traced and rethrown unchanged; the finally block still releases
                // the object.
                throw;
            }
            finally
            {
                if (xenAppFarm != null)
                {
                    ComUtil.ReleaseObject(xenAppFarm);
                }
            }

            return data;
        }

        private static void WriteGpoIntoStreams(
             byte[] gpo,
             Stream machinePolicyDocument,
             Stream userPolicyDocument)
        {
            // Arrays of 8 bytes or fewer, including a header with two zero lengths, leave both
            // streams empty.
            if (gpo != null && gpo.LongLength > 8)
            {
                int LengthSize = 4;
                // Example: a 16-byte array whose header holds 3 and 5 passes the check (3 + 5 + 8
                // = 16); machine bytes are 8 to 10 and user bytes 11 to 15.
                uint machineStreamSize = BitConverter.ToUInt32(gpo, 0);
                uint userStreamSize = BitConverter.ToUInt32(gpo, LengthSize);

                // The data should be total length = Size of lenght fields + combined stream lenths.
                if (machineStreamSize + userStreamSize + 2 * LengthSize != gpo.LongLength)
                {
                    // On a mismatch both streams stay empty and callers still report success.
                    Trace.WriteLine("ReadGpoIntoStreams(): Failed size validation check.");
                    return;
                }

                // A zero length skips that stream's write.
                if (machineStreamSize > 0 && machineStreamSize <= gpo.Length)
                {
                    machinePolicyDocument.Write(gpo, 2 * LengthSize, (int)machineStreamSize);
                }

                if (userStreamSize > 0 && userStreamSize < gpo.Length)
                {
                    userPolicyDocument.Write(gpo, (int)(machineStreamSize + 2 * LengthSize), (int)userStreamSize);
                }
            }
        }

        public static void SetFarmGpo(
            string serverName,
            Stream machinePolicyDocument,
            Stream userPolicyDocument)
        {
            Trace.WriteLine("Entered SetFarmGpo...");

            // Combine the SDOs to one array and write through COM interface
            // The machineStream and userStream will be separated by two 4-byte integers indicating the size of the streams
            // i.e. | len(mach) | len(user) | mach stream | user stream |
            int LENGTH_SIZE = 4;
            // Stream lengths are narrowed to uint to match the 4-byte header fields.
            uint machineStreamSize = (uint)machinePolicyDocument.Length;
            uint userStreamSize = (uint)userPolicyDocument.Length;
            long totalSize = machineStreamSize + userStreamSize + 2 * LENGTH_SIZE;
            // Example: machine length 3 and user length 5 give a 16-byte array; bytes 0 to 3 get
            // 3, bytes 4 to 7 get 5, the machine data starts at 8 and the user data at 11.
            var gpo = new byte[totalSize];

            // Now move the sizes into the COM data
            Array.Copy(BitConverter.GetBytes(machineStreamSize), gpo, LENGTH_SIZE);
            // Writes the user length into bytes 4 to 7, right after the machine length.
            Array.Copy(BitConverter.GetBytes(userStreamSize), 0, gpo, LENGTH_SIZE, LENGTH_SIZE);

            // Setup read streams
            machinePolicyDocument.Position = 0;
            // Both positions are reset so each Read copies from the start, even when earlier
            // writes left the streams at their end.
            userPolicyDocument.Position = 0;

            machinePolicyDocument.Read(gpo, 2 * LENGTH_SIZE, (int)machineStreamSize);
            userPolicyDocument.Read(gpo, (int)(machineStreamSize + 2 * LENGTH_SIZE), (int)userStreamSize);

            IXenAppFarm xenAppFarm = null;

            try
            {
                Trace.WriteLine("SetFarmGpo writing " + gpo.Length + " bytes");
                xenAppFarm = GetFarmCom(serverName);

                // The whole joined array is sent to the server in one property assignment.
                xenAppFarm.Gpo = gpo;
                Trace.WriteLine("SetFarmGpo wrote " + gpo.Length + " bytes");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
            finally
            {
                if (xenAppFarm != null)
                {
                    ComUtil.ReleaseObject(xenAppFarm);
                }
            }

            Trace.WriteLine("Leaving SetFarmGpo...");
        }

        private static IXenAppFarm GetFarmCom(string serverName)
        {
            // T is inferred as IXenAppFarm, so the security blanket is set on that interface's
            // proxy before the caller uses it.
            var com = (IXenAppFarm)ComUtil.GetComObjectForServer<XenAppFarmClass>(serverName);
            ComUtil.SetClientSecurity(com);

            return com;
        }
    }
}

/*
 * Reads a print job from a named pipe on a background thread and builds a FaxDocument from it, one
 * page per section, while updating a ProgressForm. The thread creates the pipe, starts an
 * asynchronous wait for a client and polls the connected flag that OnConnected sets. The caller
 * bounds that wait with WaitSafetyTimeoutConn, then either aborts with BreakJobRead or joins with
 * WaitJobRead and takes fax. pf must be set before StartJobRead.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace FaxSendUtility
{
    class PrintJobReader
    {
        Thread loaderThread;
        NamedPipeServerStream fdPipe;
        bool connected = false;
        /// <summary>
        /// Set before the abort so that OnConnected, which can still run once the pipe is closed,
        /// skips EndWaitForConnection.
        /// </summary>
        bool aborted = false;

        public String    PipeID = "";
        public FaxDocument fax;
        public ProgressForm pf;

        /// <summary>
        /// Runs when the asynchronous wait completes; setting connected releases the polling loops
        /// in ReaderThread and WaitSafetyTimeoutConn.
        /// </summary>
        void OnConnected(IAsyncResult result)
        {
            if (!aborted)
            {
                fdPipe.EndWaitForConnection(result);
                connected = true;
            }
        }

        void CreatePipe()
        {
            var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var ps = new PipeSecurity();
            ps.SetAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            String path = String.Format("\\\\.\\DravarelSendPipe{0}", PipeID);
            // Read and write are granted to the World SID, but the ACL is passed only on Win32NT
            // and other platforms get null; -1 asks for the maximum number of server instances.
            fdPipe = new NamedPipeServerStream(path, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024,
                Environment.OSVersion.Platform == PlatformID.Win32NT ? ps : null, HandleInheritability.None);
        }
        static unsafe void ReaderThread(Object param)
        {
            PrintJobReader jobReader = param as PrintJobReader;
            byte[] hBuf = new byte[8];
            byte[] buffer = new byte[1024];
            FxSectionHeader header = new FxSectionHeader();
            int r;

            try
            {
                jobReader.fax = new FaxDocument();
                jobReader.CreatePipe();
                AsyncCallback connectedFunc = new AsyncCallback(jobReader.OnConnected);
                jobReader.fdPipe.BeginWaitForConnection(connectedFunc, null);
                while (jobReader.connected == false)
                {
                    Thread.Sleep(100);
                }
                header.page = 0; header.version = 0; header.length = 0;
                // Each section is an 8-byte header whose length field gives the body size; the
                // loop ends when fewer than 8 header bytes arrive, as when the client closes the
                // pipe.
                while ((r = jobReader.fdPipe.Read(hBuf, 0, 8)) == 8)
                {
                    for (int i = 0; i < 8; i++)
                        header.Bytes[i] = hBuf[i];
                    UInt32 sectlen = header.length;
                    jobReader.pf.SetVal(0);
                    // One progress step per 1024-byte read, so a length of 2500 gives 2500 / 1024
                    // + 1 = 3.
                    jobReader.pf.SetMaxVal((int)(sectlen / 1024) + 1);
                    jobReader.pf.SetComment(String.Format(Babel.Lbl("proc_page"), jobReader.fax.pageCount + 1));
                    var ms = new MemoryStream();
                    do
                    {
                        // A zero length asks for 0 bytes, gets 0 and breaks with sectlen still 0,
                        // so an empty page stream is appended.
                        r = jobReader.fdPipe.Read(buffer, 0, (int)Math.Min(sectlen, 1024));
                        if (r <= 0)
                            break;
                        ms.Write(buffer, 0, r); sectlen -= (uint)r;
                        jobReader.pf.IncVal(1);
                    } while (sectlen > 0);
                    // A body cut short stops reading, and the pages already appended are still
                    // flushed below.
                    if (sectlen > 0)
                    {
                        ms.Close();
                        break;
                    }
                    jobReader.fax.AppendPage(ref ms);
                    ms.Close();
                }
                jobReader.fax.FlushPages();
            }
            catch (ThreadAbortException) { /** just break processing ***/ }
            finally
            {
                jobReader.pf.Kill();
                jobReader.fdPipe.Close();
            }
         }

        public bool StartJobRead()
        {
            this.loaderThread = new Thread(new ParameterizedThreadStart(ReaderThread));
            this.loaderThread.Start(this);
            return true;
        }

        public void BreakJobRead()
        {
            this.aborted = true;
            this.loaderThread.Abort();
        }

        /// <summary>
        /// Polls every 250 ms, so sec4th counts quarter seconds: Program passes 40 for 10 seconds.
        /// Returns whether a client connected.
        /// </summary>
        public bool WaitSafetyTimeoutConn(int sec4th)
        {
            for (int i = 0; i < sec4th; i++)
            {
                Thread.Sleep(250);
                if (connected)
                    break;
            }
            return connected;
        }
        public void WaitSafetyTimeoutTrans()
        {
        }
        public void WaitJobRead()
        {
            this.loaderThread.Join();
        }
    }
}

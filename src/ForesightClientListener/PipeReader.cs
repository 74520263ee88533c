using System;
using System.ComponentModel;
using System.IO;

namespace Syvirio.Lib.ForesightClientListener
{
    /// <summary>
    /// Runs the pipe read loop on a BackgroundWorker thread and hands each block read to
    /// ProgressChanged handlers as a MessageBuilder.
    /// </summary>
    public class PipeReader : BackgroundWorker
    {
        // This is the reader object to read from the client pipe.
        public StreamReader m_PipeReader;

        //flag raised to shut down reader thread.
        bool m_ShutdownThread;

        /// <summary>
        /// Constructor
        /// </summary>
        public PipeReader()
        {
            //Report progress everytime something is read in. 
            WorkerReportsProgress = true;
            //allow a backgroundworker instance to be cancelled.
            WorkerSupportsCancellation = true;
            // m_PipeReader must be set before StartReaderThread, or the first read throws and ends
            // the thread.
            DoWork += new DoWorkEventHandler(PipeReader_DoWork);
        }

        /// <summary>
        /// Start the reader thread to start listening to the messages from the pipe.
        /// </summary>
        public void StartReaderThread()
        {
            m_ShutdownThread = false;
            // RunWorkerAsync throws if the worker is still busy, so stop and wait for completion
            // before restarting.
            RunWorkerAsync();
        }

        /// <summary>
        /// stop the reader thread.
        /// </summary>
        public void StopReaderThread()
        {
            // set this to break out of the reader loop.
            m_ShutdownThread = true;

            // cancel DoWork
            CancelAsync();

        }

        /// <summary>
        /// This is the function that gets invoked by the BackgroundWorker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PipeReader_DoWork(object sender, DoWorkEventArgs e)
        {
            //keep reading from pipe until program shuts or the pipe ends.
            while (!m_ShutdownThread && !e.Cancel)
            {
                // A fresh buffer each pass, since the MessageBuilder handed to ReportProgress
                // keeps it while the next read runs.
                char[] rxMsgBuffer = new char[MessageDefs.MAX_MSG_BUFFER];
                int numOfChars = 0;

                // A read failure ends the loop and reaches RunWorkerCompleted as its Error; the end
                // of the stream, when the writing side closes the pipe, ends it too.
                try
                {
                    numOfChars = m_PipeReader.Read(rxMsgBuffer, 0, rxMsgBuffer.Length);

                    // Read blocks, so a stop request is only seen once a read returns; drop that
                    // block rather than report it.
                    if (m_ShutdownThread || e.Cancel)
                    {
                        break;
                    }

                    //normal good read
                    if (numOfChars > 0)
                    {
                        MessageBuilder currMsg = new MessageBuilder(rxMsgBuffer);
                        ReportProgress(0, currMsg);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

    }
}

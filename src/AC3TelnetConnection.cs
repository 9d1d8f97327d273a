/*
 * Keeps a Telnet session to the controller on TCP port 23, so callers can send text and wait for
 * expected replies. Connect opens the socket and starts a chain of asynchronous reads. Each
 * ReadFromStream callback decodes ASCII into a shared buffer under a lock, signals an
 * AutoResetEvent and starts the next read. WaitForString blocks on that event, drains the shared
 * buffer into its own accumulator and searches it. Send writes asynchronously, and WriteToStream
 * completes each write. On failure the callbacks close the session or clear TcpConnection, so
 * Connect must succeed before Send.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SelriVia.Properties;

namespace SelriVia
{
    class AC3TelnetConnection : CommunicationsBase
    {
        #region Private Members

        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne and then resets. Several reads before a
        /// wait fold into one signal, but their characters all stay in recievedCharacters, so
        /// nothing is lost.
        /// </summary>
        AutoResetEvent receiveNotification = new AutoResetEvent(false);
        TcpClient TcpConnection { get; set; }
        AsyncCallback receiveCallBack;
        AsyncCallback sendCallBack;

        /// <summary>
        /// Guards recievedCharacters, which the read callback appends to on a pool thread while
        /// WaitForString swaps it for an empty builder.
        /// </summary>
        object recievedCharactersLock = new object();
        StringBuilder recievedCharacters = new StringBuilder();

        #endregion

        #region Constructors

        internal AC3TelnetConnection(ApexController controller) : base(controller) { }

        #endregion

        #region Public Methods

        internal override void Connect()
        {
            // Only one live connection at a time. Close sets TcpConnection back to null, which
            // lets Connect run again.
            if (TcpConnection != null)
            {
                throw new InvalidOperationException(Resources.ConnectionActiveException);
            }

            // The delegates are built on first use and reused on every later reconnect.
            if (receiveCallBack == null)
            {
                receiveCallBack = new AsyncCallback(ReadFromStream);
            }

            if (sendCallBack == null)
            {
                sendCallBack = new AsyncCallback(WriteToStream);
            }

            ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, Resources.ConnectingToHost, ApexControllerInstance.HttpIPAddress)));

            try
            {
                // The constructor connects synchronously and throws SocketException if the host
                // cannot be reached.
                TcpConnection = new TcpClient(ApexControllerInstance.ControllerIPAddress, 23)
                {
                    ReceiveTimeout = ReceiveTimeout,
                    SendTimeout = SendTimeout,
                    NoDelay = true
                };

                byte[] initialReadBuffer = new byte[1024];

                // The buffer travels as the async state so that ReadFromStream can decode the same
                // array. Each read gets a fresh 1024-byte array.
                TcpConnection.GetStream().BeginRead(initialReadBuffer, 0, initialReadBuffer.Length, receiveCallBack, initialReadBuffer);
            }
            catch (SocketException e)
            {
                // Close leaves TcpConnection null, so a later Connect is not rejected by the
                // active-connection check.
                Close();
                throw new ArgumentException("Failed to connect", e);
            }
        }

        internal override void Close()
        {
            ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Closing"));

            // Closing the stream ends a pending read, whose callback clears TcpConnection on
            // another thread, so the connection is closed through a reference of its own.
            TcpClient connection = TcpConnection;
            if (connection != null)
            {
                try
                {
                    // GetStream throws InvalidOperationException on a socket that is no longer
                    // connected. The outer catch then closes the client and clears the reference.
                    if (connection.GetStream() != null)
                    {
                        try
                        {
                            connection.GetStream().Close();
                        }
                        catch (IOException)
                        {
                            TcpConnection = null;
                        }
                        catch (InvalidOperationException)
                        {
                            TcpConnection = null;
                        }
                    }

                    // This is the normal path: the stream is already closed, then the client is
                    // closed and the reference dropped.
                    connection.Close();
                    TcpConnection = null;
                }
                catch (IOException)
                {
                    TcpConnection = null;
                }
                catch (InvalidOperationException)
                {
                    connection.Close();
                    TcpConnection = null;
                }
            }
        }

        /// <summary>
        /// Returns all text gathered by this call once searchFor or failCase appears, compared
        /// case-insensitively, and leaves the caller to tell which one matched. The timeout applies
        /// to each wait, so it restarts whenever data arrives. Text received after the match is
        /// returned with it and is not kept for the next call.
        /// </summary>
        internal override string WaitForString(string searchFor, int timeoutSeconds, bool includeEOL, string failCase)
        {
            ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Looking for: '{0}'", searchFor + (includeEOL ? "<cr>" : ""))));

            if (includeEOL)
            {
                searchFor += EndOfLineCharacters;
            }

            StringBuilder buffer = new StringBuilder();

            while (true)
            {
                // If a read arrived before this call, the event is already set and the wait
                // returns at once, so earlier replies are not missed.
                if (receiveNotification.WaitOne((GetWaitTimeout(timeoutSeconds) * 1000), false))
                {
                    ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("More characters found, testing again"));
                }
                else
                {
                    ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Match not found, timed out"));
                    throw new ApexUploaderException("Waiting for input from Apex: timed out");
                }

                lock (recievedCharactersLock)
                {
                    if (!String.IsNullOrEmpty(recievedCharacters.ToString()))
                    {
                        buffer.Append(recievedCharacters);
                    }

                    // The fresh builder means the characters taken here are consumed and the
                    // callback starts appending to an empty one.
                    recievedCharacters = new StringBuilder();
                }

                ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Searching for '{0}' in '{1}'", searchFor, buffer)));

                // The whole accumulated text is searched on every pass, so a match split across
                // two reads is still found.
                int index = buffer.ToString().IndexOf(searchFor, StringComparison.OrdinalIgnoreCase);

                if (index >= 0)
                {
                    ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Match found"));
                    return buffer.ToString();
                }

                // The success text is checked first. If both strings appear, the result is the
                // same text either way, so the caller must inspect it.
                if (!String.IsNullOrEmpty(failCase))
                {
                    index = buffer.ToString().IndexOf(failCase, StringComparison.OrdinalIgnoreCase);

                    if (index >= 0)
                    {
                        ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Match found, failure response indicated"));
                        return buffer.ToString();
                    }
                }

                ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("No match found, waiting for more characters"));
            }
        }

        /// <summary>
        /// Sends asynchronously and returns before the bytes are written. Write errors surface
        /// later in WriteToStream, which closes the session.
        /// </summary>
        internal override void Send(string data, bool terminateLine)
        {
            // The read and write callbacks clear TcpConnection on another thread, so the
            // connection is used through a reference of its own.
            TcpClient connection = TcpConnection;
            if ((connection == null) || (!connection.Connected))
            {
                throw new ApexUploaderException("Attempted to send data on closed Telnet connection");
            }

            if (terminateLine)
            {
                data += EndOfLineCharacters;
            }

            // The terminator is added before this check, so an empty string with terminateLine
            // sends only the end-of-line characters. Without terminateLine an empty string throws.
            if (String.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException("data");
            }

            ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Sending {0} bytes: '{1}'", data.Length.ToString(CultureInfo.InvariantCulture), data)));

            // Encoding.ASCII replaces any non-ASCII character with '?'.
            System.Byte[] bytes = Encoding.ASCII.GetBytes(data);

            connection.GetStream().BeginWrite(bytes, 0, bytes.Length, sendCallBack, null);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each callback schedules the next read, so reads continue only while data keeps arriving.
        /// A zero-byte read means the peer closed the connection. The chain then stops without a
        /// new read and without clearing TcpConnection.
        /// </summary>
        void ReadFromStream(IAsyncResult asyncResult)
        {
            try
            {
                // Returning here issues no further BeginRead, which ends the read chain.
                if ((asyncResult == null) || (TcpConnection == null) || (!TcpConnection.Connected))
                {
                    return;
                }

                // Read data from the network.
                int bytesRead = TcpConnection.GetStream().EndRead(asyncResult);

                if (bytesRead > 0)
                {
                    // Convert the data to a string.
                    string characters = Encoding.ASCII.GetString((byte[])asyncResult.AsyncState, 0, bytesRead);

                    ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Reading {0} more characters: '{1}'", bytesRead.ToString(CultureInfo.InvariantCulture), characters)));

                    lock (recievedCharactersLock)
                    {
                        recievedCharacters.Append(characters);
                        // Set is called inside the lock, so a waiter that wakes always finds these
                        // characters when it takes the lock.
                        receiveNotification.Set();
                    }

                    // Wait for more data.
                    byte[] nextReadBuffer = new byte[1024];

                    TcpConnection.GetStream().BeginRead(nextReadBuffer, 0, nextReadBuffer.Length, receiveCallBack, nextReadBuffer);
                }
            }
            catch (IOException)
            {
                // Ends the read chain and releases the socket. With TcpConnection null, Send
                // rejects further data.
                Close();
            }
            catch (InvalidOperationException)
            {
                // GetStream throws this on a socket that is no longer connected. The reference is
                // dropped without closing the client.
                TcpConnection = null;
            }
        }

        /// <summary>
        /// Any failure here, or a connection already gone, closes the whole session, which also
        /// ends the pending read.
        /// </summary>
        void WriteToStream(IAsyncResult asyncResult)
        {
            if ((asyncResult == null) || (TcpConnection == null) || (!TcpConnection.Connected))
            {
                Close();
                return;
            }

            try
            {
                TcpConnection.GetStream().EndWrite(asyncResult);
            }
            catch (IOException)
            {
                Close();
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }

        #endregion

        #region IDisposable

        bool disposed;

        /// <summary>
        /// The base class is disposed first, then the session is closed and the event released. The
        /// disposed flag makes repeated calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (!disposed)
                {
                    Close();
                    receiveNotification.Close();
                    disposed = true;
                }
            }
        }

        #endregion
    }
}

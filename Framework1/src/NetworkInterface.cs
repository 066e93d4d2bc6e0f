using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace Framework1
{
    /// <summary>
    /// This class provides a connection to the MAME Asteroids via UDP.
    /// It allows to set the keys and provides information about VectorRam and Playfield,
    /// where the latter are not implemented yet
    /// </summary>
    public class NetworkInterface
    {
        // Socket to send packages to
        private Socket theSocket;
        // IP of the Emulator
        private IPAddress theServerIP;
        // Thread that runs Listen and Send
        private Thread theSendListenThread;
        // Event for the FrameReceived Event
        public event FrameReceivedEventHandler FrameReceived;
        // MayRun Flag
        private volatile bool theMayRun = true;
        // The current keys set
        private KeySet theCurrentKeys = new KeySet();

        
        /// <summary>
        /// Constructor taking the IP address as a string as param and creating the UDP socket
        /// </summary>
        /// <param name="ipAddress">Server Address</param>
        public NetworkInterface(string ipAddress)
        {
            // The socket is non-blocking, so Listen and Send never wait and the loop polls
            // continuously.
            LogOutput.LogInfo("Network", "Creating NetworkInterface");
            // IPAddress.Parse throws on a malformed string rather than returning null, so a bad
            // address ends construction here.
            theServerIP = IPAddress.Parse(ipAddress);
            if (theServerIP == null) LogOutput.LogError("Network", "Invalid IP address: " + ipAddress);
            LogOutput.LogDebug("Network", "Creating socket");
            // Port 0 lets the OS pick a free local port; the emulator replies to whatever port the
            // first Send used.
            EndPoint localEndPoint = new IPEndPoint(IPAddress.Any, 0);
            theSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // A frame is 1026 bytes (513 words plus frame number and ping), so 2048 holds one
            // datagram with room to spare.
            theSocket.ReceiveBufferSize = 2048;
            theSocket.Blocking = false;
            theSocket.Bind(localEndPoint);
            LogOutput.LogDebug("Network", "NetworkInterface created");
        }

        /// <summary>
        /// The CurrentKeys property is used by the BotPlugin to set the Keys that are to be send to the emulator.
        /// </summary>
        public KeySet CurrentKeys
        {
            get { return theCurrentKeys; }
            set { theCurrentKeys = value; }
        }

        /// <summary>
        /// This method starts the thread that runs Listen and Send
        /// </summary>
        public void Start()
        {
            LogOutput.LogInfo("Network", "Starting new thread for NetworkInterface");
            // start network loop in new thread
            theSendListenThread = new Thread(SendListenLoop);
            theSendListenThread.Start();
        }

        /// <summary>
        /// This method stops the running thread by setting the MayRun flag to false.
        /// </summary>
        public void Stop()
        {
            LogOutput.LogInfo("Network", "Stopping NetworkInterface");
            theMayRun = false;
        }

        /// <summary>
        /// This method is supposed to be running in a seperate thread.
        /// It calls Listen and Send until Stop is called, after that it exists.
        /// </summary>
        private void SendListenLoop()
        {
            // One receive attempt and one send per pass, so a key packet goes out on every pass
            // whether or not a frame arrived.
            while (theMayRun)
            {
                try
                {
                    Listen(); //UDP
                    Send();  //UDP
                }
                catch (System.Exception e)
                {
                    // Any exception is logged and the loop continues, so one bad packet or send
                    // error never ends the thread.
                    LogOutput.LogError("Network", "Exception: " + e.Message);
                }
            }
            theSocket.Close();
        }

        /// <summary>
        /// This method listens to the UDP socket to receive possible incoming data.
        /// The data is passed to the framePackage of FrameReceivedEventArgs which is passed to the OnFrameReceived method.
        /// </summary>
        private void Listen()
        {
            // Returning early keeps the non-blocking ReceiveFrom from throwing when nothing is
            // queued.
            if (theSocket.Available == 0)
            {
                LogOutput.LogDebug("Network", "Socket not available - no incoming data");
                return;
            }
            int currentRX = 0;
            // The endpoint is overwritten by ReceiveFrom with the real sender; it is not used to
            // filter packets.
            EndPoint endPoint = new IPEndPoint(theServerIP, 1979);
            byte[] currentData = new byte[theSocket.Available];
            string message = "";

            try
            {
                currentRX = theSocket.ReceiveFrom(currentData, ref endPoint);
                LogOutput.LogDebug("Network", currentRX + " bytes received");
            }
            catch (Exception e)
            {
                LogOutput.LogError("Network", "Exception in Listen():" + e.Message);
            }
            // The hex dump is built for every packet, even when debug logging produces no output.
            for (int i = 0; i < currentRX; ++i)
                message = message + currentData[i].ToString("X") + " ";
            if (currentRX > 0)
            {
                LogOutput.LogDebug("Network", "Received: " + message);
                FrameReceivedEventArgs e = new FrameReceivedEventArgs();
                e.framePackage = currentData;
                // Handlers run on the network thread, so they delay the next Send until they
                // return.
                this.OnFrameReceived(e);
            }
        }

        /// <summary>
        /// This method is repsonsible for and implements the format of the package that is sent to the emulator.
        /// </summary>
        private void Send()
        {
            // This flag is passed through to KeySet.ToByteArray, which builds the datagram.
            byte noDelay = 0x01;
            byte[] buffer = theCurrentKeys.ToByteArray(noDelay);
            LogOutput.LogDebug("Network", "Sending " + theCurrentKeys.ToString());
            // Send to MAME!
            theSocket.SendTo(buffer, buffer.Length, SocketFlags.None, new IPEndPoint(theServerIP, 1979));
        }

	
        /// <summary>
        /// throws FrameReceivedEvent
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFrameReceived(FrameReceivedEventArgs e)
        {
            if (FrameReceived != null)
                FrameReceived(this, e);
        }
    }
}

using NetworkClasses;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System;
using System.Collections.Generic;

namespace UserInterface
{
    /// <summary>
    /// Owns one TCP connection and three worker threads (monitor, listen, send); running is true
    /// only between a successful connect and the first Disconnect.
    /// </summary>
    internal class Client
    {
        // privates ---------------------------------------------------------------------------------------------------------------------------------

        private TcpClient client;

        /// <summary>
        /// Written under runningLock but read without it in the worker loops, so volatile keeps
        /// those reads current.
        /// </summary>
        private volatile bool running;
        private readonly object runningLock = new object();

        /// <summary>
        /// When set, the disconnect and connecting-failed events are suppressed and a connect that
        /// finishes afterwards tears itself down at once.
        /// </summary>
        private bool forceDisconnect;
        private readonly object forceDisconnectLock = new object();

        private Thread monitoringThread;
        private Thread listeningThread;
        private Thread sendingThread;

        /// <summary>
        /// Also the monitor object the sending thread waits on; every enqueue and every stop must
        /// pulse it or the sender can sleep forever.
        /// </summary>
        private Queue<Packet> packetsToSend;

        /// <summary>
        /// Updated by every received line, including heartbeats; IsDisconnected compares it against
        /// a 9000 ms limit.
        /// </summary>
        private DateTime lastReceivedPacketTime;
        private readonly object lastReceivedPacketTimeLock = new object();


        // public things ----------------------------------------------------------------------------------------------------------------------------

        public enum ClientEvent
        {
            ClientConnected,
            ClientConnectingFailed,
            ClientDisconnected,
            ServerDisconnected,
        }
        public delegate void ReceivedPacketHandler(Packet receivedPacket, Client sender);
        public delegate void ClientEventHandler(ClientEvent clientEvent, Client sender);

        /// <summary>
        /// Invoked methods must be non blocking !!
        /// </summary>
        public ReceivedPacketHandler RecievedPacketHandlers;

        /// <summary>
        /// Invoked methods must be non blocking !!
        /// </summary>
        public ClientEventHandler ClientEventHandlers;

        /// <summary>
        /// A failed connect raises ClientConnectingFailed unless ForceDisconnect was called
        /// meanwhile; it never throws SocketException to the caller.
        /// </summary>
        public async Task ConnectAsync(IPAddress serverIP, int port = CommunicationInfo.ConnectionPort)
        {
            forceDisconnect = false;
            // The socket must match the address family of serverIP, otherwise connecting an IPv6
            // address on an IPv4 socket fails.
            client = new TcpClient(serverIP.AddressFamily);
            try
            {
                await client.ConnectAsync(serverIP, port);
            }
            // if you try disconnecting the client while it's trying to connect this will throw a SocketException(s).
            catch (SocketException) { } 

            if (client.Connected)
            {
                monitoringThread = new Thread(MonitorDisconnects);
                listeningThread = new Thread(Listen);
                sendingThread = new Thread(SendPacketsInQueue);
                // The queue is created here, so SendPacket before the first successful connect has
                // no queue to lock on.
                packetsToSend = new Queue<Packet>();
                // Reset before the monitor starts, otherwise an old timestamp would make
                // IsDisconnected report a drop immediately.
                lastReceivedPacketTime = DateTime.Now;
                lock (runningLock)
                {
                    // Set before the threads start, since each loop exits at once if running is
                    // still false.
                    running = true;
                }
                monitoringThread.Start();
                listeningThread.Start();
                sendingThread.Start();

                // a thread might call ForceDisconnect before running gets set = true. 
                // This would execute Disconnect before monitoring, listening and sendingThread get started.
                // But Disconnect would get executed 2 times from 2 different threads
                // => not ok ! 
                // using locks is an easy workaround
                lock (forceDisconnectLock)
                {
                    if (forceDisconnect)
                    {
                        DisconnectAsync();
                    }
                }
            }
            else
            {
                // The socket that failed to connect is released.
                client.Close();
                lock (forceDisconnectLock)
                {
                    if (!forceDisconnect)
                    {
                        // ClientEventHandlers must have at least one subscriber here; a null
                        // delegate would throw on GetInvocationList.
                        foreach (ClientEventHandler e in ClientEventHandlers.GetInvocationList()) // don't want object to send his own event
                        {
                            e(ClientEvent.ClientConnectingFailed, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns immediately; Disconnect runs on the thread pool because it joins the worker
        /// threads and must not run on one of them or on the UI thread.
        /// </summary>
        public void DisconnectAsync() // can be invoked by ConnectAsync, by threads or by another class/object.
        {
            Task.Run(() =>
            {
                Disconnect(DisconnectCaller.Client);
            });
        }

        private enum DisconnectCaller
        {
            Client,
            MonitoringThread,
            SendingThread,
            ListeningThread,

        }

        /// <summary>
        /// The caller identifies which worker is running this call so that thread never joins
        /// itself.
        /// </summary>
        private void Disconnect(DisconnectCaller caller)
        {
            bool wasRunning;
            lock (runningLock)
            {
                // Swapping running under the lock lets only the first of several concurrent
                // callers do the teardown; later callers see wasRunning false and return.
                wasRunning = running;
                running = false;
            }

            if (wasRunning)
            {
                if (caller != DisconnectCaller.ListeningThread)
                {
                    // this is needed so that if the server was terminated in a very rude way we wouldn't block
                    // because we try Joining the listeningThread while it's blocked because it can't detect that the server was interrupted
                    listeningThread.Join(100);
                }

                if (caller != DisconnectCaller.SendingThread)
                {
                    // we need to increase our chances to pulse the sendingThread only if it's waiting,
                    // if it's not waiting then it's either already had the chance to terminate if running = false 
                    // or in the middle of sending the current packet (in the queue)
                    // if the thread isn't waiting and it's in the middle of sending the current packet, then it doesn't matter if we pulse it,
                    // it might just execute fine or throw an exception if the socket is already closed.
                    lock (packetsToSend)
                    {
                        // Wakes the sender from Monitor.Wait so it sees running == false and
                        // leaves its loop.
                        Monitor.PulseAll(packetsToSend);
                    }
                    // Bounded wait first; the unbounded joins come only after CloseConnection has
                    // broken any blocked read or write.
                    sendingThread.Join(100);
                }

                // to interrupt whatever work the threads are trying to do
                CloseConnection();

                // wait for the threads to stop ( they can't start again because running == false)
                if (caller != DisconnectCaller.MonitoringThread)
                {
                    // The monitor can be inside its 1000 ms sleep, so this join may take up to
                    // about one second.
                    monitoringThread.Join();
                }

                if (caller != DisconnectCaller.ListeningThread)
                {
                    listeningThread.Join();
                }

                if (caller != DisconnectCaller.SendingThread)
                {
                    lock (packetsToSend)
                    {
                        // Pulsed again in case the sender reached Wait after the first pulse.
                        Monitor.PulseAll(packetsToSend);
                    }
                    sendingThread.Join();
                }


                // Cleared so a later ConnectAsync creates fresh threads.
                monitoringThread = null;
                listeningThread = null;
                sendingThread = null;

                lock (forceDisconnectLock)
                {
                    if (!forceDisconnect)
                    {
                        foreach (ClientEventHandler e in ClientEventHandlers.GetInvocationList()) // don't want object to send his own event
                        {
                            e
                                (
                                caller == DisconnectCaller.Client ? ClientEvent.ClientDisconnected : ClientEvent.ServerDisconnected,
                                this
                                );
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Stops the connection without raising any disconnect event; also works while ConnectAsync
        /// is still pending.
        /// </summary>
        public void ForceDisconnect()
        {
            lock (forceDisconnectLock)
            {
                forceDisconnect = true;
            }
            bool isOn;
            lock (runningLock)
            {
                isOn = running;
            }
            if (isOn)
            {
                DisconnectAsync();
            }
        }


        /// <summary>
        /// A synchronous method that enqueues a Packet to be sent to the Server by the sendingThread.
        /// </summary>
        public void SendPacket(Packet packet)
        {
            lock (packetsToSend)
            {
                packetsToSend.Enqueue(packet);
                Monitor.PulseAll(packetsToSend);
            }
        }


        /// <summary>
        /// Runs until this game controller is finished and isn't connected to the server anymore,
        /// this happends when:
        /// - we terminate the connection with a controller.forceDisconnect() method, for when the window gets closed or user terminates the program
        /// - we lose connection to server/other controller ( an expection gets thrown, which means that
        /// the client's Disconnect() method gets called because lastRecievedPacketTime is too old, so the other controller must have disconnected)
        /// Sends a signal packet every 1 seconds to show that this controller is alive.
        /// </summary>
        private void MonitorDisconnects()
        {
            bool disconnected = false;
            // Each pass checks for silence, then sleeps one second and enqueues a heartbeat, so
            // the server receives roughly one Heartbeat per second.
            while (running)
            {
                if (IsDisconnected())
                {
                    disconnected = true;
                    break;
                }
                Thread.Sleep(Packet.HeartBeatFrequency);

                SendPacket(new Packet(Packet.ID.Heartbeat));
            }
            if (disconnected)
            {
                // Called only on a timeout; when running was cleared by someone else, that caller
                // does the teardown.
                Disconnect(DisconnectCaller.MonitoringThread);
            }
        }


        /// <summary>
        /// Runs until this controller is finished, 
        /// or until an exception gets thrown for the client's Disconnect() method gets called for one of the reasons in MonitorDisconnects()
        /// or returns if the reader is null because the client(us) wants to close the connection
        /// Always receives a packet from the client (for as long as a packet is available to be received) 
        /// and invokes the appropriate eventHandler.
        /// </summary>
        private void Listen()
        {
            StreamReader reader = new(client.GetStream());
            // One read is always outstanding; the next one starts as soon as the previous result
            // is taken.
            var recieving = ReceivePacketAsync(reader);
            while (true)
            {
                if (!running)
                {
                    break;
                }
                // we NEED to receive packets continuously so we can stop if the client crashed
                // so a good approach would be to create a packet Queue in this thread and receive packets continuously and push them into the queue. 
                // but we can't check if that queue is empty or not, and there's no point receiving a packet from the queue every time it's not empty because
                // we receive packets just so we can detect when a client crashed => that happens when 
                // - after the lastRecievedPacketTime gets more than 9 seconds apart from the curr time
                // - we receive an exception while trying to receive a packet
                // => these are the only things we want to check everytime while receiving a packet.
                // => there's no point receiving a packet other than those 2 reasons
                //.
                //. => we would try receiving a packet asynchronously everytime we call PacketReceiveAsync()
                // and we would check for the exception and the lastRecievedPacketTime on the main thread everytime this loop repeats.
                //.
                //. => TLDR: this way we always try to receive a packet and check for exceptions and whatnot on the main thread
                Packet? packet;
                try
                {
                    // Blocks until a line arrives or the stream fails; a closed stream after
                    // CloseConnection shows up here as AggregateException.
                    packet = recieving.Result;
                }
                catch (AggregateException)
                {
                    break;
                }
                // Started before the handlers run so reading continues while handlers execute.
                recieving = ReceivePacketAsync(reader);

                // A null result means the remote side closed the stream; the loop keeps running
                // until the 9000 ms timeout or an exception ends it.
                if (packet != null)
                {
                    // The Connected packet is turned into the ClientConnected event instead of being
                    // passed to the packet handlers.
                    if (packet.Value.PacketID != Packet.ID.Connected) // because the server knows immidietly that we've started connecting which isn't suitable
                    {
                        RecievedPacketHandlers(packet.Value, this);
                    }
                    else
                    {
                        foreach (ClientEventHandler e in ClientEventHandlers.GetInvocationList()) // don't want object to send his own event
                        {
                            e(ClientEvent.ClientConnected, this);
                        }
                    }
                }
            }
            Disconnect(DisconnectCaller.ListeningThread);
        }


        /// <summary>
        /// Runs until this controller is finished, 
        /// or until an exception gets thrown for the client's Disconnect() method gets called for one of the reasons in MonitorDisconnects()
        /// Sends packets to the client whenever the packetsToSend queue is not empty until the controller finishes.
        /// </summary>
        private void SendPacketsInQueue()
        {
            // Lines end with a single \n, matching the line-by-line reads on the other side.
            StreamWriter writer = new(client.GetStream()){ NewLine = CommunicationInfo.NewLine };
            Task sending = null;
            while (running)
            {
                lock (packetsToSend)
                {
                    // The loop guards against spurious wakeups and against pulses from SendPacket
                    // that another pass already consumed.
                    while (packetsToSend.Count == 0 && running)
                    {
                        Monitor.Wait(packetsToSend);
                    }

                    // an empty queue here means we stopped running
                    sending = packetsToSend.Count == 0 ? null : SendPacketAsync(writer, packetsToSend.Dequeue());
                }
                if (sending == null)
                {
                    break;
                }
                try
                {
                    // Packets go out one at a time in queue order; a write failure ends the thread
                    // and starts a teardown.
                    sending.Wait(); // to check for exceptions on the main thread
                }
                catch (AggregateException)
                {
                    break;
                }
            }
            Disconnect(DisconnectCaller.SendingThread);
        }


        /// <summary>
        /// An asynchronous method that sends a Packet to the client.
        /// This method is non-blocking while it sends the Packet.
        /// </summary>
        private static async Task SendPacketAsync(StreamWriter writer, Packet packet)
        {
            await writer.WriteLineAsync(packet.ToJson());
            await writer.FlushAsync();
        }


        /// <summary>
        /// An asynchronous method that receives a Packet from the client.
        /// This method is non-blocking while it waits to receive a new Packet.
        /// Returns null when the stream has been closed by the other side.
        /// </summary>
        private async Task<Packet?> ReceivePacketAsync(StreamReader reader)
        {
            // Each packet is one JSON line; ReadLineAsync returns null only at end of stream.
            string jsonLine = await reader.ReadLineAsync();
            if(jsonLine == null)
            {
                // client wants to close the connection with us and is shuting down the stream
                // none of the stream's endpoint are acssessable anymore
                return null;
            }

            lock (lastReceivedPacketTimeLock)
            {
                lastReceivedPacketTime = DateTime.Now;
            }
            return jsonLine.FromJson<Packet>();
        }

        
        /// <summary>
        /// Closes the connection regardless of the resources that have been aquired.
        /// </summary>
        private void CloseConnection()
        {
            // GetStream throws once the socket is not connected, so the stream is closed only
            // while connected.
            if (client.Connected)
            {
                client.GetStream().Close();
            }
            client.Close();
        }

        /// <summary>
        /// Detects if the client is disconnected.
        /// Assumes the client has been connected for some time.
        /// </summary>
        public bool IsDisconnected()
        {
            double timeSinceLastReceivedPacket;
            lock (lastReceivedPacketTimeLock)
            {
                timeSinceLastReceivedPacket = (DateTime.Now - lastReceivedPacketTime).TotalMilliseconds;
            }
            // 9000 ms equals about nine missed one-second heartbeats.
            return timeSinceLastReceivedPacket > 9000; // we've gone pretty long without receiving a signal packet 
                                                       // => client most have crashed, let's disconnect the client
        }
    }
}

using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace SharpBot
{
	/// <summary>
	/// Identd implementation .  This class provides the ident info for  networks 
	/// that require it. 
	/// </summary>
	public class IdentServer
	{

        public static bool active = false;
        /// <summary>
        /// A single shared thread, so the ident listener can run only once per process.
        /// </summary>
        private static Thread worker = new Thread(new ThreadStart(Listen));

        /// <summary>
        /// Call this to start the listener on the ident port
        /// </summary>
        public static void Start() {
            // The identd answers only while the bot runs; it must not keep the process alive.
            worker.IsBackground = true;
            worker.Start();
        }

        public static void Stop() {
            // Thread.Abort ends the listener even while it is blocked in AcceptTcpClient.
            worker.Abort();
            active = false;
        }

        /// <summary>
        /// Listens for ident requests on the ident port
        /// </summary>
        private static void Listen() {
            try {
                active = true;
                // start up a tcp listener for ident port
                TcpListener listener = new TcpListener(IPAddress.Any, Engine.IdentdPort);
                listener.Start();

                while (active) {
                    // bot didint  exit so keep looping
                    TcpClient newClient = listener.AcceptTcpClient();
                    Console.WriteLine("Ident requested...");

                    // grab the  network io from the client
                    NetworkStream netStream = newClient.GetStream();
                    StreamReader reader = new StreamReader(netStream);

                    string requestString = null;

                    // grab routing information from the server
                    while ((requestString = reader.ReadLine()) != null) {
                        // the response string
                        Byte[] response = Encoding.ASCII.GetBytes(requestString + " : USERID : " + Engine.IdentdSystem + " : " + Engine.IdentdUser + "\r\n");

                        netStream.Write(response, 0, response.Length);
                        Console.WriteLine("Identd replied: " + Encoding.ASCII.GetString(response));

                        // Only the first line from each client is answered; the connection is then
                        // closed.
                        break;
                    }
                    newClient.Close();
                }
            } catch (Exception ex) {
                // Any socket error, such as the port already being in use, stops the listener for
                // good.
                Console.WriteLine("Identd stopped: " + ex.Message);
                active = false;
            }
        }
		
	}
}

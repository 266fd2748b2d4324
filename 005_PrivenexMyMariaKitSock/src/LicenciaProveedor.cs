/*
 * Requests a token from a remote server over one TCP exchange and returns it, or returns null on
 * any failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Privenex.Util.Log;

namespace Privenex.MyMaria.KitSock
{
    public static class LicenciaProveedor
    {
        /// <summary>
        /// Resolves the server name, uses the first address it gets on port 9275, and sends CONN,
        /// cuitDespachante, aduana and licencia joined by exclamation marks in ASCII. One Receive
        /// reads at most 1024 bytes. NUL bytes in the reply become separators before it is split,
        /// and when part 0 is OK, part 2 is returned, so a reply shaped OK!a!b yields b.
        /// </summary>
        public static string generarTokenPrivenex(string licencia, string cuitDespachante, String aduana) {
            // Data buffer for incoming data.  
            byte[] bytes = new byte[1024];

            try
            {

                var hostEntry = Dns.GetHostEntry("licencias.example");
                IPAddress ipAddress = hostEntry.AddressList[0];
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, 9275);    //Puerto que ronda licencia

                // Create a TCP/IP  socket.  
                using (Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Connect to Remote EndPoint  
                    sender.Connect(remoteEP);

                    Console.WriteLine("Socket connected to {0}",
                        sender.RemoteEndPoint.ToString());
                    
                    //le pedimos la generacion de token al proveedor
                    string conn = "CONN!" + cuitDespachante + "!" + aduana + "!" + licencia ;
                    byte[] msg = Encoding.ASCII.GetBytes(conn);

                    // Send the data through the socket.  
                    int bytesSent = sender.Send(msg);

                    // Receive the response from the remote device.  
                    int bytesRec = sender.Receive(bytes);
                
                    string respuesta = Encoding.ASCII.GetString(bytes, 0, bytesRec);

                    // Release the socket.  
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();

                    // An OK reply with fewer than three parts throws IndexOutOfRangeException,
                    // which the general catch below turns into null.
                    string[] lstRespuesta = respuesta.Replace('\0','!').Split('!');
                    
                    if(lstRespuesta[0]== "OK")
                    {
                        return lstRespuesta[2];
                    }
                    else
                    {
                        Logger.Error("Error gestinar token Privenex " + respuesta+ " ");
                        return null;
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
                return null;
            }
            catch (SocketException se)
            {
                Console.WriteLine("SocketException : {0}", se.ToString());
                return null;
            }
            catch (Exception e)
            {
                // Every exception ends in this catch or one of the two above, is written to the
                // console and yields null, so callers must test the result for null.
                Console.WriteLine(e.ToString());
                return null;
            }
        }
    }
}

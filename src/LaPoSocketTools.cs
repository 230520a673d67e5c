/*
 * Finds which local IP address the servers see for this machine by asking each configured server
 * in turn. For each server it connects and expects a greeting starting with OK. It then sends
 * MYIP, expects exactly OK, reads the address the server reports and looks for it among this
 * host's addresses. The first match ends the search, and the parameterless overload discards which
 * server answered.
 */
using System.Net;

namespace De.Zenmenia.Socket
{
    public class LaPoSocketTools
    {
        public static IPEndPoint LokaleAdresseBestimmen()
        {
            return LaPoSocketTools.LokaleAdresseBestimmen(out _);
        }

        public static IPEndPoint LokaleAdresseBestimmen(out IPEndPoint? kontaktZuServer)
        {
            IPEndPoint? retValue = null;
            kontaktZuServer = null;

            List<IPEndPoint> serveradressen = new List<IPEndPoint>();
            // IPAddress.Parse runs outside the try block, so an entry that is not a literal IP
            // address throws out of the method instead of being skipped.
            foreach (string server in LaPoHost.Servers)
                serveradressen.Add(new IPEndPoint(IPAddress.Parse(server), LaPoHost.Port));

            foreach (IPEndPoint ipEndPoint in serveradressen)
            {
                try
                {
                    using (LaPoSocketHandler laPoSocketHandler = new LaPoSocketHandler(new System.Net.Sockets.TcpClient(ipEndPoint.Address.ToString(), ipEndPoint.Port)))
                    {
                        //er braucht den Text als Antwort
                        String result = laPoSocketHandler.ReadLine();

                        if (result.StartsWith("OK"))
                        {
                            //Wenn er zumindest antwortet, dann anfragen, was er sich gemerkt hatl
                            laPoSocketHandler.WriteLine("MYIP");

                            //SERVERANTWORT OK?
                            result = laPoSocketHandler.ReadLine();
                            if (result == "OK")
                            {
                                //NAECHSTE ZEILE ANFORDERN
                                result = laPoSocketHandler.ReadLine();

                                // IPv6 link-local addresses are skipped, and the rest are compared
                                // to the reported line as exact strings.
                                IPHostEntry localhost = Dns.GetHostEntry(Dns.GetHostName());

                                foreach (IPAddress ip in localhost.AddressList)
                                {
                                    if (!ip.IsIPv6LinkLocal)
                                    {
                                        if (ip.ToString() == result)
                                        {
                                            // The returned endpoint pairs the matching local
                                            // address with port 5000, not with the server's port.
                                            retValue = new IPEndPoint(ip, 5000);
                                            kontaktZuServer = ipEndPoint;
                                            break;
                                        }
                                    }

                                }

                                if (retValue != null)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {

                    //ich hoffe er erwischt den, der erfolgreich ist
                }
            }

            // Null when no server could be reached or no reported address matched; an error on one
            // server is swallowed and the next one is tried.
            return retValue;

        }
    }
}

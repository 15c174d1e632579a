/*
 * An alternative server component built on HttpServer with three worker threads. It picks a random
 * free port from 8100 to 8399 at construction and gives up once all 300 ports have failed.
 */
using System;
using System.Collections.Generic;
using SeldeVik.MiniJSON;
using SeldeVik;

namespace SeldeVik
{
	public class LocalServer1 : EngineComponent
	{

        public int port = 0;
        public bool isReady = false;

        private HttpServer httpServer = new HttpServer(3);

        public LocalServer1() : base("LocalServer")
        {
             System.Random random = new System.Random();
             bool ok = false;
             HashSet<int> tried = new HashSet<int>();
             while (!ok) {
                 // httpServer.Start throws when the port is taken, so componentReady runs only
                 // after a successful bind.
                 port = random.Next (8100, 8400);
                 try {
                    httpServer.Start (port);
                     Logger.debug ("LocalServer: Listening on port "+port, Logger.Priority.INFO);
                     componentReady();
                     ok = true;
                 } catch (Exception ) {
                     // if already in use, keep going
                     tried.Add (port);
                     if (tried.Count >= (8400 - 8100)) throw;
                 }
             }
        }

        public void restart(){
            httpServer.Stop ();
            httpServer.Start (port);
        }

        public string status(){
            return "OK";
        }

	}
}

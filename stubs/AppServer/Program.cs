// Stand-in for the application server that KNmParei talks to over WCF: it serves the contract
// IKNmPareiWCF from an in-memory SQLite database seeded by a script.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using KNmPareiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// mono AppServer.exe address service script, for example
        /// 127.0.0.1:8523 KNmPareiWCF stubs/AppServer/demo.sql. Runs until it is killed.
        /// </summary>
        static void Main(string[] args)
        {
            Start(args[0], args[1], args[2]);
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens a new in-memory database for the process, runs the script on it and hosts the
        /// service at net.tcp://{address}/{service}, one service instance per session.
        /// </summary>
        public static ServiceHost Start(string address, string service, string script)
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var command = new SqliteCommand(File.ReadAllText(script), db))
            {
                command.ExecuteNonQuery();
            }
            KNmPareiService.Db = db;

            var host = new ServiceHost(typeof(KNmPareiService));
            host.AddServiceEndpoint(typeof(IKNmPareiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + address + "/" + service);
            host.Open();
            return host;
        }
    }
}

// Plays the part of the COM client: mono Example.exe HOST PORT USER PASSWORD
using System;
using KactusClient;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppServerBridge bridge = new AppServerBridge();
            // Host and port come from the first two arguments, and the third and fourth are the
            // user and password for the login.
            bridge.Set_Appserver(args[0], args[1]);

            object dataOut;
            string txtError;
            int ret = bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError);
            Console.WriteLine("ProgramLogin: " + ret + " " + txtError);
            if (ret == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
                ret = bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out txtError);
                // dataOut comes back as an object array, and its first element holds the server's
                // answer.
                Console.WriteLine("EjecutarSQL: " + ret + " " + ((object[])dataOut)[0]);
            }
            bridge.Dispose();
        }
    }
}

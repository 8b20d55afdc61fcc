// Stand-in for the outside single-instance library: a named Mutex decides the first instance,
// and a named pipe carries each later launch's arguments to the first instance's callback.
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SingleInstanceApplication
{
    public class InstanceCallbackEventArgs : EventArgs
    {
        public InstanceCallbackEventArgs(string[] commandLineArgs)
        {
            CommandLineArgs = commandLineArgs;
        }

        public string[] CommandLineArgs { get; private set; }
    }

    public static class ApplicationInstanceManager
    {
        // Held for the life of the process so the name stays taken.
        private static Mutex instanceMutex;

        public static bool CreateSingleInstance(string name, EventHandler<InstanceCallbackEventArgs> callback, string[] args)
        {
            bool createdNew;
            var mutex = new Mutex(true, name, out createdNew);
            if (createdNew)
            {
                if (callback == null)
                {
                    mutex.ReleaseMutex();
                    mutex.Close();
                    return true;
                }
                instanceMutex = mutex;
                var server = new NamedPipeServerStream(name, PipeDirection.In);
                new Thread(() => Listen(server, callback)) { IsBackground = true }.Start();
                return true;
            }
            mutex.Close();

            var message = new[] { Assembly.GetEntryAssembly().Location }
                .Concat(args ?? Environment.GetCommandLineArgs().Skip(1)).ToArray();
            try
            {
                using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    client.Connect(5000);
                    var writer = new BinaryWriter(client);
                    writer.Write(message.Length);
                    foreach (var arg in message)
                        writer.Write(arg);
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
            return false;
        }

        private static void Listen(NamedPipeServerStream server, EventHandler<InstanceCallbackEventArgs> callback)
        {
            while (true)
            {
                server.WaitForConnection();
                var reader = new BinaryReader(server);
                var received = new string[reader.ReadInt32()];
                for (int i = 0; i < received.Length; i++)
                    received[i] = reader.ReadString();
                server.Disconnect();
                callback(null, new InstanceCallbackEventArgs(received));
            }
        }
    }
}

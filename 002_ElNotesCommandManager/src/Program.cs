/*
 * Launches ElNotes after setting the working directory to this executable's folder; when run with
 * "-a", it checks which of the keys F1 to F24 is held and passes that key name on with "-a". The
 * arguments go to ApplicationInstanceManager.CreateSingleInstance, and ElNotes.exe is started only
 * when that call returns true.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Diagnostics;
using System.Reflection;
using System.IO;

using System.Windows;
using SingleInstanceApplication;

namespace ElNotesCommandManager
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // setting working directory of this executable
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // This lets the relative path "ElNotes.exe" below resolve next to this executable.
            Directory.SetCurrentDirectory(assemblyFolder);

            Key key = Key.None;
            if (args.Length > 0 && args[0] == "-a")
            {

                // The check runs up to 10 times and stops at the first held key.
                int nAttemps = 10;
                for (int i = 0; i < nAttemps; i++)
                {

                    // The first held key in enum order wins; with F1 and F3 both held, F1 is used.
                    foreach (Key k in Enum.GetValues(typeof(Key)).Cast<Key>().Where(k => k >= Key.F1 && k <= Key.F24))
                    {
                        if (Keyboard.IsKeyDown(k))
                        {
                            key = k;
                            break;
                        }
                    }

                    if (key != Key.None)
                    {
                        break;
                    }

                }

                if (key != Key.None)
                {
                    // key found
                    RunElNotes(new string[2] { "-a", Enum.GetName(typeof(Key), key) });
                    // Exiting here skips the plain "-a" call below.
                    Environment.Exit(0);
                }

                // default
                RunElNotes(new string[1] { "-a" });
                return;
            }

            RunElNotes();

        }

        static void RunElNotes(string[] newargs = null)
        {
            // Any exception is swallowed, so a failed launch ends without a message.
            try
            {

                // main GUID key
                const string ElNotesGUID = "ElNotes";

                bool isFirstInstance = ApplicationInstanceManager.CreateSingleInstance(ElNotesGUID, null, newargs);
                if (isFirstInstance)
                {
                    // starting ElNotes
                    Process.Start("ElNotes.exe");
                }
            }
            catch (Exception)
            { }
        }

    }
}

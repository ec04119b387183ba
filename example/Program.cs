/*
 * Runs one FTP session from the command line. It reads the connection settings, connects in
 * passive mode, uploads a short UTF-8 text to the root, prints the root listing, downloads the
 * same file back into memory and prints it, then logs off. Every step goes through Run, which
 * turns a failed command into an InvalidOperationException, so the first failure skips the
 * remaining steps and Main returns 1. The finally block disconnects on every path, including a
 * failed Connect.
 */
using System;
using System.IO;
using System.Text;
using MELVALOR.Log;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using MELVALOR.PathString;

namespace Example
{
    /// <summary>
    /// ホストプログラムの役割だけをする例: 接続し、小さなファイルをアップロードし、
    /// ログインディレクトリの一覧を表示し、ファイルをダウンロードして、ログオフします。
    /// </summary>
    /// <remarks>引数: [host] [port] [user] [password]。既定値はテスト用サーバーのものです。</remarks>
    internal static class Program
    {
        static int Main(string[] args)
        {
            // Each setting comes from the positional argument if there is one, else from the
            // environment variable, else from the built-in default. With one argument, the host
            // comes from it and the port from FTP_PORT or 2121.
            string host = Argument(args, 0, "FTP_HOST", "127.0.0.1");
            // Parsed before the try block, so a non-numeric port ends Main with a FormatException
            // before any connection is made.
            int port = int.Parse(Argument(args, 1, "FTP_PORT", "2121"));
            string user = Argument(args, 2, "FTP_USER", "melvalor");
            string password = Argument(args, 3, "FTP_PASSWORD", "melvalor-pass");

            // Active-mode data connections would listen on ports 40000 to 40199, and results such
            // as listings go to standard output through the Reporter.
            FtpSession session = new FtpSession(new PortEntry(40000, 40199), new Reporter(Console.Out), new SessionOptions());
            session.PassiveMode = true;
            try
            {
                session.Connect(host, port, new BasicFtpLogon(user, password), new MessageLog(Console.Out));

                PathWithFilter file = new PathWithFilter("/example.txt");
                // The data command sets up the data connection, and the upload runs after it
                // inside one CompositeCommand, which stops at whichever of the two fails first.
                DataCommand data = session.CreateDataCommand(session.PassiveMode);
                byte[] text = Encoding.UTF8.GetBytes("Hello from MELVALOR.Net\n");
                Run(session, new CompositeCommand(data, new UploadCommand(data, file, new MemoryStream(text))));

                Console.WriteLine("--- listing of / ---");
                Run(session, session.CreateDirectoryList(new PathInfo()));

                MemoryStream received = new MemoryStream();
                // The download gets its own data command instead of reusing the one from the
                // upload.
                data = session.CreateDataCommand(session.PassiveMode);
                Run(session, new CompositeCommand(data, new DownloadCommand(data, file, received)));
                Console.WriteLine("--- downloaded " + file.FullPath + " ---");
                Console.Write(Encoding.UTF8.GetString(received.ToArray()));

                Run(session, new LogoffCommand(new BasicFtpLogon(user, password)));
                return 0;
            }
            catch (ServerConnectException)
            {
                Console.Error.WriteLine("Could not connect or log on to " + host + ":" + port);
                return 1;
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // Disconnect does nothing when Connect never stored a connection, so it also runs
                // quietly after a failed connection.
                session.Disconnect();
            }
        }

        static string Argument(string[] args, int index, string variable, string fallback)
        {
            if (index < args.Length)
                return args[index];
            return Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        static void Run(FtpSession session, FtpCommand command)
        {
            session.ExecuteCommand(command);
            // Commands report failure through their state rather than by throwing, so the aborted
            // flag is checked after every execution.
            if (command.IsAborted)
                throw new InvalidOperationException(command.LastError.Message);
        }
    }
}

// Stand-in for the SmartTrader sign-in and storage service that the program's workspace export
// (SmartTraderExportManager) signs in to and sends workspaces to. The service is outside the
// program and can't be had here, so it answers in process: it signs in the accounts of its data
// file (DataFile), answers the lowest program version it serves (the file's first line), and keeps
// the workspaces it receives as files in StorageFolder, one folder per user.
using System;
using System.IO;
using System.Linq;

namespace SmartTraderService
{
    public static class STService
    {
        /// <summary>
        /// The service's data: lines starting with '#' are comments; the first other line is the
        /// lowest program version served, each further one an account, user and password apart by
        /// white space. A relative path is taken from the application's folder.
        /// </summary>
        public static string DataFile = Path.Combine("SmartTrader", "accounts.txt");

        /// <summary>Where the received workspaces are kept; relative as DataFile.</summary>
        public static string StorageFolder = Path.Combine("SmartTrader", "Workspaces");

        /// <summary>
        /// The user's session, or null when the user or password is wrong; throws when the service
        /// can't be reached (its data can't be read).
        /// </summary>
        public static STSession SignIn(string user, string password)
        {
            var lines = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile))
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#")).ToList();
            var known = lines.Skip(1).Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Any(account => account.Length == 2 && account[0] == user && account[1] == password);
            return known ? new STSession(user, lines[0].Trim()) : null;
        }
    }

    public class STSession
    {
        private readonly string _folder;

        internal STSession(string user, string minimumVersion)
        {
            MinimumVersion = minimumVersion;
            _folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, STService.StorageFolder, user);
        }

        /// <summary>The lowest program version that the service serves.</summary>
        public string MinimumVersion { get; private set; }

        /// <summary>Keeps the workspace under its name, replacing one of the same name.</summary>
        public void SaveWorkspace(string name, byte[] data)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, name), data);
        }
    }
}

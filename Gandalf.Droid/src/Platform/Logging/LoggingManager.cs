/*
 * Configures NLog from the base class's level and console/file switches. Log files live in a logs
 * folder under the app's files directory, where expired ones are pruned, and they are shared as a
 * single zip through a FileProvider. The constructor builds the configuration, installs
 * NLogManager as the log provider, and rebuilds the configuration whenever the log state changes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Common.Logging;
using Gandalf.Managers.LoggingManager;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Support.V4.App;
using Java.Util.Zip;
using LogLevel = Common.Logging.LogLevel;
using Plugin.CurrentActivity;

namespace Gandalf.Droid.Platform.Logging
{
    public class LoggingManager : BaseLoggingManager
    {
        public LoggingManager()
        {
            ConfigureLog();

            LogProvider.LogManager = new NLogManager();

            // Each rebuild replaces NLog's whole configuration. With file logging on, it calls
            // PrepareLogFile again, which creates or empties the file named by GetLogFileName.
            LogStateChanged += (object e, EventArgs s) => { ConfigureLog(); };
        }

        public override IPersistenceManager GetPersistenceManager()
        {
            return PlatformSingletons.PersistenceManager;
        }

        public override void ShareLogs()
        {
            var fileName = CreateZipFile();

            // The authority must match a FileProvider declared for the package, or GetUriForFile
            // throws.
            var authority = Android.App.Application.Context.PackageName + ".provider";
            var uri = FileProvider.GetUriForFile(CrossCurrentActivity.Current.Activity, authority, new Java.IO.File(fileName));

            var sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("application/zip");
            sendIntent.PutExtra(Intent.ExtraStream, uri);
            sendIntent.PutExtra(Intent.ExtraSubject, "logs.zip");
            sendIntent.PutExtra(Intent.ExtraText, "Sharing the diagnistics logs");
            // Lets the app picked in the chooser read the content URI.
            sendIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

            CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(sendIntent, "Share Diagnostics"));
        }

        public override IEnumerable<string> GetLogFiles()
        {
            // Returns bare file names, so CreateZipFile rebuilds full paths from GetLogPath.
            // Listing goes through GetLogPath, so expired files are pruned first.
            return Directory.GetFiles(GetLogPath()).Select(e => Path.GetFileName(e));
        }

        protected void PrepareLogPathDirectory(string path)
        {
            Directory.CreateDirectory(path);

            foreach (var file in Directory.GetFiles(path))
            {
                // Age is measured from creation time against LogfileLifetime. With a lifetime of 7
                // days, for example, a file created 8 days ago is deleted on the next call.
                if (DateTime.Now.Subtract(File.GetCreationTime(file)) > LogfileLifetime)
                {
                    File.Delete(file);
                }
            }
        }

        private string GetLogPath()
        {
            var path = Android.App.Application.Context.FilesDir.AbsolutePath;

            path += "/logs";

            // Every caller of GetLogPath (listing, zipping and preparing a log file) creates the
            // folder if needed and prunes it first.
            PrepareLogPathDirectory(path);

            return path;
        }

        private string CreateZipFile()
        {
            var path = GetLogPath();
            var zipPath = Android.App.Application.Context.CacheDir.AbsolutePath + "/zips";
            Directory.CreateDirectory(zipPath);

            var filePath = zipPath + "/logs.zip";

            // FileMode.CreateNew throws when the file already exists, so any earlier zip is
            // deleted first. Only one logs.zip is kept, in the cache folder.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            var fsOut = new FileStream(filePath, FileMode.CreateNew);
            var zipOutput = new ZipOutputStream(fsOut);

            var buffer = new byte[4096];

            foreach (var file in GetLogFiles())
            {
                var zipEntry = new ZipEntry(file);
                zipOutput.PutNextEntry(zipEntry);

                var fsInput = new FileStream(path + "/" + file, FileMode.Open);
                int read;

                // Copies each log in 4 KB chunks, writing only the count actually read, so the
                // last partial chunk isn't padded.
                while ((read = fsInput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zipOutput.Write(buffer, 0, read);
                }

                zipOutput.CloseEntry();

                fsInput.Close();
            }

            zipOutput.Close();

            return filePath;
        }

        private string PrepareLogFile()
        {
            var path = GetLogPath() + "/" + GetLogFileName();

            // File.Create makes the file or truncates an existing one, and Dispose releases the
            // handle so NLog can open it.
            File.Create(path).Dispose();

            return path;
        }

        private void ConfigureLog()
        {
            var logConfiguration = new LoggingConfiguration();
            var logLevel = LogLevel;
            // LogLevel.All means logging off here: the configuration is set with no targets or
            // rules, so nothing is written.
            if (logLevel != LogLevel.All)
            {
                var targets = new List<Target>();

                if (LogToConsole)
                {
                    var consoleTarget = new ConsoleTarget("consoleTarget") { Layout = NLogLayout };
                    targets.Add(consoleTarget);
                }

                if (LogToFile)
                {
                    var fileTarget = new FileTarget("fileTarget")
                    {
                        FileName = PrepareLogFile(),
                        Layout = NLogLayout,
                        KeepFileOpen = true
                    };

                    targets.Add(fileTarget);
                }

                foreach (var t in targets)
                {
                    logConfiguration.AddTarget(t);
                    // Each target gets every level from the chosen one up to Fatal; for Warn, that
                    // is Warn, Error and Fatal.
                    logConfiguration.AddRule(logLevel.ToNLogLevel(), LogLevel.Fatal.ToNLogLevel(), t);
                }
            }

            NLog.LogManager.Configuration = logConfiguration;
        }
    }
}

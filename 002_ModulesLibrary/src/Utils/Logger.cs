using System;
using System.IO;
using ModulesLibrary.Names;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Журнал программы на NLog: один файл на день ("yyyy-MM-dd.log") в папке журналов
    /// GlobalNames.LogsDirectoryPath. Старые файлы чистит при запуске модуль, который его грузит.
    /// </summary>
    public static class Logger
    {
        private static readonly NLog.Logger Log = CreateLogger();

        private static NLog.Logger CreateLogger()
        {
            var config = new LoggingConfiguration();
            var fileTarget = new FileTarget("file")
            {
                FileName = Path.Combine(GlobalNames.LogsDirectoryPath, "${shortdate}.log"),
                Layout = "${longdate} ${uppercase:${level}} ${message}${onexception:${newline}${exception:format=tostring}}",
                Encoding = System.Text.Encoding.UTF8,
                CreateDirs = true
            };
            config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);
            var factory = new LogFactory(config);
            return factory.GetLogger("SelvetraCad");
        }

        public static void Info(string message)
        {
            Log.Info(message);
        }

        /// <summary>
        /// The extra values are appended to the message separated by spaces, as in Error.
        /// </summary>
        public static void Info(string message, params object[] args)
        {
            Log.Info(Join(message, args));
        }

        public static void Warn(string message)
        {
            Log.Warn(message);
        }

        public static void Error(string message)
        {
            Log.Error(message);
        }

        /// <summary>
        /// The extra values are appended to the message separated by spaces, e.g. an exception's
        /// message.
        /// </summary>
        public static void Error(string message, params object[] args)
        {
            Log.Error(Join(message, args));
        }

        public static void Error(Exception exception)
        {
            Log.Error(exception, exception.Message);
        }

        /// <summary>
        /// The extra values are appended to the message separated by spaces, e.g. the handle and
        /// the drawing that an operation failed on.
        /// </summary>
        public static void Error(Exception exception, string message, params object[] args)
        {
            Log.Error(exception, Join(message, args));
        }

        private static string Join(string message, object[] args)
        {
            return args == null || args.Length == 0 ? message : message + " " + string.Join(" ", args);
        }
    }
}

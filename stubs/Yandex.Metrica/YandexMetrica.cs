// Stand-in for the Yandex.Metrica (AppMetrica) client, which no package registry here serves.
// It sends nothing anywhere: each reported event is appended as one line to "events.log" in the
// folder set by YandexMetricaFolder.SetCurrent, so a run can read what was reported.
using System;
using System.IO;

namespace Yandex.Metrica
{
    public static class YandexMetricaFolder
    {
        internal static string Current { get; private set; }

        public static void SetCurrent(string path)
        {
            Directory.CreateDirectory(path);
            Current = path;
        }
    }

    public static class YandexMetrica
    {
        public const string EventsFileName = "events.log";

        private static readonly object Sync = new object();
        private static string _apiKey;

        public static void Activate(string apiKey)
        {
            _apiKey = apiKey;
        }

        /// <summary>
        /// Appends "name json" as one line. Events before Activate, or before a folder is set, are rejected.
        /// </summary>
        public static void ReportEvent(string name, string json)
        {
            if (_apiKey == null || YandexMetricaFolder.Current == null)
                throw new InvalidOperationException("YandexMetrica is not activated.");

            lock (Sync)
            {
                File.AppendAllText(Path.Combine(YandexMetricaFolder.Current, EventsFileName),
                    name + " " + json + Environment.NewLine);
            }
        }
    }
}

/*
 * Sends mission analytics events through the PSDK analytics service. The public log methods copy
 * their arguments into static fields, then build a new dictionary with chained extension methods
 * that read those fields. SendEvent passes the dictionary to the service and, in DEBUG builds,
 * prints it. The string count is kept apart: AnnounceRope increments it, ResetRopes clears it, and
 * only the completed event sends it.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using TabTale.Plugins.PSDK;

namespace Tabtale.Analytics
{
    public static class SendDeltaEvent
    {
        /// <summary>
        /// Static state shared by all calls. The Add helpers read these fields rather than
        /// parameters, so each log method overwrites what it receives before the payload is built.
        /// </summary>
        private static string levelId = string.Empty;

        private static int tryCounter = 0;
        private static int useHint = 0;
        private static int skippedLevel = 0;
        private static int numberOfStrings = 0;

        public static void LogMissionStarted(string _levelId)
        {
            levelId = _levelId;

            // Start events carry level info, start type and the tutorial flag, but no counters.
            var eventDictionary = new Dictionary<string, object>()
                                    .AddLevelInfo()
                                    .AddMissionStartType()
                                    .AddTutorialFalse();

            SendEvent(EventNames.missionStarted, eventDictionary);
        }

        public static void LogMissionCompleted(string _levelId, int _tryCounter, int _useHint, int _skippedLevel, int _pullCount)
        {
            levelId = _levelId;
            tryCounter = _tryCounter;
            useHint = _useHint;
            skippedLevel = _skippedLevel;
            tryCounter = _pullCount;

            var eventDictionary = NewEventData()        //new object to not leave previous event data.
                                    .AddTutorialFalse()
                                    .AddLevelInfo()
                                    .AddMissionStartType()
                                    .AddLevelParams();

            SendEvent(EventNames.missionCompleted, eventDictionary);
        }

        /// <summary>
        /// Each helper uses Dictionary.Add, which throws on an existing key, so each can be chained
        /// at most once per dictionary. missionID and missionName both receive the level id.
        /// </summary>
        private static Dictionary<string, object> AddLevelInfo(this Dictionary<string, object> data)
        {
            data.Add(EventParams.missionType, "levels");
            data.Add(EventParams.missionID, levelId);
            data.Add(EventParams.missionName, levelId);

            return data;
        }

        private static Dictionary<string, object> AddMissionStartType(this Dictionary<string, object> data)
        {
            data.Add(EventParams.missionStartedType, GetMissionStartedType());
            return data;
        }

        private static string GetMissionStartedType()
        {
            // Every mission is reported with start type "new".
            return "new";    
        }

        private static Dictionary<string, object> AddTutorialFalse(this Dictionary<string, object> data)
        {
            data.Add(EventParams.isTutorial, false);
            return data;
        }

        private static Dictionary<string, object> AddLevelParams(this Dictionary<string, object> data)
        {
            data.Add(EventParams.tryCounter, tryCounter);
            data.Add(EventParams.useHint, useHint);
            data.Add(EventParams.skippedLevel, skippedLevel);
            data.Add(EventParams.numberOfStrings, numberOfStrings);

            return data;
        }

        private static Dictionary<string, object> NewEventData()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// If the analytics service is missing, the event is dropped with a warning, but the debug
        /// print still runs.
        /// </summary>
        private static void SendEvent(string event_name, Dictionary<string, object> data)
        {
            var analyticsProvider = (IPsdkAnalytics)PSDKMgr.Instance.GetAnalyticsService();
            if (analyticsProvider != null)
            {
                analyticsProvider.LogEvent(4L, event_name, data);
            }
            else
            {
                Debug.LogWarning("Analytics service is null");
            }

            OutputEvent(event_name, data);
        }

        /// <summary>
        /// Conditional removes calls to this method unless DEBUG is defined, so release builds skip
        /// the formatting entirely.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        static void OutputEvent(string name, Dictionary<string, object> data)
        {
            var output = new System.Text.StringBuilder();
            // The output is a header line "#### Event::" plus the event name, then one
            // tab-indented "key::value" line per entry.
            output.AppendFormat("#### Event::{0}\n", name);

            foreach (var pair in data)
            {
                output.AppendFormat("\t{0}::{1}\n", pair.Key, pair.Value);
            }

            UnityEngine.Debug.Log(output.ToString());
        }

        public static void AnnounceRope()
        {
            // Counts ropes for the numberOfStrings parameter. The count grows until ResetRopes is
            // called; neither log method resets it.
            numberOfStrings++;
        }

        public static void ResetRopes()
        {
            numberOfStrings = 0;
        }

    }
}

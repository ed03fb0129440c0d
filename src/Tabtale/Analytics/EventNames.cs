/*
 * Fixed names for the mission started and mission completed analytics events and for the keys of
 * their parameters. Each constant's value is the same string as its own name.
 */
namespace Tabtale.Analytics
{
    public static class EventNames
    {
        public const string missionStarted = "missionStarted";
        public const string missionCompleted = "missionCompleted";
    }

    public static class EventParams
    {
        public const string missionType = "missionType";
        public const string missionID = "missionID";
        public const string missionName = "missionName";
        public const string missionStartedType = "missionStartedType";
        public const string isTutorial = "isTutorial";
        public const string tryCounter = "tryCounter";
        public const string useHint = "useHint";
        public const string skippedLevel = "skippedLevel";
        public const string numberOfStrings = "numberOfStrings";
    }
}

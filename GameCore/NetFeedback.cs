/*
 * Network object carrying a feedback message together with the app version, player nickname, save
 * GUID, development stage, two ratings held as strings, and the save file, log file and previous
 * log file.
 */
namespace GameCore
{
    public class NetFeedback : NetObj
    {
        public string text;
        public string appVersion;
        public string playerNickname;
        public string saveDataGuid;
        public string developmentStage;
        public string likeRating;
        public string difficultyRating;
        public NetFile saveFile;
        public NetFile logFile;
        public NetFile prevLogFile;
    }
}

/*
 * Holds the inputs for publishing one workshop item as public, mutable fields: the content folder,
 * item id, text, tags, icon path and change note, plus callbacks for progress, success, creation
 * and failure.
 */
using System;

namespace GameCore
{
    /// <summary>
    /// Wrapper structure of workshop upload mod details
    /// </summary>
    public class WorkshopUploadModArgs
    {
        public string folderPath;
        public ulong publishedId;
        public string name;
        public string description;
        public string[] publishedTags;
        public string iconFilePath;
        public string changeNote;
        public Action<string, float> progressCallback;
        public Action onSucceed;
        public Action onCreateMod;
        public Action<string> onFailed;
        public bool userNeedsToAcceptWorkshopLegalAgreement;
        public bool allowUploadScreenshots;
    }
}

/*
 * Defines the client-side wrappers around LeanCloud objects and files that LeanCloudUtil
 * serializes, plus a read-only marker attribute and an exception converted from LCException.
 */
using System;
using System.Threading.Tasks;
using LeanCloud;
using LeanCloud.Storage;
using UnityEngine;
using Object = LeanCloud.Storage.LCObject;


namespace GameCore {
    public class NetObj {
        DateTime? m_createdAt;
        DateTime? m_updatedAt;

        public Object rawObject { get; set; }
        public LCFile rawFile { get; set; }
        /// <summary>
        /// The object's id is preferred, and the file's id is used when there is no object.
        /// </summary>
        public string netId => rawObject?.ObjectId ?? rawFile?.ObjectId;

        /// <summary>
        /// The first read copies the timestamp from rawObject. Without a rawObject it returns
        /// default(DateTime) and retries on the next read. A setter value overrides both.
        /// </summary>
        public DateTime createdAt { get => m_createdAt ?? (m_createdAt = rawObject?.CreatedAt) ?? default; set => m_createdAt = value; }
        public DateTime updatedAt { get => m_updatedAt ?? (m_updatedAt = rawObject?.UpdatedAt) ?? default; set => m_updatedAt = value; }
    }

    public class NetFile : NetObj {
        public string url => rawFile?.Url?.ToString();

        /// <summary>
        /// Null bytes do nothing. Any existing file is deleted before the new one is created and
        /// saved. Progress is reported as cur/total, e.g. 512 of 2048 gives 0.25.
        /// </summary>
        public async Task UploadBytesToServer(string name, byte[] bytes, Action<float> progressCallback = null) {
            if (bytes == null) {
                return;
            }

            if (rawFile != null) {
                await rawFile.Delete();
            }

            rawFile = new LCFile(name, bytes);

            await rawFile.Save((cur, total) => { progressCallback?.Invoke((float)((double)cur / (double)total)); });
        }
    }

    public class NetUser : NetObj {
        public string nickname;
        public string username;
        public string steamUserId;
        public string idCardNumber;
        public string idCardName;
        public string deviceUniqueIdentifier;

        public string email => username;

        /// <summary>
        /// An LCUser reports its own flag. A missing rawObject counts as anonymous, and a
        /// non-LCUser rawObject does not.
        /// </summary>
        public bool isAnonymous => (rawObject as LCUser)?.IsAnonymous ?? rawObject == null;
    }

    public class NetReadonlyAttribute : Attribute {
    }

    public class NetException : Exception {
        public int errorCode;
        public NetException(string msg) : base(msg) { }

        /// <summary>
        /// Keeps the LeanCloud error code alongside the message.
        /// </summary>
        public static implicit operator NetException(LCException ex) => new NetException(ex.Message) { errorCode = ex.Code };
    }
}

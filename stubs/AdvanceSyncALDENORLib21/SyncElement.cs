/*
 * Stand-in for the compared elements of the synchronization manager COM library
 * (AdvanceSyncALDENORLib21): one element pairs an object of the host model with the object of
 * the exchange file that has the same id, and holds the status of each attribute by its name for
 * the user.
 */
using System.Collections.Generic;

namespace AdvanceSyncALDENORLib21
{
    public class TALLAVANSyncALDENORElementID
    {
        public int ObjectID { get; set; }
        public int CreationTime { get; set; }
    }

    public class TALLAVANSyncALDENORElement
    {
        private readonly Dictionary<string, eAttributeStatus> _status = new Dictionary<string, eAttributeStatus>();
        private readonly string[] _folders;

        internal TALLAVANSyncALDENORElement(int id, int creationTime, string type, object hostObject, object fileObject, string hostFolder, string fileFolder)
        {
            ElementID = new TALLAVANSyncALDENORElementID { ObjectID = id, CreationTime = creationTime };
            ElementType = type;
            HostObject = hostObject;
            FileObject = fileObject;
            _folders = new[] { hostFolder, fileFolder };
            ElementStatus = hostObject == null ? eElementStatus.esFileOnly : fileObject == null ? eElementStatus.esHostAppOnly : eElementStatus.esNotCalculated;
        }

        public TALLAVANSyncALDENORElementID ElementID { get; private set; }
        public string ElementType { get; private set; }
        public eElementStatus ElementStatus { get; internal set; }
        public object HostObject { get; private set; }
        public object FileObject { get; private set; }

        /// <summary>
        /// The values read on each side, by attribute name for the user: [0] host, [1] file.
        /// </summary>
        internal Dictionary<string, object[]> Values { get; } = new Dictionary<string, object[]>();

        /// <summary>
        /// An attribute that was not compared is attNotConsidered; the window sets attAccepted on
        /// the ones the user ticked.
        /// </summary>
        public eAttributeStatus this[string strAttRunName]
        {
            get { return _status.TryGetValue(strAttRunName, out eAttributeStatus status) ? status : eAttributeStatus.attNotConsidered; }
            set { _status[strAttRunName] = value; }
        }

        /// <summary>
        /// The model the object was read from: the host model's name or the exchange file's.
        /// </summary>
        public string getFolderProperty(eAttributeSource source)
        {
            return _folders[(int)source];
        }
    }

    public class TALLAVANSyncALDENORElementArray : List<TALLAVANSyncALDENORElement>
    {
    }
}

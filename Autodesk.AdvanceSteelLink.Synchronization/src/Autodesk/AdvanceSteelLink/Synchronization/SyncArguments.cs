/*
 * RequestManager queues synchronization requests in a priority queue. Each Push wraps its
 * arguments in a SyncArguments record and enqueues it with a SyncArgumentsEvaluator, which sets
 * the priority from the request Id. Only object requests with other Ids fall back to a per-object
 * priority from the wrapped host or file object. The Lock/Unlock flag only gates Pop. Requests can
 * still be pushed while locked and wait until Unlock.
 */
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
    public class RequestManager : Application.Utils.PriorityQueue<double, SyncArguments>
    {
        private bool _isLock;
        private SyncArgumentsEvaluator _syncEvaluator;
        public RequestManager()
        {
            _isLock = false;
            _syncEvaluator = new SyncArgumentsEvaluator();
        }

        public void Lock()
        {
            _isLock = true;
        }

        public void Unlock()
        {
            _isLock = false;
        }

        /// <summary>
        /// Hides the base Pop with new rather than overriding it, so the lock only applies when
        /// called through a RequestManager reference. While locked it returns null, which ends
        /// SyncCommand.OnIdling's draining loop without removing anything.
        /// </summary>
        public new SyncArguments Pop()
        {
            if (!_isLock)
            {
                return this.Dequeue();
            }
            else
            {                
                return null;
            }
        }

        /// <summary>
        /// Single-object form used for create, update and delete requests. Elements stays null, and
        /// the file object and attributes default to null when omitted.
        /// </summary>
        public void Push(RequestId id, object hostObject, object fileObject = null, object attributes = null)
        {
            SyncArguments arg = new SyncArguments()
            {
                Id = id,
                HostObject = hostObject,
                FileObject = fileObject,
                Attributes = attributes
            };
            Enqueue(arg, _syncEvaluator);
        }

        /// <summary>
        /// Batch form, as consumed by Resolve in OnIdling. HostObject and FileObject stay null, so
        /// a batch with an Id outside the evaluator's fixed cases gets priority 0.0.
        /// </summary>
        public void Push(RequestId id, object[] elems)
        {
            SyncArguments arg = new SyncArguments()
            {
                Id = id,
                Elements = elems
            };
            Enqueue(arg, _syncEvaluator);
        }
    }
    public class SyncArgumentsEvaluator : Application.Utils.IPriorityEvaluator<double, SyncArguments>
    {
        private Application.Utils.GARRONOObjectEvaluator _garronoEvaluator;
        public SyncArgumentsEvaluator()
        {
            _garronoEvaluator = new Application.Utils.GARRONOObjectEvaluator();
        }
        /// <summary>
        /// Fixed priorities: PrepareStorage -2.0, Resolve -1.0, SaveStorage and SyncUpdate 100.0.
        /// For any other Id the host object is preferred, then the file object, each cast with as.
        /// If both are null the result stays 0.0.
        /// </summary>
        public double GetPriority(SyncArguments item)
        {
            double priority = 0.0;
            switch (item.Id)
            {
                case RequestId.PrepareStorage:
                    {
                        priority = -2.0;
                    }
                    break;
                case RequestId.Resolve:
                    {
                        priority = -1.0;
                    }
                    break;
                case RequestId.SaveStorage:
                case RequestId.SyncUpdate:
                    {
                        priority = 100.0;
                    }
                    break;
                default:
                    {
                        if (item.HostObject != null)
                            priority = _garronoEvaluator.GetPriority(item.HostObject as ADVANCEEXCHANGEMODELLib21.IGREXObject);
                        else if (item.FileObject != null)
                            priority = _garronoEvaluator.GetPriority(item.FileObject as ADVANCEEXCHANGEMODELLib21.IGREXObject);
                    }
                    break;
            }
            return priority;
        }
    }

    public class SyncArguments
    {
        public object HostObject { get; set; }
        public object FileObject { get; set; }
        public object Attributes { get; set; }
        public RequestId Id { get; set; }
        public object[] Elements { get; set; }
        /// <summary>
        /// Id starts as RequestId.None. A record built without setting Id takes the evaluator's
        /// default branch.
        /// </summary>
        public SyncArguments()
        {
            HostObject = null;
            FileObject = null;
            Attributes = null;
            Id = RequestId.None;
            Elements = null;
        }
    }
}

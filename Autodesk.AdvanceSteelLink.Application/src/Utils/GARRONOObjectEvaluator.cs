/*
 * Ranks exchange-model objects by their interface type so they can be handled in a fixed category
 * order; null or unlisted objects rank 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class GARRONOObjectEvaluator : IPriorityEvaluator<double, ADVANCEEXCHANGEMODELLib21.IGREXObject>
    {
        /// <summary>
        /// Keys are interface names such as IGREXNode taken from typeof(...).Name; bolts, bolt
        /// patterns and anchor patterns share priority 5.
        /// </summary>
        private readonly Dictionary<string, double> _map;

        public GARRONOObjectEvaluator()
        {
            _map = new Dictionary<string, double>();
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXNode).Name, 2);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXFootingC).Name, 3);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXGrid).Name, 4);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXBolt).Name, 5);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXBoltPattern).Name, 5);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXAnchorPattern).Name, 5);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXWeld).Name, 6);
            _map.Add(typeof(ADVANCEEXCHANGEMODELLib21.IGREXJoint).Name, 7);
        }

        /// <summary>
        /// Takes the name from ComHelper.GetTypeName and falls back to the listed interface the object
        /// implements (an object that is no COM object), else to its runtime type name, when
        /// that is empty. The name must exactly match a key, case included; for example, an object
        /// resolving to IGREXWeld gets 6.
        /// </summary>
        public double GetPriority(ADVANCEEXCHANGEMODELLib21.IGREXObject item)
        {
            double dBestPriority = 0;
            
            if (item == null)
                return dBestPriority;

            var strClassName = ComHelper.GetTypeName(item);
            
            if (string.IsNullOrEmpty(strClassName))
                strClassName = item.GetType().GetInterfaces().Select(x => x.Name).FirstOrDefault(_map.ContainsKey) ?? item.GetType().Name;
            
            if (_map.ContainsKey(strClassName))
                return _map[strClassName];

            return dBestPriority;
        }

       
    }
}

/*
 * Stand-in for the type descriptions of the synchronization manager COM library
 * (AdvanceSyncALDENORLib21): the host registers, for each exchange type, the attributes the
 * manager compares and how each one is read.
 */
using System.Collections.Generic;

namespace AdvanceSyncALDENORLib21
{
    /// <summary>
    /// One exchange type (GARRONOTypeName) with its name for the user and its attributes, in the
    /// order they are added.
    /// </summary>
    public class GRTCSyncGTCGREXTypeDesc
    {
        public string GARRONOTypeName { get; set; }
        public string UserTypeName { get; set; }
        public List<GRTCSyncALDENORAttDesc> Attributes { get; } = new List<GRTCSyncALDENORAttDesc>();

        public void addAttDesc(GRTCSyncALDENORAttDesc pAttDesc)
        {
            Attributes.Add(pAttDesc);
        }
    }

    /// <summary>What the host reads of an attribute it evaluates: the key it knows it by.</summary>
    public interface IGRTCSyncALDENORAttDesc
    {
        string InternalAttName { get; }
    }

    /// <summary>
    /// An attribute: AttName is shown to the user, InternalAttName is the key the host knows it
    /// by. One the host does not evaluate is read by the manager through its methods, each one a
    /// property of the exchange object.
    /// </summary>
    public class GRTCSyncALDENORAttDesc : IGRTCSyncALDENORAttDesc
    {
        public string AttName { get; set; }
        public string InternalAttName { get; set; }
        public bool EvaluatedByHostApp { get; set; }
        public List<GRTCSyncALDENORMethodDesc> Methods { get; } = new List<GRTCSyncALDENORMethodDesc>();

        public void addMethodDesc(GRTCSyncALDENORMethodDesc pMethodDesc)
        {
            Methods.Add(pMethodDesc);
        }
    }

    public class GRTCSyncALDENORMethodDesc
    {
        public string MethodName { get; set; }
    }
}

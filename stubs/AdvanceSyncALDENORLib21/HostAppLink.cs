/*
 * Stand-in for the host-link interfaces of the synchronization manager COM library
 * (AdvanceSyncALDENORLib21): what the manager calls on the host application. Their members are
 * the ones the host's link (Autodesk.AdvanceSteelLink.Synchronization, HostApplicationLink) provides; each later version adds to
 * the one before, as the COM interfaces do.
 */
using System;

namespace AdvanceSyncALDENORLib21
{
    public interface IGRTCHostAppToSyncALDENORLink
    {
        object getAttributeValue(string strAttName, string strGARRONOType, object varGARRONOValues);

        string formatAttributeValue(string strAttName, string strGARRONOType, object varValue, FormatFor ff);

        int getBMPResIDForAtt(string strAttName, string strGARRONOType, AttBitmapType abt);

        object getAllBMPResIDsForAtt(string strAttName);

        int getBMPResIDForTypeAtts(string strGARRONOType);

        IntPtr getResourceHandle();

        AttDisplayType getAttDisplayType(string strAttName);

        bool areAttValuesIncompatible(string attributeName, string strGARRONOType, object varHostAppValue, object varFileValue);

        object getHostAppModel();

        void notifyObjectDoubleClicked(object obj);

        void notifyDlgBarClosed();

        void notifyElementsClicked(object hostObjects);

        void notifyOnBtnHelp();

        string applyObjectModifications(object hostObject, object fileObject, object acceptedAttributes, bool forceModifications);

        object applyObjectCreation(object fileObject);

        string applyObjectRemoval(object hostObject, bool forceRemove);
    }

    public interface IGRTCHostAppToSyncALDENORLink2 : IGRTCHostAppToSyncALDENORLink
    {
        object evaluateAttribute(object obj, object attributeDescriptor);

        void notifyDlgBarWillClose();

        string getReportElementName(object obj);

        void applyAllChanges(object hostObjects, object fileObjects, object changeTypes, object acceptedAttributes, out object outObjects, out object returnValues);
    }

    public interface IGRTCHostAppToSyncALDENORLink4 : IGRTCHostAppToSyncALDENORLink2
    {
        void informAboutIncompatibleElements(object varOutObjects);
    }

    public interface IGRTCHostAppToSyncALDENORLink5 : IGRTCHostAppToSyncALDENORLink4
    {
        void RefreshHostAppModel();
    }

    /// <summary>
    /// The host's filter: told which model is being read, it hides the objects the host does not
    /// synchronize.
    /// </summary>
    public interface IGTCSyncFilter
    {
        object Model { set; }

        bool isValid(object pObject);
    }
}

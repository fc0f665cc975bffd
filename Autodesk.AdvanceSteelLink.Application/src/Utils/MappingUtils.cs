/*
 * Wraps two lazily created COM mapping objects, one for profiles and one for materials, behind
 * static methods. These methods translate section classes, sizes and material names between the
 * ALDENOR, Revit and AS naming schemes. Each method sets its out strings to empty before calling COM
 * and turns any exception into a false return, or an empty list. Both mapping objects are created
 * on the first call that needs them, under one shared lock. Convert turns a SyncObjectType into
 * the integer code that most profile calls take.
 */
using Autodesk.AdvanceSteelLink.Mapping;
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class MappingUtils
    {
        /// <summary>
        /// Single lock guarding creation of both mapping objects, so concurrent first callers still
        /// end up sharing one profile object and one material object.
        /// </summary>
        private static readonly object syncRoot = new object();


        private static AdvanceALDENORMappingLib21.GrProfileMapping _profileMapping = null;
        /// <summary>
        /// Creates the COM profile mapper on first access and returns that same instance from then
        /// on; nothing here releases or replaces it, so every profile lookup and every added
        /// mapping goes through one object.
        /// </summary>
        private static AdvanceALDENORMappingLib21.GrProfileMapping ProfileInstance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_profileMapping == null)
                    {
                        _profileMapping = new AdvanceALDENORMappingLib21.GrProfileMapping();
                    }
                }

                return _profileMapping;
            }
        }

        private static AdvanceALDENORMappingLib21.GrMaterialMapping _materialMapping = null;
        /// <summary>
        /// Material counterpart of ProfileInstance, created lazily under the same lock; only the
        /// two material lookups use it.
        /// </summary>
        private static AdvanceALDENORMappingLib21.GrMaterialMapping MaterialInstance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_materialMapping == null)
                    {
                        _materialMapping = new AdvanceALDENORMappingLib21.GrMaterialMapping();
                    }
                }

                return _materialMapping;
            }
        }

        /// <summary>
        /// FreeForm gives 2, Tube gives 3, and every other value falls back to 1, so a newly added
        /// enum member maps to 1 unless it is handled here.
        /// </summary>
        public static int Convert(SyncObjectType obj)
        {
            if (obj == SyncObjectType.FreeForm)
                return 2;
            else
            if (obj == SyncObjectType.Tube)
                return 3;
            else
                return 1;
        }

        /// <summary>
        /// Adds a ALDENOR-to-application profile pair; true only means the COM call did not throw, not
        /// that the pair was stored.
        /// </summary>
        public static bool AddAppMapping(string ALDENORClass, string ALDENORSection
                       , string AppClass, string AppSection, SyncObjectType type)
        {
            try
            {
                ProfileInstance.AddAppMapping(10, ALDENORClass, ALDENORSection, 
                    AppClass, AppSection, Convert(type));
            }
            catch (Exception)
            {
                AppClass = string.Empty;
                AppSection = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse direction of AddAppMapping with the same success rule; note the argument order
        /// is application first, then ALDENOR.
        /// </summary>
        public static bool AddALDENORMapping(string AppClass, string AppSection, string ALDENORClass, string ALDENORSection,
            SyncObjectType type)
        {
            try
            {
                ProfileInstance.AddALDENORMapping(10, 
                     AppClass, AppSection, ALDENORClass, ALDENORSection, Convert(type));
            }
            catch (Exception)
            {
                AppClass = string.Empty;
                AppSection = string.Empty;
                return false;
            }

            return true;
        }     


        /// <summary>
        /// The out value starts empty so it is defined even if the call throws; any exception
        /// yields false and an empty name.
        /// </summary>
        public static bool GetALDENORMaterial(string RevitMaterialName, out string ALDENORMaterialName)
        {
            ALDENORMaterialName = string.Empty;
            try
            {
                MaterialInstance.GetALDENORMaterial(10, 
                     RevitMaterialName, out ALDENORMaterialName);
            }
            catch (Exception)
            {
                ALDENORMaterialName = string.Empty;
                return false;
            }     

            return true;
        }

        /// <summary>
        /// Mirror of GetALDENORMaterial, going from ALDENOR to Revit material names with the same
        /// empty-on-failure rule.
        /// </summary>
        public static bool GetRevitMaterial(string ALDENORMaterialName, out string RevitMaterialName)
        {
            RevitMaterialName = string.Empty;
            try
            {
                MaterialInstance.GetAppMaterial(10, 
                     ALDENORMaterialName, out RevitMaterialName);
            }
            catch (Exception)
            {
                RevitMaterialName = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty class returns false with rotation 0 and isMirror 0 without touching COM. Unlike
        /// the other profile calls, the class and type code come before the constant here.
        /// </summary>
        public static bool GetRotationAndMirror(string sectionClass, SyncObjectType objectType,
            out double rotation, out int isMirror)
        {
            bool bSucceded = true;
            isMirror = 0;
            rotation = 0;

            if (string.IsNullOrEmpty(sectionClass))
                return false;

            try
            {
                ProfileInstance.GetRotationAndMirror(sectionClass, Convert(objectType), 
                    10,
                 out rotation, out isMirror);
            }
            catch (Exception)
            {
                bSucceded = false;
            }

            return bSucceded;
        }

        /// <summary>
        /// Both class and section must be non-empty, otherwise false is returned with an empty
        /// name.
        /// </summary>
        public static bool GetSectionInternalName(string Class, string Section, out string InternalName)
        {
            InternalName = string.Empty;
            if (string.IsNullOrEmpty(Class) ||
                string.IsNullOrEmpty(Section))
                return false;

            try
            {
                ProfileInstance.GetSectionInternalName(Class, Section, out InternalName);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Country and version are passed as their integer enum values. Unlike the AS lookups,
        /// empty inputs are not rejected here and go straight to the COM call.
        /// </summary>
        public static bool GetAppProfileForRevit(string GTClass, string ALDENORSection, SyncObjectType type,
            Country country, RevitVersion version, out string RVTClass, out string RVTSection)
        {
            RVTSection = string.Empty;
            RVTClass = string.Empty;

            try
            {
                ProfileInstance.GetAppProfileForRevit(10, 
                    GTClass, ALDENORSection, Convert(type), (int)country, (int)version,
                 out RVTClass, out RVTSection);
            }
            catch (Exception)
            {
                RVTSection = string.Empty;
                RVTClass = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse of GetAppProfileForRevit: Revit class and section to ALDENOR class and section, with
        /// empty outputs on failure.
        /// </summary>
        public static bool GetALDENORProfileForRevit(string RVTClass, string RVTSection, SyncObjectType type,
            Country country, RevitVersion version, out string ALDENORClass, out string ALDENORSection)
        {
            ALDENORSection = string.Empty;
            ALDENORClass = string.Empty;

            try
            {
                ProfileInstance.GetALDENORProfileForRevit(10, 
                    RVTClass, RVTSection, Convert(type), (int)country, (int)version, 
                    out ALDENORClass, out ALDENORSection);
            }
            catch (Exception)
            {
                ALDENORSection = string.Empty;
                ALDENORClass = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a ALDENOR-to-Revit pair scoped by country and version; false only when the COM call
        /// throws.
        /// </summary>
        public static bool AddAppMappingForRevit(string ALDENORClass, string ALDENORSection, SyncObjectType type,
            string AppClass, string AppSection, Country country, RevitVersion version)
        {
            try
            {
                ProfileInstance.AddAppMappingForRevit(10, 
                    ALDENORClass, ALDENORSection, AppClass, AppSection, Convert(type), (int)country, (int)version);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the fixed type code 1, the value Convert gives for ordinary types, instead of
        /// taking a SyncObjectType.
        /// </summary>
        public static bool GetASProfileForALDENOR(string ALDENORClass, string ALDENORSection, out string ASClass, out string ASSection)
        {
            ASClass = string.Empty;
            ASSection = string.Empty;
            if (string.IsNullOrEmpty(ALDENORClass) || string.IsNullOrEmpty(ALDENORSection))
                return false;

            try
            {
                ProfileInstance.GetAppProfile(1, ALDENORClass, ALDENORSection,
                    1, 
                    out ASClass, out ASSection);
            }
            catch (Exception)
            {
                ASClass = string.Empty;
                ASSection = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse of GetASProfileForALDENOR with the same fixed code and empty-input check.
        /// </summary>
        public static bool GetALDENORProfileForAS(string ASClass, string ASSection, out string ALDENORClass, out string ALDENORSection)
        {
            ALDENORClass = string.Empty;
            ALDENORSection = string.Empty;
            if (string.IsNullOrEmpty(ASClass) || string.IsNullOrEmpty(ASSection))
                return false;

            try
            {
                ProfileInstance.GetALDENORProfile(1, ASClass, ASSection,
                   1, out ALDENORClass, out ALDENORSection);
            }
            catch (Exception)
            {
                ALDENORClass = string.Empty;
                ALDENORSection = string.Empty;
                return false;
            }

            return true;
        }

        public static bool GetASProfileForRevit(string RVTClass, string RVTSection, out string ASClass, out string ASSection)
        {
            ASClass = string.Empty;
            ASSection = string.Empty;
            if (string.IsNullOrEmpty(RVTClass) || string.IsNullOrEmpty(RVTSection))
                return false;

            try
            {
                ProfileInstance.GetASProfileForRevit(RVTClass, RVTSection, out ASClass, out ASSection);
            }
            catch (Exception)
            {
                ASClass = string.Empty;
                ASSection = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Never returns null: an empty class or a failed COM call gives an empty list.
        /// </summary>
        public static IReadOnlyList<string> GetRevitFamilyNamesForASProfile(string ASClass)
        {
            List<string> families = new List<string>();
            if (string.IsNullOrEmpty(ASClass))
                return families;

            try
            {
                Array fams;
                ProfileInstance.GetRevitFamilyNamesForASProfile(ASClass, out fams);
                if (fams != null)
                {
                    // Each element of the untyped COM array is cast to string. A non-string
                    // element throws, the catch swallows it, and the names collected before it are
                    // still returned.
                    foreach (string fam in fams)
                        families.Add(fam);
                }
            }
            catch (Exception)
            { }

            return families;
        }


    }

}

/*
 * Holds a section family's six matching attributes and compares them field by field, so that
 * FamilyDescriptorArray can keep a list in which no two entries are equal. Add relies on that
 * equality through List.Contains, and the indexer returns a blank descriptor instead of throwing
 * when the index is out of range.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Mapping
{
  public class FamilyDescriptor : IEquatable<FamilyDescriptor>
  {
    #region Constructor
    /// <summary>
    /// Strings start empty and the type Unknown, so two descriptors made this way compare equal.
    /// </summary>
    public FamilyDescriptor()
    {
      SectionName = string.Empty;
      SectionClass = string.Empty;
      SectionStandard = string.Empty;
      ObjectType = SyncObjectType.Unknown;
      IsConcrete = false;
      IsDynamic = false;
    }

    public FamilyDescriptor(string sectionName, string sectionClass, string sectionStandard, SyncObjectType objectType, bool isConcreteSection, bool isDynamic = false)
    {
      SectionName = sectionName;
      SectionClass = sectionClass;
      SectionStandard = sectionStandard;
      ObjectType = objectType;
      IsConcrete = isConcreteSection;
      IsDynamic = isDynamic;
    }
    #endregion

    #region IEquatable Implemenatation
    /// <summary>
    /// All six fields must match; the string comparisons are ordinal and case-sensitive, so "HEA"
    /// and "hea" count as different sections.
    /// </summary>
    public bool Equals(FamilyDescriptor other)
    {
      if(null == other)
      {
        return false;
      }

      if (other.SectionName == SectionName &&
          other.SectionClass == SectionClass && 
          other.ObjectType == ObjectType &&
          other.IsConcrete == IsConcrete &&
          other.SectionStandard == SectionStandard &&
          other.IsDynamic == IsDynamic)
      {
        return true;
      }
      return false;
    }
    #endregion

    #region Properties
    public string SectionName
    {
      get;
      set;
    }

    public string SectionClass
    {
      get;
      set;
    }

    public string SectionStandard
    {
      get;
      set;
    }

    public SyncObjectType ObjectType
    {
      get;
      set;
    }

    public bool IsConcrete
    {
      get;
      set;
    }

    public bool IsDynamic
    {
      get;
      set;
    }
    #endregion
  }

  public class FamilyDescriptorArray : IEnumerable<FamilyDescriptor>
  {
    List<FamilyDescriptor> m_List;

    public FamilyDescriptorArray()
    {
      m_List = new List<FamilyDescriptor>();
    }

    /// <summary>
    /// Items are copied in their given order, and Add's duplicate check is not applied to them.
    /// </summary>
    public FamilyDescriptorArray(IEnumerable<FamilyDescriptor> collection)
    {
      m_List = new List<FamilyDescriptor>(collection);
    }

    #region Methods
    /// <summary>
    /// List.Contains uses Equals above, so a descriptor equal in all six fields is silently
    /// dropped; the scan is linear in Count.
    /// </summary>
    public void Add(FamilyDescriptor descriptor)
    {
      if (!m_List.Contains(descriptor))
      {
        m_List.Add(descriptor);
      }
    }
    #endregion

    #region Properties
    public int Count
    {
      get
      {
        return m_List.Count;
      }
    }

    public FamilyDescriptor this[int index]
    {
      get
      {
        // With Count 3, index 3 or -1 yields a new blank descriptor that is not stored in the
        // list, so changing it has no effect on the collection.
        if (index < 0 || index >= Count) { return new FamilyDescriptor(); }
        return m_List[index];
      }
    }

    public IEnumerator<FamilyDescriptor> GetEnumerator()
    {
      return m_List.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion

    public void RemoveAll(Predicate<FamilyDescriptor> predicate)
    {
      m_List.RemoveAll(predicate);
    }
  }
  
}

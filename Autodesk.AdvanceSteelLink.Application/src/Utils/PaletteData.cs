/*
 * Plain data classes for a palette: PaletteData holds categories, each category holds items, and
 * each item pairs a command with a type Guid, a description and an object style.
 * StructuralConnectionTypesData fills them from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
  public class PaletteData
  {
    public string ResourceDll { get; set; }
    public string PreviewResourceDll { get; set; }
    public List<PaletteCategory> Categories { get; set; }

    /// <summary>
    /// Each constructor sets strings to empty, lists to new empty lists and TypeId to Guid.Empty,
    /// so a new instance holds no null.
    /// </summary>
    public PaletteData()
    {
      ResourceDll = "";
      PreviewResourceDll = "";
      Categories = new List<PaletteCategory>();
    }
  }

  public class PaletteItem
  {
    public string Description { get; set; }
    public string Command { get; set; }
    public Guid TypeId { get; set; }
    public string RvtObjectStyle { get; set; }

    public PaletteItem()
    {
      Description = string.Empty;
      Command = string.Empty;
      TypeId = Guid.Empty;
      RvtObjectStyle = string.Empty;
    }
  }

  public class PaletteCategory
  {
    public List<PaletteItem> Items { get; set; }

    public PaletteCategory()
    {
      Items = new List<PaletteItem>();
    }
  }
}

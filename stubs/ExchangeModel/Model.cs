// Working replacement for the exchange-model COM library (ADVANCEEXCHANGEMODELLib21): sections with
// their parameters, and the model that holds the objects and writes and reads them in its own XML
// file format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ADVANCEEXCHANGEMODELLib21
{
    /// <summary>Sections: name, class, standard, contour and named parameters; section types add their dimensions.</summary>
    public abstract class GREXSection : GREXItem
    {
        public string Class { get => Get<string>() ?? ""; set => Set(value); }
        public string Standard { get => Get<string>() ?? ""; set => Set(value); }
        public eSectionFamily Family { get => Get<eSectionFamily>(); set => Set(value); }
        public double Portioning { get => Get<double>(); set => Set(value); }
        public GREXParameters<double> DoubleParameter => new GREXParameters<double>(this, "DoubleParameter");
        public double get_DoubleParameter(string name) => DoubleParameter[name];
        public void put_DoubleParameter(string name, double value) => DoubleParameter[name] = value;
        public void put_IntParameter(string name, int value) => new GREXParameters<int>(this, "IntParameter")[name] = value;
        public int HasParameter(string name) => Values.ContainsKey("DoubleParameter:" + name) || Values.ContainsKey("IntParameter:" + name) ? 1 : 0;
        public int get_HasParameter(string name) => HasParameter(name);
    }
    public class GARRONOSectionClass : GREXSection, GARRONOSection { }

    /// <summary>Parametric section types; the class name gives the type (GARRONOSectionTypeIClass is eProfTypeI).</summary>
    public abstract class GREXSectionType : GREXSection, IGREXSectionType
    {
        public new eProfType Type => (eProfType)Enum.Parse(typeof(eProfType), "eProfType" + GetType().Name.Substring(18).Replace("Class", ""));
        public GREXSectionValues SectionCalcValues { get => Get<GREXSectionValues>(); set => Set(value); }
        public GREXSectionValues SectionStaticValues { get => Get<GREXSectionValues>(); set => Set(value); }

        /// <summary>1 when both are of one type and every dimension differs by no more than the tolerance, else 0.</summary>
        public int IsEqual(IGREXSectionType other, double tolerance) =>
            other is GREXSectionType o && o.Type == Type && Dims.Union(o.Dims).All(k => Math.Abs(Get<double>(k) - o.Get<double>(k)) <= tolerance) ? 1 : 0;
        IEnumerable<string> Dims => Values.Where(v => v.Value is double && Array.IndexOf(DimNames, v.Key) >= 0).Select(v => v.Key);
        static readonly string[] DimNames = "B B1 B2 Bf1 Bf2 D Dy E H H1 H2 H3 H4 R R1 R2 R3 S T Tf Tf1 Tf2 Tw W1 W2 W3 eX eY eZ".Split(' ');

        /// <summary>The reference point of the axis in the section plane, from the centre of the section's box.</summary>
        public GARRONOGeometryVector getRefOffset(eReferenceAxis axis)
        {
            double width = Values.ContainsKey("B") ? B : D, height = Values.ContainsKey("H") ? H : D;
            int a = (int)axis, column = a % 3, row = a / 3;
            return axis == eReferenceAxis.eContourCenter ? new GARRONOGeometryVectorClass()
                : new GARRONOGeometryVectorClass { X = (column - 1) * width / 2, Y = (1 - row) * height / 2 };
        }

        public double B { get => Get<double>(); set => Set(value); }
        public double B1 { get => Get<double>(); set => Set(value); }
        public double B2 { get => Get<double>(); set => Set(value); }
        public double Bf1 { get => Get<double>(); set => Set(value); }
        public double Bf2 { get => Get<double>(); set => Set(value); }
        public double D { get => Get<double>(); set => Set(value); }
        public double Dy { get => Get<double>(); set => Set(value); }
        public double E { get => Get<double>(); set => Set(value); }
        public double H { get => Get<double>(); set => Set(value); }
        public double H1 { get => Get<double>(); set => Set(value); }
        public double H2 { get => Get<double>(); set => Set(value); }
        public double H3 { get => Get<double>(); set => Set(value); }
        public double H4 { get => Get<double>(); set => Set(value); }
        public double R { get => Get<double>(); set => Set(value); }
        public double R1 { get => Get<double>(); set => Set(value); }
        public double R2 { get => Get<double>(); set => Set(value); }
        public double R3 { get => Get<double>(); set => Set(value); }
        public double S { get => Get<double>(); set => Set(value); }
        public double T { get => Get<double>(); set => Set(value); }
        public double Tf { get => Get<double>(); set => Set(value); }
        public double Tf1 { get => Get<double>(); set => Set(value); }
        public double Tf2 { get => Get<double>(); set => Set(value); }
        public double Tw { get => Get<double>(); set => Set(value); }
        public double W1 { get => Get<double>(); set => Set(value); }
        public double W2 { get => Get<double>(); set => Set(value); }
        public double W3 { get => Get<double>(); set => Set(value); }
        public double eX { get => Get<double>(); set => Set(value); }
        public double eY { get => Get<double>(); set => Set(value); }
        public double eZ { get => Get<double>(); set => Set(value); }
    }
    public class GARRONOSectionTypeCClass : GREXSectionType, IGREXSectionTypeC { }
    public class GARRONOSectionTypeCExClass : GREXSectionType, IGREXSectionTypeCEx { }
    public class GARRONOSectionTypeFClass : GREXSectionType, IGREXSectionTypeF { }
    public class GARRONOSectionTypeHClass : GREXSectionType, IGREXSectionTypeH { }
    public class GARRONOSectionTypeIClass : GREXSectionType, IGREXSectionTypeI { }
    public class GARRONOSectionTypeIAsymClass : GREXSectionType, IGREXSectionTypeIAsym { }
    public class GARRONOSectionTypeLAClass : GREXSectionType, IGREXSectionTypeLA { }
    public class GARRONOSectionTypeLZClass : GREXSectionType, IGREXSectionTypeLZ { }
    public class GARRONOSectionTypeRClass : GREXSectionType, IGREXSectionTypeR { }
    public class GARRONOSectionTypeSClass : GREXSectionType, IGREXSectionTypeS { }
    public class GARRONOSectionTypeTClass : GREXSectionType, IGREXSectionTypeT { }
    public class GARRONOSectionTypeUClass : GREXSectionType, IGREXSectionTypeU { }
    public class GARRONOSectionTypeWClass : GREXSectionType, IGREXSectionTypeW { }

    /// <summary>Computed values of a section type (inertias, moduli, area, weight...), as the file gives them.</summary>
    public class GREXSectionValues : GREXItem
    {
        public double Iy { get => Get<double>(); set => Set(value); }
        public double Iz { get => Get<double>(); set => Set(value); }
        public double Avy { get => Get<double>(); set => Set(value); }
        public double Avz { get => Get<double>(); set => Set(value); }
        public double Wy { get => Get<double>(); set => Set(value); }
        public double Wz { get => Get<double>(); set => Set(value); }
        public double Wypl { get => Get<double>(); set => Set(value); }
        public double Wzpl { get => Get<double>(); set => Set(value); }
        public double A { get => Get<double>(); set => Set(value); }
        public double G { get => Get<double>(); set => Set(value); }
        public double U { get => Get<double>(); set => Set(value); }
    }

    /// <summary>
    /// The model: its objects in the order they were added, its project values, and the ID seed.
    /// SaveToFile writes it as XML and LoadFromFile reads such a file back (replacing the content):
    /// &lt;model&gt; holds one &lt;v n="name" t="type"&gt;value&lt;/v&gt; per value (t: String, Int32, Double, Boolean or an
    /// enumeration) and one &lt;o t="GARRONOBeam"&gt; per object, named by its coclass (its class without "Class").
    /// An object's values are &lt;v&gt; children: a nested object is a &lt;v t="GARRONOGeometryPoint"&gt; with &lt;v&gt;
    /// children, a list is t="list" with unnamed &lt;v&gt; items, and an object of the model is ref="its index".
    /// Objects read without an ID get the next one.
    /// </summary>
    public class GARRONOModelClass : GREXItem, GARRONOModel
    {
        List<object> Items => L("Object");
        public Array Objects => Items.ToArray();
        /// <summary>Adds the object once; one without an ID gets the next, and the seed stays above every ID held.</summary>
        public void AddObject(object item)
        {
            if (item is IGREXObject o) { if (o.ID == 0) o.ID = GenerateNextID(); else if (o.ID >= Seed) Seed = o.ID + 1; }
            if (!Items.Contains(item)) Items.Add(item);
        }
        public object GetObjectFromId(int id) => Items.FirstOrDefault(o => o is IGREXObject x && x.ID == id);
        public int GenerateNextID() => Seed++;
        public int Seed { get => Math.Max(Get<int>(), 1); set => Set(value); }
        public string ProjectName { get => Get<string>() ?? ""; set => Set(value); }
        string IGREXModel.Number { get => Get<string>("ProjectNumber") ?? ""; set => Set(value, "ProjectNumber"); }
        public string BuildingLocation { get => Get<string>() ?? ""; set => Set(value); }
        public string ConstructionDate { get => Get<string>() ?? ""; set => Set(value); }
        public string ProjectStatus { get => Get<string>() ?? ""; set => Set(value); }
        public void SetPrefix(eApplicationPrefix prefix) => Set(prefix, "Prefix");
        /// <summary>Keeps the referenced file's path under a name (its file name) that objects link to.</summary>
        public void AddExternalReference(string fileName, string kind, ref string referenceName)
        {
            referenceName = System.IO.Path.GetFileName(fileName);
            Set(kind + "|" + fileName, "ExternalReference:" + referenceName);
        }

        public void SaveToFile(string fileName)
        {
            var index = new Dictionary<object, int>();
            for (int i = 0; i < Items.Count; i++) index[Items[i]] = i;
            var root = new XElement("model", Values.Where(v => v.Key != "Object[]" && v.Value != null).Select(v => Write(v.Key, v.Value, index)));
            root.Add(Items.Select(o => Fill(new XElement("o"), (GREXItem)o, index)));
            new XDocument(root).Save(fileName);
        }

        public void LoadFromFile(string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            var objects = root.Elements("o").ToList();
            var top = objects.Select(o => (object)Create((string)o.Attribute("t"))).ToList();
            Values.Clear();
            foreach (var v in root.Elements("v")) Values[(string)v.Attribute("n")] = Read(v, top);
            for (int i = 0; i < objects.Count; i++) Read(objects[i], top, (GREXItem)top[i]);
            Values["Object[]"] = new List<object>();
            Seed = top.OfType<IGREXObject>().Select(o => o.ID + 1).Concat(new[] { Seed }).Max();
            foreach (var o in top) AddObject(o);
        }

        static XElement Fill(XElement e, GREXItem item, Dictionary<object, int> index)
        {
            var name = item.GetType().Name;
            e.SetAttributeValue("t", name.EndsWith("Class") ? name.Substring(0, name.Length - 5) : name);
            e.Add(item.Values.Where(v => v.Value != null).Select(v => Write(v.Key, v.Value, index)));
            return e;
        }

        static XElement Write(string name, object value, Dictionary<object, int> index)
        {
            var e = new XElement("v", name == null ? null : new XAttribute("n", name));
            if (value is GREXItem && index.TryGetValue(value, out int i)) e.SetAttributeValue("ref", i);
            else if (value is GREXItem item) Fill(e, item, index);
            else if (value is IList list)
            {
                e.SetAttributeValue("t", "list");
                foreach (var x in list) e.Add(Write(null, x, index));
            }
            else
            {
                e.SetAttributeValue("t", value.GetType().Name);
                e.Value = value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return e;
        }

        static object Read(XElement e, List<object> top, GREXItem into = null)
        {
            var r = (string)e.Attribute("ref");
            if (r != null) return top[int.Parse(r)];
            var t = (string)e.Attribute("t");
            if (t == "list") return e.Elements().Select(x => Read(x, top)).ToList();
            var type = Find(t);
            if (type.IsEnum) return Enum.Parse(type, e.Value);
            if (!typeof(GREXItem).IsAssignableFrom(type)) return Convert.ChangeType(e.Value, type, CultureInfo.InvariantCulture);
            var item = into ?? Create(t);
            foreach (var v in e.Elements("v")) item.Values[(string)v.Attribute("n")] = Read(v, top);
            return item;
        }

        /// <summary>A type by the name the file gives: a System type, a class of this library written without its "Class" ending, or an enumeration.</summary>
        static System.Type Find(string name) => System.Type.GetType("System." + name) ?? Library.GetType(Namespace + name + "Class") ?? Library.GetType(Namespace + name, true);
        static readonly System.Reflection.Assembly Library = typeof(GREXItem).Assembly;
        static readonly string Namespace = typeof(GREXItem).Namespace + ".";
        static GREXItem Create(string name) => (GREXItem)Activator.CreateInstance(Find(name));
    }
}

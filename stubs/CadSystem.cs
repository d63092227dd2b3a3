// Stand-in for the CAD system's API (its sldworks and swconst interop libraries), which can't be had
// here. It is not the CAD system: it draws, rebuilds and evaluates nothing. Its documents are small
// text files, one record a line, fields split by '|', numbers in the invariant culture:
//   sheet|NAME|PAPERSIZE|TEMPLATEIN|SCALE1|SCALE2|FIRSTANGLE|WIDTH|HEIGHT|FORMAT
//   config|NAME
//   property|CONFIG|NAME|TYPE|VALUE      (CONFIG empty for the file's own properties)
//   feature|TYPE|NAME
// so that what the tool did can be read back from the files. Only the members the form calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocDRAWING = 3
    }

    public enum swOpenDocOptions_e
    {
        swOpenDocOptions_Silent = 1,
        swOpenDocOptions_LoadModel = 16
    }
}

namespace SolidWorks.Interop.sldworks
{
    public class SldWorks
    {
        private readonly List<ModelDoc2> openDocs = new List<ModelDoc2>();
        private int newDocuments;

        public object OpenDoc(string fileName, int type)
        {
            var errors = 0;
            var warnings = 0;
            return OpenDoc6(fileName, type, 0, "", ref errors, ref warnings);
        }

        /// <summary>
        /// Ignores options and configuration, and reports every failure as error 1 and never a
        /// warning, whereas the CAD system's OpenDoc6 honours the open options and sets specific
        /// load error flags.
        /// </summary>
        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            warnings = 0;
            var doc = openDocs.Find(d => string.Equals(d.GetPathName(), fileName, StringComparison.OrdinalIgnoreCase));
            if (doc == null && File.Exists(fileName))
            {
                doc = ModelDoc2.Create(type, File.ReadAllLines(fileName), fileName, null);
                if (doc != null)
                {
                    openDocs.Add(doc);
                }
            }
            if (doc != null && !doc.IsType(type))
            {
                doc = null;
            }
            errors = doc == null ? 1 : 0;
            return doc;
        }

        public bool CloseDoc(string name)
        {
            return openDocs.RemoveAll(d => d.GetTitle() == name || d.GetPathName() == name) > 0;
        }

        /// <summary>
        /// Ignores paperSize, width and height, and picks part or drawing only by a .prtdot ending;
        /// the CAD system uses the paper settings to size a new drawing.
        /// </summary>
        public object NewDocument(string templateName, int paperSize, double width, double height)
        {
            if (!File.Exists(templateName))
            {
                return null;
            }
            var part = templateName.EndsWith(".prtdot", StringComparison.OrdinalIgnoreCase);
            newDocuments++;
            var doc = ModelDoc2.Create((int)(part ? swDocumentTypes_e.swDocPART : swDocumentTypes_e.swDocDRAWING),
                File.ReadAllLines(templateName), "", (part ? "Part" : "Draw") + newDocuments);
            if (doc != null)
            {
                openDocs.Add(doc);
            }
            return doc;
        }
    }

    public class ModelDoc2
    {
        internal readonly List<Sheet> Sheets = new List<Sheet>();
        internal readonly List<Configuration> Configurations = new List<Configuration>();
        internal readonly CustomPropertyManager OwnProperties = new CustomPropertyManager();
        internal readonly List<Feature> Features = new List<Feature>();
        internal Feature Selected;
        private string pathName;
        private string title;

        internal static ModelDoc2 Create(int type, IEnumerable<string> lines, string pathName, string title)
        {
            ModelDoc2 doc;
            if (type == (int)swDocumentTypes_e.swDocDRAWING)
            {
                doc = new DrawingDoc();
            }
            else if (type == (int)swDocumentTypes_e.swDocPART)
            {
                doc = new PartDoc();
            }
            else
            {
                return null;
            }
            doc.pathName = pathName;
            doc.title = title ?? Path.GetFileName(pathName);
            doc.Read(lines);
            return doc.IsType(type) ? doc : null;
        }

        internal bool IsType(int type)
        {
            return type == (int)swDocumentTypes_e.swDocDRAWING ? this is DrawingDoc && Sheets.Count > 0
                : this is PartDoc && Configurations.Count > 0;
        }

        internal void Read(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                var f = line.Split('|');
                switch (f[0])
                {
                    case "sheet":
                        var properties = f.Skip(2).Take(7).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                        Sheets.Add(new Sheet(f[1], properties, f[9]));
                        break;
                    case "config":
                        Configurations.Add(new Configuration(f[1]));
                        break;
                    case "property":
                        var manager = f[1] == "" ? OwnProperties : Configurations.Find(c => c.Name == f[1])?.CustomPropertyManager;
                        manager?.Add2(f[2], int.Parse(f[3], CultureInfo.InvariantCulture), string.Join("|", f.Skip(4)));
                        break;
                    case "feature":
                        Features.Add(new Feature(this, f[1], f[2]));
                        break;
                }
            }
        }

        private IEnumerable<string> Write()
        {
            foreach (var sheet in Sheets)
            {
                yield return sheet.Record();
            }
            foreach (var configuration in Configurations)
            {
                yield return "config|" + configuration.Name;
            }
            foreach (var record in OwnProperties.Records(""))
            {
                yield return record;
            }
            foreach (var record in Configurations.SelectMany(c => c.CustomPropertyManager.Records(c.Name)))
            {
                yield return record;
            }
            foreach (var feature in Features)
            {
                yield return "feature|" + feature.GetTypeName2() + "|" + feature.Name;
            }
        }

        public string GetPathName()
        {
            return pathName;
        }

        public string GetTitle()
        {
            return title;
        }

        public void Save()
        {
            File.WriteAllLines(pathName, Write());
        }

        /// <summary>
        /// Ignores version and options, which the CAD system's SaveAs3 honours; any failed write
        /// returns 1.
        /// </summary>
        public int SaveAs3(string name, int version, int options)
        {
            try
            {
                File.WriteAllLines(name, Write());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return 1;
            }
            pathName = name;
            title = Path.GetFileName(name);
            return 0;
        }

        /// <summary>
        /// Changes no view and always returns true, whereas the CAD system switches the window to
        /// the named view.
        /// </summary>
        public bool ShowNamedView2(string viewName, int viewId)
        {
            return true;
        }

        public bool ForceRebuild3(bool topOnly)
        {
            return true;
        }

        public object GetConfigurationNames()
        {
            return Configurations.Select(c => c.Name).ToArray();
        }

        public ModelDocExtension Extension
        {
            get { return new ModelDocExtension(this); }
        }

        public ConfigurationManager ConfigurationManager
        {
            get { return new ConfigurationManager(this); }
        }

        public object FirstFeature()
        {
            return Features.FirstOrDefault();
        }

        /// <summary>
        /// Deletes only the one feature that the last SelectByID2 found; the CAD system deletes
        /// whatever is currently selected.
        /// </summary>
        public void EditDelete()
        {
            if (Selected != null)
            {
                Features.Remove(Selected);
                Selected = null;
            }
        }
    }

    public class DrawingDoc : ModelDoc2
    {
        private int current;

        public object GetSheetNames()
        {
            return Sheets.Select(s => s.Name).ToArray();
        }

        public bool ActivateSheet(string name)
        {
            var index = Sheets.FindIndex(s => s.Name == name);
            if (index >= 0)
            {
                current = index;
            }
            return index >= 0;
        }

        public object GetCurrentSheet()
        {
            return Sheets[current];
        }

        /// <summary>
        /// Keeps templateName only as text and ignores propertyViewName and removeModifiedNotes,
        /// whereas the CAD system loads the named sheet format onto the sheet.
        /// </summary>
        public bool SetupSheet5(string name, int paperSize, int templateIn, double scale1, double scale2, bool firstAngle,
            string templateName, double width, double height, string propertyViewName, bool removeModifiedNotes)
        {
            var sheet = Sheets.Find(s => s.Name == name);
            if (sheet == null)
            {
                return false;
            }
            sheet.Properties = new[] { paperSize, templateIn, scale1, scale2, firstAngle ? 1 : 0, width, height };
            sheet.Format = templateName;
            return true;
        }
    }

    public class PartDoc : ModelDoc2
    {
        /// <summary>
        /// Copies the inserted file's feature records and adds one Stock feature named after the
        /// file; options are ignored, and no geometry is brought in as the CAD system does.
        /// </summary>
        public object InsertPart2(string fileName, int options)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }
            var inserted = new PartDoc();
            inserted.Read(File.ReadAllLines(fileName));
            Features.AddRange(inserted.Features.Select(f => new Feature(this, f.GetTypeName2(), f.Name)));
            var body = new Feature(this, "Stock", Path.GetFileNameWithoutExtension(fileName));
            Features.Add(body);
            return body;
        }
    }

    public class Sheet
    {
        internal readonly string Name;
        internal double[] Properties;
        internal string Format;

        internal Sheet(string name, double[] properties, string format)
        {
            Name = name;
            Properties = properties;
            Format = format;
        }

        internal string Record()
        {
            return "sheet|" + Name + "|" + string.Join("|", Properties.Select(n => n.ToString("R", CultureInfo.InvariantCulture)))
                   + "|" + Format;
        }

        public object GetProperties()
        {
            return Properties.Clone();
        }

        /// <summary>
        /// Writes this sheet's own record line, not a sheet format file as the CAD system saves.
        /// </summary>
        public bool SaveFormat(string fileName)
        {
            try
            {
                File.WriteAllLines(fileName, new[] { Record() });
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public class Feature
    {
        private readonly ModelDoc2 doc;
        private readonly string typeName;

        internal Feature(ModelDoc2 doc, string typeName, string name)
        {
            this.doc = doc;
            this.typeName = typeName;
            Name = name;
        }

        public string Name { get; }

        public object GetNextFeature()
        {
            var index = doc.Features.IndexOf(this);
            return index >= 0 && index + 1 < doc.Features.Count ? doc.Features[index + 1] : null;
        }

        public string GetTypeName2()
        {
            return typeName;
        }
    }

    public class ModelDocExtension
    {
        private readonly ModelDoc2 doc;

        internal ModelDocExtension(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        public CustomPropertyManager get_CustomPropertyManager(string configName)
        {
            return configName == "" ? doc.OwnProperties : doc.Configurations.Find(c => c.Name == configName)?.CustomPropertyManager;
        }

        /// <summary>
        /// Matches a feature by name alone, ignoring type, coordinates, append and mark, and always
        /// replaces the selection.
        /// </summary>
        public bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout,
            int selectOption)
        {
            doc.Selected = doc.Features.Find(f => f.Name == name);
            return doc.Selected != null;
        }
    }

    public class ConfigurationManager
    {
        private readonly ModelDoc2 doc;

        internal ConfigurationManager(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Gives the first configuration read, not the one that is active in the CAD system.
        /// </summary>
        public Configuration ActiveConfiguration
        {
            get { return doc.Configurations.FirstOrDefault(); }
        }
    }

    public class Configuration
    {
        internal readonly string Name;

        internal Configuration(string name)
        {
            Name = name;
        }

        public CustomPropertyManager CustomPropertyManager { get; } = new CustomPropertyManager();
    }

    public class CustomPropertyManager
    {
        private readonly List<string[]> properties = new List<string[]>();

        internal IEnumerable<string> Records(string configName)
        {
            return properties.Select(p => "property|" + configName + "|" + string.Join("|", p));
        }

        public object GetNames()
        {
            return properties.Count == 0 ? null : properties.Select(p => p[0]).ToArray();
        }

        public int GetType2(string name)
        {
            var property = properties.Find(p => p[0] == name);
            return property == null ? 0 : int.Parse(property[1], CultureInfo.InvariantCulture);
        }

        public bool Get3(string name, bool useCached, out string value, out string resolvedValue)
        {
            var property = properties.Find(p => p[0] == name);
            value = property?[2] ?? "";
            resolvedValue = value;
            return property != null;
        }

        public int Add2(string name, int type, string value)
        {
            if (properties.Exists(p => p[0] == name))
            {
                return 0;
            }
            properties.Add(new[] { name, type.ToString(CultureInfo.InvariantCulture), value });
            return 1;
        }

        public int Set(string name, string value)
        {
            var property = properties.Find(p => p[0] == name);
            if (property == null)
            {
                return 1;
            }
            property[2] = value;
            return 0;
        }
    }
}

// Stand-in for the MadMilkman.Ini library (not served by NuGet here): only the members that
// ModuloDescargas.Utils.ConfigServerIni calls, reading and writing plain "[section]" and
// "key=value" lines.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MadMilkman.Ini
{
    public class IniFile
    {
        public IniSectionCollection Sections { get; } = new IniSectionCollection();

        public void Load(string path)
        {
            IniSection actual = null;
            foreach (string linea in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (linea.StartsWith("[") && linea.EndsWith("]"))
                {
                    actual = Sections.Add(linea.Substring(1, linea.Length - 2));
                }
                else if (actual != null && linea.Contains("=") && !linea.StartsWith(";"))
                {
                    int igual = linea.IndexOf('=');
                    actual.Keys.Add(linea.Substring(0, igual).Trim(), linea.Substring(igual + 1).Trim());
                }
            }
        }

        public void Save(string path)
        {
            List<string> lineas = new List<string>();
            foreach (IniSection seccion in Sections)
            {
                lineas.Add("[" + seccion.Name + "]");
                lineas.AddRange(seccion.Keys.Select(k => k.Name + "=" + k.Value));
            }
            File.WriteAllLines(path, lineas);
        }
    }

    public class IniSectionCollection : List<IniSection>
    {
        public IniSection Add(string name)
        {
            IniSection seccion = new IniSection(name);
            Add(seccion);
            return seccion;
        }

        public IniSection this[string name] => this.FirstOrDefault(s => s.Name == name);
    }

    public class IniSection
    {
        public IniSection(string name) { Name = name; }

        public string Name { get; }

        public IniKeyCollection Keys { get; } = new IniKeyCollection();
    }

    public class IniKeyCollection : List<IniKey>
    {
        public IniKey Add(string name, string value)
        {
            IniKey llave = new IniKey { Name = name, Value = value };
            Add(llave);
            return llave;
        }

        public IniKey this[string name] => this.FirstOrDefault(k => k.Name == name);
    }

    public class IniKey
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

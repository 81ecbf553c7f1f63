// Small replacement for the SharpConfig library, which no registry here serves: only the members
// that GalriTro's Settings calls. It reads and writes plain "[Section]" / "Name = Value" text,
// numbers in the invariant culture and enums by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SharpConfig
{
    public class Setting
    {
        public Setting(string name) : this(name, string.Empty) { }

        public Setting(string name, object value)
        {
            Name = name;
            SetValue(value);
        }

        public string Name { get; }
        public string StringValue { get; set; }

        public int IntValue { get => GetValue<int>(); set => SetValue(value); }
        public float FloatValue { get => GetValue<float>(); set => SetValue(value); }
        public bool BoolValue { get => GetValue<bool>(); set => SetValue(value); }

        public T GetValue<T>()
        {
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), StringValue, true);
            return (T)Convert.ChangeType(StringValue, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SetValue(object value)
        {
            StringValue = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class Section : IEnumerable<Setting>
    {
        private readonly List<Setting> settings = new List<Setting>();

        public Section(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Setting this[string name]
        {
            get
            {
                Setting setting = settings.Find(item => item.Name == name);
                if (setting == null)
                {
                    setting = new Setting(name);
                    settings.Add(setting);
                }
                return setting;
            }
        }

        public void Add(Setting setting)
        {
            settings.Add(setting);
        }

        public IEnumerator<Setting> GetEnumerator() => settings.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Configuration
    {
        private readonly List<Section> sections = new List<Section>();

        public Section this[string name]
        {
            get
            {
                Section section = sections.Find(item => item.Name == name);
                if (section == null)
                {
                    section = new Section(name);
                    sections.Add(section);
                }
                return section;
            }
        }

        public void Add(Section section)
        {
            sections.Add(section);
        }

        public static Configuration LoadFromFile(string fileName)
        {
            Configuration config = new Configuration();
            Section section = null;

            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                // Only bracketed headers and lines containing '=' are read, and settings before
                // the first header are dropped. SharpConfig instead keeps those in a default
                // section and treats '#' and ';' lines as comments, whereas here such a line
                // becomes a setting if it holds '='.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = config[line.Substring(1, line.Length - 2)];
                }
                else if (section != null && line.Contains('='))
                {
                    int split = line.IndexOf('=');
                    section[line.Substring(0, split).Trim()].StringValue = line.Substring(split + 1).Trim();
                }
            }

            return config;
        }

        public void SaveToFile(string fileName)
        {
            StringBuilder text = new StringBuilder();
            foreach (Section section in sections)
            {
                text.AppendLine("[" + section.Name + "]");
                foreach (Setting setting in section)
                    text.AppendLine(setting.Name + " = " + setting.StringValue);
                text.AppendLine();
            }

            File.WriteAllText(fileName, text.ToString());
        }
    }
}

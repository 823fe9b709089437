// Stand-in for MelonLoader, the mod loader, which no registry serves. It holds only the members
// the mod and its host side call: the mod base class, the console logger, preferences saved to
// UserData/MelonPreferences.cfg, and coroutines that the host steps one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnFixedUpdate() { }
    }

    public static class MelonLogger
    {
        public static void Msg(string txt) => Console.WriteLine(txt);
        public static void Error(string txt) => Console.WriteLine("[ERROR] " + txt);
    }

    public static class MelonPreferences
    {
        static readonly List<MelonPreferences_Category> categories = new List<MelonPreferences_Category>();

        /// <summary>UserData/MelonPreferences.cfg under the working folder.</summary>
        public static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        /// <summary>A new category, holding the values saved for it in the file.</summary>
        public static MelonPreferences_Category CreateCategory(string identifier)
        {
            categories.RemoveAll(c => c.Identifier == identifier);
            var category = new MelonPreferences_Category(identifier, Load(identifier));
            categories.Add(category);
            return category;
        }

        /// <summary>Writes every entry as [Category] sections of "Id = value" lines.</summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (MelonPreferences_Category c in categories)
            {
                lines.Add($"[{c.Identifier}]");
                foreach (MelonPreferences_Entry e in c.Entries) lines.Add($"{e.Identifier} = {e.Text}");
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, lines);
        }

        static Dictionary<string, string> Load(string identifier)
        {
            var saved = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return saved;
            string section = null;
            foreach (string raw in File.ReadAllLines(FilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (section == identifier && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    saved[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return saved;
        }
    }

    public sealed class MelonPreferences_Category
    {
        readonly Dictionary<string, string> saved;
        internal readonly List<MelonPreferences_Entry> Entries = new List<MelonPreferences_Entry>();

        internal MelonPreferences_Category(string identifier, Dictionary<string, string> saved)
        {
            Identifier = identifier;
            this.saved = saved;
        }

        public string Identifier { get; }

        /// <summary>The entry starts at its saved value where the file has one, else at default_value.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name)
        {
            var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
            if (saved.TryGetValue(identifier, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            Entries.Add(entry);
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        internal abstract string Text { get; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }

        internal override string Text
            => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public static class MelonCoroutines
    {
        static readonly List<IEnumerator> running = new List<IEnumerator>();

        /// <summary>Runs the routine up to its first yield, as the loader does.</summary>
        public static object Start(IEnumerator routine)
        {
            if (routine.MoveNext()) running.Add(routine);
            return routine;
        }

        /// <summary>Host side: advances every started routine by one frame.</summary>
        public static void Step()
        {
            foreach (IEnumerator routine in running.ToArray())
                if (!routine.MoveNext()) running.Remove(routine);
        }
    }
}

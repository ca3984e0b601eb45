/*
 * Keeps the user's files in one directory: stepping profiles, a pointer to the last saved profile,
 * small one-word preference files, a keyboard action and an error log. Profiles are stored as the
 * text form of Settings and must pass Validate on both read and save. Save also records the
 * profile's absolute path so FindStartupPath can reopen it on the next start. Every write goes
 * through AtomicWrite, which fills a temp file beside the target and then swaps it in.
 */
using System;
using System.IO;
using System.Text;

namespace JallaRex
{
    public sealed class SettingsStore
    {
        public readonly string DirectoryPath;
        public string DefaultPath { get { return Path.Combine(DirectoryPath, "default.wm"); } }
        public string LastPath { get { return Path.Combine(DirectoryPath, "last-profile.txt"); } }

        public SettingsStore(string directory)
        {
            // Null or empty falls back to LocalApplicationData\JallaRex2021. Relative paths become
            // absolute.
            DirectoryPath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JallaRex2021") : directory);
        }

        /// <summary>
        /// A missing file and a file over 4096 bytes both throw "profile-size"; parse and
        /// validation failures throw with the Settings error key as the message.
        /// </summary>
        public Settings Read(string path)
        {
            FileInfo file = new FileInfo(path);
            if (!file.Exists || file.Length > 4096) throw new InvalidDataException("profile-size");
            Settings result; string error;
            if (!Settings.TryParse(File.ReadAllText(path, Encoding.UTF8), out result, out error) || !result.Validate(true, out error)) throw new InvalidDataException(error);
            return result;
        }

        public void Save(string path, Settings settings)
        {
            string error; if (!settings.Validate(true, out error)) throw new InvalidDataException(error);
            // The profile is written before the pointer, so LastPath is updated only after the
            // profile itself has been saved.
            string full = Path.GetFullPath(path); AtomicWrite(full, settings.ToString() + Environment.NewLine); AtomicWrite(LastPath, full);
        }

        /// <summary>
        /// Tries in order: the saved last-profile path if it is absolute and still exists, the
        /// user's default.wm, a path named in etc/config.dat beside the executable (relative paths
        /// resolve against that directory), and then the packaged etc/default.wm. Returns null when
        /// none of these exist.
        /// </summary>
        public string FindStartupPath()
        {
            if (File.Exists(LastPath))
            {
                string last = File.ReadAllText(LastPath, Encoding.UTF8).Trim();
                if (last.Length > 0 && Path.IsPathRooted(last) && File.Exists(last)) return last;
            }
            if (File.Exists(DefaultPath)) return DefaultPath;
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc");
            string sourceDefault = Path.Combine(source, "config.dat");
            if (File.Exists(sourceDefault))
            {
                string target = File.ReadAllText(sourceDefault, Encoding.UTF8).Trim();
                if (!Path.IsPathRooted(target)) target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, target);
                if (File.Exists(target)) return Path.GetFullPath(target);
            }
            string packaged = Path.Combine(source, "default.wm");
            return File.Exists(packaged) ? packaged : null;
        }

        public string ReadPreferences()
        {
            string path = Path.Combine(DirectoryPath, "preferences.txt");
            // Two lines, language then camera, matching SavePreferences; the fallback is used only
            // when the file is absent.
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "auto\nController";
        }

        public bool ReadDistanceInMillimeters()
        {
            string path = Path.Combine(DirectoryPath, "distance-unit.txt");
            // Anything other than an existing file of at most 32 bytes containing "mm" means
            // micrometers.
            return File.Exists(path) && new FileInfo(path).Length <= 32
                && File.ReadAllText(path, Encoding.UTF8).Trim() == "mm";
        }

        public void SaveDistanceUnit(bool millimeters)
        {
            AtomicWrite(Path.Combine(DirectoryPath, "distance-unit.txt"), millimeters ? "mm" : "um");
        }

        public void SavePreferences(string language, string camera)
        {
            AtomicWrite(Path.Combine(DirectoryPath, "preferences.txt"), language + "\n" + camera);
        }

        public bool ReadReverseDirection()
        {
            string path = Path.Combine(DirectoryPath, "direction.txt");
            return File.Exists(path) && new FileInfo(path).Length <= 32
                && File.ReadAllText(path, Encoding.UTF8).Trim() == "reverse";
        }

        public void SaveReverseDirection(bool reverse)
        {
            AtomicWrite(Path.Combine(DirectoryPath, "direction.txt"), reverse ? "reverse" : "forward");
        }

        public bool ReadAutoBacklash()
        {
            string path = Path.Combine(DirectoryPath, "auto-backlash.txt");
            // The default is the reverse of the other flags: auto backlash stays on unless the
            // file exists, is at most 32 bytes and says "off". A missing or oversized file counts
            // as on.
            return !File.Exists(path) || new FileInfo(path).Length > 32
                || File.ReadAllText(path, Encoding.UTF8).Trim() != "off";
        }

        public void SaveAutoBacklash(bool enabled)
        {
            AtomicWrite(Path.Combine(DirectoryPath, "auto-backlash.txt"), enabled ? "on" : "off");
        }

        public KeyboardAction ReadKeyboardAction()
        {
            string path = Path.Combine(DirectoryPath, "keyboard-action.txt");
            if (!File.Exists(path)) return null;
            if (new FileInfo(path).Length > 4096) throw new InvalidDataException("custom-invalid");
            // Carriage returns are dropped so CRLF files read the same; a trailing newline yields
            // a third, empty line and is rejected.
            string[] lines = File.ReadAllText(path, Encoding.UTF8).Replace("\r", "").Split('\n');
            if (lines.Length != 2) throw new InvalidDataException("custom-invalid");
            return new KeyboardAction(lines[0], lines[1]);
        }

        public void SaveKeyboardAction(KeyboardAction action)
        {
            AtomicWrite(Path.Combine(DirectoryPath, "keyboard-action.txt"),
                action.ProcessName + "\n" + action.Shortcut);
        }

        /// <summary>
        /// Writes UTF-8 without a BOM to a uniquely named temp file in the target's directory, then
        /// swaps it over the target, so readers see either the old content or the new. The finally
        /// block removes the temp file if any step failed before it was moved.
        /// </summary>
        public static void AtomicWrite(string path, string text)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path)); Directory.CreateDirectory(dir);
            string temp = Path.Combine(dir, ".jallarex-" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (FileStream stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false))) { writer.Write(text); writer.Flush(); stream.Flush(); }
                // Replace needs an existing target and Move needs a missing one, hence the branch;
                // keeping the temp in the same directory keeps both files on one volume.
                if (File.Exists(path)) File.Replace(temp, path, null); else File.Move(temp, path);
            }
            finally { if (File.Exists(temp)) File.Delete(temp); }
        }

        public void Log(string message)
        {
            // I/O and access errors are swallowed so logging never raises its own failure; each
            // entry starts with a sortable local timestamp.
            try { Directory.CreateDirectory(DirectoryPath); File.AppendAllText(Path.Combine(DirectoryPath, "errors.log"), DateTime.Now.ToString("s") + " " + message + Environment.NewLine, Encoding.UTF8); }
            catch (IOException) { } catch (System.UnauthorizedAccessException) { }
        }

    }
}

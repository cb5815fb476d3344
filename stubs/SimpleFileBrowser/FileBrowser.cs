// Stands in for the SimpleFileBrowser plug-in: a save/load dialog that prints itself and is answered by Pick / CancelDialog.
using System;
using System.IO;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();
        public enum PickMode { Files }

        public class Filter
        {
            public readonly string name;
            public readonly string extension;
            public Filter(string name, string extension) { this.name = name; this.extension = extension; }
            public override string ToString() => name + " (" + extension + ")";
        }

        static Filter[] filters = new Filter[0];
        static bool showAllFiles = true;
        static string defaultFilter;
        static bool loadDialog;
        static string folder;
        static OnSuccess onSuccess;
        static OnCancel onCancel;

        public static bool IsOpen { get; private set; }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] newFilters)
        {
            showAllFiles = showAllFilesFilter;
            filters = newFilters ?? new Filter[0];
        }

        public static void SetDefaultFilter(string extension) { defaultFilter = extension; }

        /// <summary>
        /// This stub ignores pickMode, allowMultiSelection and the button text, and a successful
        /// pick always passes one path. SimpleFileBrowser honors these arguments and can return
        /// several selected paths.
        /// </summary>
        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Save", string saveButtonText = "Save")
            => Show(false, onSuccess, onCancel, initialPath, initialFilename, title);

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
            => Show(true, onSuccess, onCancel, initialPath, initialFilename, title);

        static bool Show(bool load, OnSuccess success, OnCancel cancel, string initialPath, string initialFilename, string title)
        {
            if (IsOpen)
            {
                Console.WriteLine("[FileBrowser] a dialog is already open");
                return false;
            }
            loadDialog = load;
            onSuccess = success;
            onCancel = cancel;
            folder = !string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath) ? Path.GetFullPath(initialPath) : Environment.CurrentDirectory;
            Filter shown = Array.Find(filters, f => f.extension == defaultFilter);
            string filter = shown != null ? shown.ToString() : showAllFiles ? "All Files (.*)" : string.Join(", ", (object[])filters);
            IsOpen = true;
            Console.WriteLine("[FileBrowser] " + title + " | folder: " + folder + " | file name: " + initialFilename + " | filter: " + filter
                + " | answer with: pick PATH / cancel");
            return true;
        }

        public static bool Pick(string path)
        {
            if (!IsOpen) { Console.WriteLine("[FileBrowser] no dialog is open"); return false; }
            string full = Path.GetFullPath(Path.Combine(folder, path));
            if (loadDialog && !File.Exists(full))
            {
                Console.WriteLine("[FileBrowser] not an existing file: " + full + " (dialog stays open)");
                return false;
            }
            OnSuccess callback = onSuccess;
            Close();
            callback?.Invoke(new[] { full });
            return true;
        }

        public static void CancelDialog()
        {
            if (!IsOpen) { Console.WriteLine("[FileBrowser] no dialog is open"); return; }
            OnCancel callback = onCancel;
            Close();
            callback?.Invoke();
        }

        static void Close()
        {
            IsOpen = false;
            onSuccess = null;
            onCancel = null;
        }
    }
}

/*
 * Shows the Windows common open-file dialog through a direct comdlg32 call and returns the chosen
 * scene path. A managed class laid out to mirror the native dialog structure is filled with a
 * filter, a fixed-size path buffer and option flags, then passed to the native call. The buffer
 * comes back holding the selection, or the method yields null when the call reports no selection.
 */
using System;
using System.Runtime.InteropServices;

namespace StudioLoadUnfreeze
{
    internal static class CrossGameNativeSceneFilePicker
    {
        /// <summary>
        /// Sequential layout makes the field order match the native structure, so the fields must
        /// not be reordered, added or removed. It is a class rather than a struct, so it is passed
        /// by reference and the dialog's writes to File come back to the caller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private sealed class OpenFileName
        {
            public Int32 StructSize;
            public IntPtr DialogOwner;
            public IntPtr Instance;
            public string Filter;
            public string CustomFilter;
            public Int32 MaxCustomFilter;
            public Int32 FilterIndex;
            public string File;
            public Int32 MaxFile;
            public string FileTitle;
            public Int32 MaxFileTitle;
            public string InitialDirectory;
            public string Title;
            public Int32 Flags;
            public Int16 FileOffset;
            public Int16 FileExtension;
            public string DefaultExtension;
            public IntPtr CustomData;
            public IntPtr Hook;
            public string TemplateName;
            public IntPtr ReservedPointer;
            public Int32 ReservedInteger;
            public Int32 FlagsExtended;
        }

        private const Int32 OfnExplorer = 0x00080000;
        private const Int32 OfnFileMustExist = 0x00001000;
        private const Int32 OfnPathMustExist = 0x00000800;
        private const Int32 OfnNoChangeDir = 0x00000008;

        /// <summary>
        /// The In and Out attributes make the marshaller copy the structure to native memory and
        /// copy the dialog's results back afterwards.
        /// </summary>
        [DllImport("comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetOpenFileName([In, Out] OpenFileName openFileName);

        /// <summary>
        /// Returns the full selected path, or null when the dialog reports no selection.
        /// </summary>
        internal static string SelectScene(string sceneRoot)
        {
            // StructSize must equal the marshalled size so the native side accepts the structure.
            // Filter entries are label and pattern pairs separated by null characters and ended by
            // a double null. The 4096-character null buffer is where the dialog writes its result,
            // and MaxFile tells it that capacity. A missing scene root becomes null, so the dialog
            // opens in its own default folder.
            var dialog = new OpenFileName
            {
                StructSize = Marshal.SizeOf<OpenFileName>(),
                Filter = "Studio Scene (*.png)\0*.png\0All Files (*.*)\0*.*\0\0",
                File = new string('\0', 4096),
                MaxFile = 4096,
                Title = "Select a Studio startup scene",
                InitialDirectory = System.IO.Directory.Exists(sceneRoot) ? sceneRoot : null,
                DefaultExtension = "png",
                Flags = OfnExplorer | OfnFileMustExist | OfnPathMustExist | OfnNoChangeDir
            };
            // Trailing nulls from the unused buffer are trimmed, so only the path text is
            // returned.
            return GetOpenFileName(dialog) ? dialog.File.TrimEnd('\0') : null;
        }
    }
}

/*
 * Builds native file-dialog filters from lists of extensions and checks extensions against model
 * loaders. GetOSFileFilter joins the display string from GetOSFileFilterString with the dot-less
 * list from GetOSFileFilterArray into an ExtensionFilter. GetAllFileSupportedExtensions merges the
 * lists of several loaders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crosstales.FB;

namespace MireVio.ModelViewer { 
    public static class ModelFileLoaderExtensions
    {
        /// <summary>
        /// One builder is created on first use and shared by every call; it is cleared each time,
        /// and ToString returns a separate string.
        /// </summary>
        private static readonly Lazy<StringBuilder> Buffer = new Lazy<StringBuilder>(() => new StringBuilder(256));
        /// <summary>
        /// Each extension becomes '*', its characters and ';', with a space between entries:
        /// {".fbx", ".obj"} gives "*.fbx; *.obj;". An empty array gives an empty string.
        /// </summary>
        public static string GetOSFileFilterString(string[] fileExtensions)
        {
            var b = Buffer.Value;
            b.Clear();
            var last = fileExtensions.Length - 1;
            for (var i = 0; i <= last; i++)
            {
                b.Append('*');
                for (var j = 0; j < fileExtensions[i].Length; j++)
                {
                    b.Append(fileExtensions[i][j]);
                }
                b.Append(';');
                if (i < last)
                {
                    b.Append(' ');
                }
            }
            return b.ToString();
        }

        public static string[] GetOSFileFilterArray(string[] fileExtensions)
        {
            var result = new string[fileExtensions.Length];
            for (var i = 0; i < result.Length; i++)
            {
                // Substring(1) drops the first character, so ".fbx" becomes "fbx"; an empty
                // extension string throws here.
                result[i] = fileExtensions[i].Substring(1);
            }
            return result;
        }

        public static ExtensionFilter GetOSFileFilter(this string[] fileExtensions)
        {
            return new ExtensionFilter(GetOSFileFilterString(fileExtensions), GetOSFileFilterArray(fileExtensions));
        }

        /// <summary>
        /// The match ignores case but compares whole strings, so ".FBX" matches ".fbx" while "fbx"
        /// without its dot does not.
        /// </summary>
        public static bool SupportsFileExtension(this IModelAssetLoader system, string fileExtension)
        {
            string[] supportedFormats = system.SupportedFileExtensions;
            string fileToLower = fileExtension.ToLower();
            for (int i = 0; i < supportedFormats.Length; i++)
            {
                if (supportedFormats[i].ToLower() == fileToLower)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Duplicates are removed by a case-sensitive match, and each extension keeps the position
        /// of its first appearance.
        /// </summary>
        public static string[] GetAllFileSupportedExtensions(this IEnumerable<IModelAssetLoader> loaders)
        {
            var formatList = new List<string>();

            foreach (var loader in loaders)
            {
                foreach (string format in loader.SupportedFileExtensions)
                {
                    if (formatList.Contains(format))
                    {
                        continue;
                    }
                    formatList.Add(format);
                }
            }

            return formatList.ToArray();
        }
    }
}

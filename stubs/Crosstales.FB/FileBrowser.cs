// Stand-in of the file-dialog library (not available here): the dialog prints its title and
// filters and takes the path typed on the next console line (an empty line cancels).
using System;
using System.Linq;

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class FileBrowser
    {
        public static FileBrowser Instance { get; } = new FileBrowser();

        public bool AllowSyncCalls { get; set; }

        public string OpenSingleFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            Console.WriteLine(title + " (" + string.Join(", ", extensions.Select(e => e.Name + " [" + string.Join(", ", e.Extensions) + "]")) + "):");
            return UnityEngine.Host.ReadLine().Trim();
        }
    }
}

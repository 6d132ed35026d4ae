using System.Linq;
using System.Text.RegularExpressions;

namespace VisTool
{
    /// <summary>
    /// Static Class for any file manipulation.
    /// </summary>
    public static class FileHelper
    {
        #region regular expressions
        /// <summary>
        /// Get the file name (without folder and extension) from the path by regular expression
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetFileName_NoExtension(this string name)
         {
             // First try a path with a folder separator, so a dot in a folder name is never taken
             // as the extension; e.g. "C:\data\map.vism" gives "map".
             string PathExtensionNotMatched="[/\\\\]+(?<matched>[^/\\\\]+)\\.[^\\.]{1,}$";
             if(Regex.IsMatch(name,PathExtensionNotMatched))
             	return Regex.Match(name, PathExtensionNotMatched).Groups["matched"].Value;
             // Bare file name with no separator; with no dot at all, nothing matches and the
             // result is an empty string.
             PathExtensionNotMatched="(?<matched>[^/\\\\]+)\\.[^\\.]{1,}$";
             return Regex.Match(name, PathExtensionNotMatched).Groups["matched"].Value;
         }
        #endregion
    }
    
}

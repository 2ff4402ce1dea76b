using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DrariLin.Core.Util
{
    public class ImageFileInfo
    {
        public string FileName { get; set; }
    }
    
    public class FileImageUtil
    {
        /// <summary>
        /// Maps a virtual path through the current HTTP context, so this only works during a
        /// request. The returned names are the virtual path plus "/" and the file name, not
        /// physical paths.
        /// </summary>
        public static List<ImageFileInfo> GetAllImage(string path)
        {
            string foldername = HttpContext.Current.Server.MapPath(path);
            string[] filePatterns = { "*.jpg", "*.jpeg", "*.png", "*.bmp", "*.tiff", "*.tif", "*.gif" };
            List<string> fileList = new List<string>();
            // Directory.GetFiles also matches a three-letter pattern such as *.tif against longer
            // extensions like .tiff. Such files are listed once per matching pattern.
            foreach (var filter in filePatterns)
            {
                if (foldername != null) fileList.AddRange(Directory.GetFiles(foldername, filter));
            }

            var list = new List<ImageFileInfo>();
            foreach (var s in fileList)
            {
                list.Add(new ImageFileInfo { FileName = path + @"/" + Path.GetFileName(s) });
            }

            return list;
        }

        /// <summary>
        /// Returns an array of all files in the start directory recursively 
        /// whose extension matches one of the params extensions. 
        /// Empty list in extensions selects all files.
        /// </summary>
        /// <param name="startDir">Start directory</param>
        /// <param name="recursive">Whether to search in subdirectories</param>
        /// <param name="extensions">The list of extensions</param>
        /// <returns>An array of file names</returns>
        public static string[] SearchByExtensions(string startDir, bool recursive, params string[] extensions)
        {
            var all = (null == extensions) || (0 == extensions.Length);
            Regex regexExtensions = null;

            if (!all)
            {
                // Extensions go into the pattern as regex text, without leading dots. For example
                // ("jpg", "png") gives ^.+\.(jpg|png)$, matched case-insensitively against the
                // full path.
                var regexPattern = new StringBuilder(@"^.+\.(");
                regexPattern.Append(string.Join("|", extensions));
                regexPattern.Append(")$");

                regexExtensions = new Regex(
                    regexPattern.ToString(),
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            // When all is true, regexExtensions stays null, but the lambda short-circuits before
            // using it.
            return Directory.GetFiles(startDir, "*.*",
                    recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(fi => all || regexExtensions.IsMatch(fi))
                .ToArray();
        } // end of SearchByExtensions
    }
}

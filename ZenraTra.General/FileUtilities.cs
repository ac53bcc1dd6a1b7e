using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZenraTra.General
{
  /// <summary>
  /// Summary of FileUtilities.
  /// </summary>
  public static class FileUtilities
  {
    /// <summary>
    /// Sentinel date that MostRecentModification compares file times against.
    /// </summary>
    public static readonly DateTime DateVoid = new DateTime(1900, 1, 1);
    public delegate void DeleteDirectoryCallback(bool bBeforeDeletion, string sPath);
    
    /// <summary>
    /// MostRecentModification
    /// </summary>
    /// <param name="sFileName">string</param>
    /// <returns>DateTime</returns>
    public static DateTime MostRecentModification(string sFileName)
    {
      FileInfo fi = new System.IO.FileInfo(sFileName);

      // check creation time
      if (fi.CreationTime == FileUtilities.DateVoid) return fi.LastWriteTime;
      // Otherwise the later of creation and last write wins; for example, a file copied in today
      // but last edited a year ago reports today.
      if (fi.LastWriteTime == FileUtilities.DateVoid) return fi.CreationTime;
      if (fi.CreationTime > fi.LastWriteTime) return fi.CreationTime;
      else return fi.LastWriteTime;
    }

    /// <summary>
    /// IsFileNewer - returns if the file status of the first file entered is newer than the second file entered.
    /// </summary>
    /// <param name="sFileNew">string</param>
    /// <param name="sFileCurrent">string</param>
    /// <returns>bool</returns>
    public static bool IsFileNewer(string sFileNew, string sFileCurrent)
    {
      bool bRet = false;
      try
      {
        bRet = MostRecentModification(sFileNew) > MostRecentModification(sFileCurrent);
      }
      catch
      {
        // Any failure, such as a missing file, counts as "newer", so callers deciding whether to
        // copy will proceed.
        bRet = true;
      }
      return bRet;
    }
    
    /// <summary>
    /// IsSamePath
    /// </summary>
    /// <param name="spa">string</param>
    /// <param name="spb">string</param>
    /// <returns>bool</returns>
    public static bool IsSamePath(string spa, string spb)
    {
      // Plain case-insensitive text comparison; separators and trailing slashes are not
      // normalised, so "C:\a" and "C:\a\" differ.
      return (string.Compare(spa, spb, true) == 0);
    }

    /// <summary>
    /// IsSubFolder
    /// </summary>
    /// <param name="sBaseFolder">string</param>
    /// <param name="sPath">string</param>
    /// <returns>bool</returns>
    public static bool IsSubFolder(string sBaseFolder, string sPath)
    {
      if (!Path.IsPathRooted(sPath)) return false;
      // Prefix match over the base's length, where the path must end or go on with a separator,
      // so "C:\Data" does not match "C:\Database\x". A base longer than the path compares unequal.
      char[] acSep = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
      string sBase = sBaseFolder.TrimEnd(acSep);
      return (string.Compare(sBase, 0, sPath, 0, sBase.Length, true) == 0) &&
        (sPath.Length == sBase.Length || Array.IndexOf(acSep, sPath[sBase.Length]) >= 0);
    }
    
    /// <summary>
    /// ConvertPath
    /// </summary>
    /// <param name="sSourcePath">string</param>
    /// <param name="sSourceBase">string</param>
    /// <param name="sOutputBase">string</param>
    /// <returns>string</returns>
    public static string ConvertPath(string sSourcePath, string sSourceBase, string sOutputBase)
    {
      // Peels file names off the source until the base is reached, then replays them onto the
      // output base. Example: C:\a\b\c.txt with base C:\a and output D:\x gives D:\x\b\c.txt.
      Stack<string> stk = new Stack<string>();
      string sp = sSourcePath, op = sOutputBase;
      while (!IsSamePath(sp, sSourceBase))
      {
        stk.Push(Path.GetFileName(sp));
        sp = Path.GetDirectoryName(sp);
        // Stops at the root when the base is never met, so every segment below the root is
        // replayed onto the output base.
        if (string.IsNullOrEmpty(sp) || !Path.IsPathRooted(sp)) break;
      }

      while (stk.Count > 0)
      {
        op = Path.Combine(op, stk.Pop());
      }
      return op;
    }
    
    /// <summary>
    /// DirectoryEmpty
    /// </summary>
    /// <param name="sPath">string</param>
    /// <returns>bool</returns>
    public static bool DirectoryEmpty(string sPath)
    {
      // A folder that does not exist counts as empty.
      if (!Directory.Exists(sPath)) return true;
      string[] sa1 = Directory.GetFiles(sPath);
      string[] sa2 = Directory.GetDirectories(sPath);
      return ((sa1.Length == 0) && (sa2.Length == 0));
    }

    /// <summary>
    /// GetDirectoryElements
    /// </summary>
    /// <param name="sPath">string</param>
    /// <param name="bDirs">bool</param>
    /// <returns>List of string</returns>
    public static List<string> GetDirectoryElements(string sPath, bool bDirs)
    {
      List<string> lst = new List<string>();
      try
      {
        if (Directory.Exists(sPath))
        {
          string[] sa = (bDirs) ? Directory.GetDirectories(sPath) : Directory.GetFiles(sPath);
          lst = sa.ToList();
        }
      }
      catch
      {
        // Any access error yields an empty list rather than a partial one.
        lst.Clear();
      }
      return lst;
    }

    public static bool IsDirectoryAccessible(string sPath)
    {
      bool bRet = false;
      try
      {
        if (Directory.Exists(sPath))
        {
          // Listing the subfolders is only a probe for read access; the result is discarded.
          Directory.GetDirectories(sPath);
          bRet = true;
        }
      }
      catch
      {
        bRet = false;
      }
      return bRet;
    }
    
    /// <summary>
    /// SetAttributesNormal
    /// </summary>
    /// <param name="sPath">string</param>
    public static void SetAttributesNormal(string sPath)
    {
      List<string> dirs = GetDirectoryElements(sPath, true);
      List<string> files =GetDirectoryElements(sPath, false);
      // Depth-first: subfolders are handled before the files at this level. Folder attributes
      // themselves are left unchanged.
      dirs.ForEach((d) => {
        SetAttributesNormal(d);
      });
      files.ForEach((f) => {
        SetFileAttributesNormal(f);
      });
    }
    
    /// <summary>
    /// SetFileAttributesNormal
    /// </summary>
    /// <param name="sFile">string</param>
    public static void SetFileAttributesNormal(string sFile)
    {
      FileInfo fi = new FileInfo(sFile);
      fi.Attributes = FileAttributes.Normal;
    }

    /// <summary>
    /// SetDirectoryAttributesNormal
    /// </summary>
    /// <param name="sPath">string</param>
    public static void SetDirectoryAttributesNormal(string sPath)
    {
      DirectoryInfo di = new DirectoryInfo(sPath);
      di.Attributes = FileAttributes.Normal;
    }
    
    /// <summary>
    /// DeleteFile
    /// </summary>
    /// <param name="sFile">string</param>
    public static void DeleteFile(string sFile)
    {
      // Clears read-only and similar flags first so File.Delete does not refuse the file.
      SetFileAttributesNormal(sFile);
      File.Delete(sFile);
    }

    /// <summary>
    /// DeleteDirectory
    /// </summary>
    /// <param name="sPath">string</param>
    public static void DeleteDirectory(string sPath, DeleteDirectoryCallback ddc = null)
    {
      List<string> dirs = GetDirectoryElements(sPath, true);
      List<string> files = GetDirectoryElements(sPath, false);
      
      // Order: files, then each subfolder recursively, then the folder itself. The callback fires
      // with true before and false after each deletion.
      foreach (var f in files)
      {
        if (ddc != null) ddc(true, f);
        DeleteFile(f);
        if (ddc != null) ddc(false, f);
      }
      
      foreach (var d in dirs)
      {
        if (ddc != null) ddc(true, d);
        SetDirectoryAttributesNormal(d);
        DeleteDirectory(d, ddc);
        if (ddc != null) ddc(false, d);
      }

      if (ddc != null) ddc(true, sPath);
      SetDirectoryAttributesNormal(sPath);
      // Recursive, so anything the listings above could not see is removed with the folder as
      // well.
      Directory.Delete(sPath, true);
      if (ddc != null) ddc(false, sPath );
    }
  }
}

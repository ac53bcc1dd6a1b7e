/*
 * Resolves a program name to a file path. A name with a directory part is only made absolute,
 * while a bare name is searched for in the current directory and then in each PATH entry, with the
 * PATHEXT extensions tried when none is given. The search lists are read once into static lists
 * shared by all instances. Each instance keeps its own cache of answers, including misses, and any
 * exception during lookup yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZenraTra.General
{
    public class ExecutableFinder
    {
        public static List<string> PathList
        {
            get;
            protected set;
        }

        public static List<string> Extensions
        {
            get;
            protected set;
        }

        static ExecutableFinder()
        {
            // Split keeps empty entries, so a doubled or trailing separator in PATH yields ""
            // entries; a missing PATH variable makes the static constructor throw.
            IEnumerable<string> ePath = Enumerable.Concat(new string[] { }, Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator));
            PathList = new List<string>(ePath);

            // Only entries starting with '.' are kept, so ".COM;.EXE;" gives [".COM", ".EXE"] and
            // the empty trailing entry is dropped.
            IEnumerable<string> eExt = Enumerable.Concat(new string[] { }, from e in Environment.GetEnvironmentVariable("PATHEXT").Split(';') where e.StartsWith(".") select e);
            Extensions = new List<string>(eExt);
        }

        /// <summary>
        /// Keyed by the exact string passed to Find, compared case-sensitively; null results are
        /// stored too, so a program installed after a miss stays unfound until ClearCache runs or
        /// UseCache is turned off.
        /// </summary>
        protected Dictionary<string, string> dictResolved = new Dictionary<string, string>();
        protected bool bUseCache = true;

        // constructor
        public ExecutableFinder()
        {
        }

        public bool UseCache
        {
            get { return bUseCache; }
            set
            {
                if (bUseCache != value)
                {
                    bUseCache = value;
                    // Turning the cache off empties it, so turning it back on later never serves
                    // older entries.
                    if (!bUseCache)
                    {
                        ClearCache();
                    }
                }
            }
        }

        public void ClearCache()
        {
            dictResolved.Clear();
        }

        //
        // Returns list of places to look for the executable
        public List<string> Paths
        {
            // A new list is built on every call, so a change of current directory between calls is
            // picked up.
            get
            {
                List<string> paths = new List<string>();

                // Always look first in current directory!
                paths.Add(Environment.CurrentDirectory);

                // then look at the PATH
                paths.AddRange(PathList);

                return paths;
            }
        }

        public string Find(string sfn)
        {
            string sfnResult = null;

            try
            {
                if (this.UseCache && dictResolved.ContainsKey(sfn))
                {
                    sfnResult = dictResolved[sfn];
                }
                else
                {
                    var sPath = Path.GetDirectoryName(sfn);
                    var sExtension = Path.GetExtension(sfn);
                    // A name with a directory part, such as "..\x.exe", is made absolute against
                    // the current directory; whether the file exists is not checked.
                    if (!string.IsNullOrEmpty(sPath))
                    {
                        // need to strip off relative junk, if any
                        sfnResult = Path.GetFullPath(sfn);
                    }
                    else
                    {
                        var lPath = this.Paths;


                        // Path.GetExtension decides this branch: a bare "git" tries every
                        // extension, while "tool.v2" counts as having an extension and is looked
                        // up only as written.
                        if (string.IsNullOrEmpty(sExtension)) // no type arg given
                        {
                            // combine paths with extensions
                            IEnumerable<string> rPathExt = from path in lPath from extension in Extensions select Path.Combine(path, sfn + extension);
                            // All extensions are tried in one directory before the next; with
                            // ".COM;.EXE" the order is cwd\git.COM, cwd\git.EXE, then the first
                            // PATH entry. The bare name itself is not tried.
                            sfnResult = rPathExt.FirstOrDefault(PathAndFileExist);
                        }
                        else // type was given
                        {
                            // combine paths with sfn
                            IEnumerable<string> rPath = from p in lPath select Path.Combine(p, sfn);
                            sfnResult = rPath.FirstOrDefault(PathAndFileExist);
                        }
                    }

                    if (UseCache)
                    {
                        dictResolved[sfn] = sfnResult;
                    }
                }
            }
            catch
            {
                sfnResult = null;
            }

            return sfnResult;
        }

        protected bool PathAndFileExist(string sfn)
        {
            bool bRc;
            string sPath = Path.GetDirectoryName(sfn);

            // An empty PATH entry combines to a bare file name with an empty directory part, which
            // Directory.Exists rejects, so such entries are skipped.
            if (!Directory.Exists(sPath))
            {
                bRc = false;
            }
            else
            {
                bRc = File.Exists(sfn);
            }

            return bRc;
        }
    }
}

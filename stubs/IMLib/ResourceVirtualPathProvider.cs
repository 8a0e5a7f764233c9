// Stand-in for IM.Lib.Configuration.Web.VirtualProvider, which can't be had: serves the files
// embedded in the added assemblies (the settings editor's pages) under ~/Configuration/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace IM.Lib.Configuration.Web.VirtualProvider
{
    public class ResourceVirtualPathProvider : VirtualPathProvider
    {
        private readonly List<Assembly> _assemblies = new List<Assembly>();

        public void Add(Assembly assembly) => _assemblies.Add(assembly);

        public override bool FileExists(string virtualPath) => Find(virtualPath) != null || Previous.FileExists(virtualPath);

        public override VirtualFile GetFile(string virtualPath)
        {
            var found = Find(virtualPath);
            return found != null ? new ResourceFile(virtualPath, found.Item1, found.Item2) : Previous.GetFile(virtualPath);
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart) =>
            Find(virtualPath) != null ? null : Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);

        private Tuple<Assembly, string> Find(string virtualPath)
        {
            string path = VirtualPathUtility.ToAppRelative(virtualPath);
            if (!path.StartsWith("~/Configuration/", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string name = path.Substring("~/Configuration/".Length);
            return _assemblies.SelectMany(a => a.GetManifestResourceNames().Select(n => Tuple.Create(a, n)))
                .FirstOrDefault(r => string.Equals(r.Item2, name, StringComparison.OrdinalIgnoreCase));
        }

        private class ResourceFile : VirtualFile
        {
            private readonly Assembly _assembly;
            private readonly string _name;

            public ResourceFile(string virtualPath, Assembly assembly, string name) : base(virtualPath)
            {
                _assembly = assembly;
                _name = name;
            }

            public override Stream Open() => _assembly.GetManifestResourceStream(_name);
        }
    }
}

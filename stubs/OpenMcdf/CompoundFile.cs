// Stand-in for the OpenMcdf 2.x API that RevitVersion.cs is written against (only 3.x is served):
// just the members RevitVersion calls, handing the reading on to the OpenMcdf 3.3.0 package.
using System;
using System.Collections.Generic;
using System.IO;

namespace OpenMcdf
{
    public enum CFSUpdateMode { ReadOnly }

    public enum CFSConfiguration { LeaveOpen }

    public class CFItem
    {
        public virtual bool IsStream { get { return false; } }
    }

    public class CFStream : CFItem
    {
        private readonly Storage parent;
        private readonly string name;

        internal CFStream(Storage parent, string name)
        {
            this.parent = parent;
            this.name = name;
        }

        public override bool IsStream { get { return true; } }

        public byte[] GetData()
        {
            using (CfbStream stream = parent.OpenStream(name))
            using (MemoryStream data = new MemoryStream())
            {
                stream.CopyTo(data);
                return data.ToArray();
            }
        }
    }

    public class CompoundFile : IDisposable
    {
        private readonly RootStorage root;

        /// <summary>Throws when the stream holds no compound file; the stream stays open.</summary>
        public CompoundFile(Stream stream, CFSUpdateMode updateMode, CFSConfiguration configuration)
        {
            root = RootStorage.Open(stream, StorageModeFlags.LeaveOpen);
        }

        /// <summary>The entries of that name at any depth.</summary>
        public IList<CFItem> GetAllNamedEntries(string name)
        {
            List<CFItem> found = new List<CFItem>();
            Collect(root, name, found);
            return found;
        }

        private static void Collect(Storage storage, string name, List<CFItem> found)
        {
            foreach (EntryInfo entry in storage.EnumerateEntries())
            {
                if (entry.Type == EntryType.Stream)
                {
                    if (entry.Name == name) found.Add(new CFStream(storage, entry.Name));
                    continue;
                }
                if (entry.Name == name) found.Add(new CFItem());
                Collect(storage.OpenStorage(entry.Name), name, found);
            }
        }

        public void Close()
        {
            root.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

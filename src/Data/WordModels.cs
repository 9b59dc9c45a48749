/*
 * Declares four plain record types with public fields and no behavior: items, keyed labels, file
 * chunks with checksums, and audit entries that carry a pair of ids.
 */
using System;

namespace App.Data
{
    public class ItemRecord
    {
        public long Id;

        public string Title;

        public string Description;
    }

    public class LabelEntry
    {
        public long Key;

        public string Label;
    }

    public class FileChunk
    {
        public long Offset;

        public long Length;

        public long Checksum;

        public string Source;

        public DateTime CreatedAt;
    }

    public class AuditRecord
    {
        /// <summary>
        /// Nothing links FirstId to LastId, so either one may be the larger.
        /// </summary>
        public long FirstId;

        public long LastId;

        public string Name;

        public string Path;

        public string Owner;

        public string Status;

        public string Note;

        public DateTime UpdatedAt;
    }
}

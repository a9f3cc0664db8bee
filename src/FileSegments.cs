/*
 * Tracks which byte ranges of a file are present as a list of inclusive Start-End ranges, written
 * as text like (1-20,21-489). AddSegment and AddSegments insert ranges and call CheckJoin, which
 * merges ranges that overlap or touch; MakeHole cuts ranges out, splitting one when the cut lies
 * inside it. GetHoles and GetFirstHole report the missing ranges below a given length. BytesLoaded
 * caches the total length, and each change marks the cache stale by setting it to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TurboCharger
{
    /// <summary>
    /// One inclusive byte range; an End of -1 marks an empty or unparsed range.
    /// </summary>
    public class FileSegment
    {
        public long Start;
        public long End;
        public FileSegment(long start, long end)
        {
            Start = start;
            End = end;
        }
        /// <summary>
        /// Splits text such as 21-489 at the first dash; text with no dash gives Start and End of
        /// -1, which ToString renders as empty text and Length counts as zero.
        /// </summary>
        public FileSegment(string segment)
        {
            int comma = segment.IndexOf("-");
            if (comma < 0)
            {
                Start = -1;
                End = -1;
                return;
            }
            Start = Convert.ToInt64(segment.Substring(0, comma));
            End = Convert.ToInt64(segment.Remove(0, comma + 1));
        }
        public override string ToString()
        {
            if (End == -1) return "";
            return string.Format("{0}-{1}",
                Start,
                End);
        }
        public long Length
        {
            get
            {
                if (End == -1) return 0;
                // Both ends count, so 21-489 holds 469 bytes.
                return (End - Start + 1);
            }
        }
    }
    public class FileSegments
    {
        private List<FileSegment> Segments = new List<FileSegment>();
        private long bytesLoaded = -1;

        /// <summary>
        /// with bytesLoaded = -1 it should be updated
        /// </summary>
        public long BytesLoaded
        {
            get
            {
                // Recounted only after a change reset the cache; for example (1-20,21-489) gives
                // 20 + 469 = 489.
                if (bytesLoaded < 0)
                {
                    bytesLoaded = 0;
                    foreach (FileSegment fs in Segments)
                    {
                        bytesLoaded += fs.Length;
                    }
                }
                return bytesLoaded;
            }
        }

        // ====  stream  =====
        // (1-20,21-489)
        public FileSegments()
        {

        }
        /// <summary>
        /// Takes the text between the first ( and the last ), splits it at commas and skips empty
        /// entries. Parsed ranges are added as given, without CheckJoin, so touching or overlapping
        /// ranges in the text stay separate. Null text, or text without both brackets, leaves the
        /// list empty.
        /// </summary>
        public FileSegments(string stream)
        {
            if (stream == null) return;
            int leftBracket = stream.IndexOf("(");
            int rightBracket = stream.LastIndexOf(")");
            if (leftBracket < 0 || rightBracket < 0) return;
            stream = stream.Substring(leftBracket + 1, rightBracket - leftBracket - 1);
            string[] list = stream.Split(',');
            foreach (string element in list)
            {
                if (element != null && element != "")
                {
                    FileSegment fs = new FileSegment(element);
                    Segments.Add(fs);
                }
            }
        }


        // ==== Instance Methods ====

        public override string ToString()
        {
            string info;
            info = string.Format("{0} bytes ({1})",
                BytesLoaded, SegmentList());
            return info;
        }
        /// <summary>
        /// Joins the ranges with commas in list order, which is not sorted by Start; an empty list
        /// gives an empty string.
        /// </summary>
        public string SegmentList()
        {
            // (1-20,21-489)
            string MapIndex = "";
            foreach (FileSegment fs in Segments)
            {
                MapIndex += fs.ToString() + ",";
            }
            if (MapIndex != "")
                MapIndex = MapIndex.Substring(0, MapIndex.Length - 1);
            return MapIndex;
        }

        public void AddSegments(FileSegments item)
        {
            foreach (FileSegment segment in item.Segments)
            {
                AddSegment(segment.Start, segment.End);
            }
        }

        /// <summary>
        /// Reversed ranges are ignored. The first stored range that contains the new one, or that
        /// it overlaps or touches, is stretched, and CheckJoin merges whatever else it now reaches.
        /// Example: with 0-9, adding 10-19 passes the second test since 9 + 1 &gt;= 10, giving
        /// 0-19.
        /// </summary>
        public void AddSegment(long Start, long End)
        {
            if (Start > End) return;
            foreach (FileSegment segment in Segments)
            {
                if (segment.Start <= Start && segment.End >= End)
                {
                    // segment already contained
                    return;
                }
                if (segment.Start <= Start && segment.End + 1 >= Start)
                {
                    segment.End = End;
                    bytesLoaded = -1;
                    CheckJoin(segment);
                    return;
                }
                // Here the stored range begins after Start and reaches End + 1 or beyond, so only
                // its Start moves back.
                if (segment.End >= End && segment.Start <= End + 1)
                {
                    segment.Start = Start;
                    bytesLoaded = -1;
                    CheckJoin(segment);
                    return;
                }
            }

            //================  new segment created  =====================

            FileSegment fs = new FileSegment(Start, End);
            Segments.Add(fs);
            bytesLoaded = -1;
            // A new range may cover existing segments, which are merged into it.
            CheckJoin(fs);
        }

        /// <summary>
        /// True only when a single stored range contains the whole span; a span crossing two
        /// separate ranges, as the string constructor can leave, gives false.
        /// </summary>
        public bool CoverSegment(long Start, long End)
        {
            foreach (FileSegment segment in Segments)
            {
                if (segment.Start <= Start && segment.End >= End)
                {
                    return true;
                }
            }
            return false;
        }


        // Holes are segments that shoud be downloaded

        public void Clear()
        {
            Segments.Clear();
            // An empty list makes the cached total exactly zero, so no recount is needed.
            bytesLoaded = 0;
        }
        /// <summary>
        /// Starts with the whole file, 0 to maxLength - 1, as one hole and cuts every stored range
        /// out of it. Example: with 0-9 and 20-29 and maxLength 50, the cuts leave 10-19,30-49.
        /// </summary>
        public string GetHoles(long maxLength)
        {
            FileSegments holes = new FileSegments();
            holes.AddSegment(0, maxLength - 1);
            foreach (FileSegment segment in Segments)
            {
                holes.MakeHole(segment);
            }
            return holes.SegmentList();
        }
        /// <summary>
        /// Moves start past each range covering it, rescanning after every jump since ranges are
        /// unsorted, then ends the hole just before the nearest range starting after it. Example:
        /// 0-9 and 20-29 with MaxLength 50 give 10-19. Returns null when everything below MaxLength
        /// is covered.
        /// </summary>
        public FileSegment GetFirstHole(long MaxLength)
        {
            if (Segments.Count == 0)
            {
                return new FileSegment(0, MaxLength - 1);
            }

            long start = 0;
            bool restart = true;
            while (restart == true)
            {
                restart = false;
                foreach (FileSegment segment in Segments)
                {
                    if (segment.Start <= start && segment.End >= start)
                    {
                        start = segment.End + 1;
                        restart = true;
                        break;
                    }
                }
            }

            // hole is outside of allowed region
            if (start >= MaxLength)
            {
                return null;
            }

            long end = MaxLength - 1;
            foreach (FileSegment segment in Segments)
            {
                if (segment.Start > start && segment.Start <= end)
                {
                    end = segment.Start - 1;
                }
            }

            return new FileSegment(start, end);
        }
        /// <summary>
        /// Accepts the comma-separated form without brackets that SegmentList and GetHoles return.
        /// </summary>
        public void MakeHoles(string holes)
        {
            foreach (string s in holes.Split(','))
            {
                FileSegment hole = new FileSegment(s);
                if (hole != null)
                {
                    MakeHole(hole.Start, hole.End);
                }
            }
        }
        public void MakeHole(FileSegment fs)
        {
            MakeHole(fs.Start, fs.End);
        }
        /// <summary>
        /// A pass that adds or removes a range restarts through recursion with the same hole,
        /// because the foreach can't go on over a changed list; it ends when a pass makes no such
        /// change. Ranges inside the hole are removed, ranges crossing an edge are trimmed, and a
        /// range enclosing the hole is split in two.
        /// </summary>
        public void MakeHole(long start, long end)
        {
            foreach (FileSegment segment in Segments)
            {
                if (segment.Start >= start && segment.End <= end)
                {
                    // segment contained in hole, delete segment
                    Segments.Remove(segment);
                    MakeHole(start, end);
                    return;
                }
                if (segment.End >= start && segment.End <= end)
                {
                    segment.End = start - 1;
                }
                if (segment.Start >= start && segment.Start <= end)
                {
                    segment.Start = end + 1;
                }
                // Drops ranges that trimming left empty, and any with a negative End such as an
                // unparsed range.
                if (segment.Start > segment.End || segment.End < 0)
                {
                    Segments.Remove(segment);
                    MakeHole(start, end);
                    return;
                }
                // Example: cutting 20-29 from 10-49 adds 30-49 and shortens the original to 10-19.
                if (segment.Start < start && segment.End > end)
                {
                    FileSegment fs = new FileSegment(
                        end + 1,
                        segment.End);
                    Segments.Add(fs);
                    segment.End = start - 1;
                    MakeHole(start, end);
                    return;
                }
            }
            bytesLoaded = -1;
        }

        // joins segment with other segments which already exist in list
        private void CheckJoin(FileSegment segment)
        {
            // Works on a copy because matches are removed from Segments; after any merge it
            // recurses on the surviving range and returns, so that range is checked again against
            // all others until nothing more overlaps or touches it.
            FileSegment[] current = Segments.ToArray();
            foreach (FileSegment seg in current)
            {
                if ((object)seg != (object)segment)
                {
                    if (seg.Start <= segment.Start && seg.End >= segment.End)
                    {
                        // segment contained, delete this
                        Segments.Remove(segment);
                        CheckJoin(seg);
                        return;
                    }
                    if (segment.Start <= seg.Start && segment.End >= seg.End)
                    {
                        // segment overwrites, delete seg
                        Segments.Remove(seg);
                        CheckJoin(segment);
                        return;
                    }
                    if ((seg.End + 1) == segment.Start)
                    {
                        // directly connected
                        seg.End = segment.End;
                        Segments.Remove(segment);
                        CheckJoin(seg);
                        return;
                    }
                    if (seg.Start == (segment.End + 1))
                    {
                        // directly connected
                        seg.Start = segment.Start;
                        Segments.Remove(segment);
                        CheckJoin(seg);
                        return;
                    }
                    // ------ overlaps -------
                    if (seg.Start <= segment.Start &&
                        seg.End >= segment.Start &&
                        seg.End < segment.End)
                    {
                        seg.End = segment.End;
                        Segments.Remove(segment);
                        CheckJoin(seg);
                        return;
                    }
                    if (seg.Start <= segment.End &&
                        seg.End >= segment.End &&
                        seg.Start > segment.Start)
                    {
                        seg.Start = segment.Start;
                        Segments.Remove(segment);
                        CheckJoin(seg);
                        return;
                    }
                }
            }
            // Reached by the last call of a merge chain, the one that found nothing more to join.
            bytesLoaded = -1;
        }
    }
}

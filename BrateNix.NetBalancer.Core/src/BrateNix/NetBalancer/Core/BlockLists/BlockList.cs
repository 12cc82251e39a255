/*
 * Holds one IPv4 block list, whose ranges are stored as a flat byte array of 8-byte entries sorted
 * by start, and answers whether an address falls inside any of them. LoadRanges either reads a
 * local text file or downloads a URI. LoadRangesFromUri tries the download as a zip archive, then
 * as gzip, then as plain text. Every path ends in ParseRangesFile, which builds the sorted array
 * that Contains searches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ionic.Zip;
using Ionic.Zlib;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Utils;

namespace BrateNix.NetBalancer.Core.BlockLists
{
    [Serializable, DebuggerDisplay("Name = {Name}")]
    public class BlockList
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool AutoUpdate { get; set; }

        /// <summary>
        /// Each range takes 8 bytes: the start address's 4 bytes in network order, then the end's.
        /// Entries are ordered by start, and the constructor starts the array empty.
        /// </summary>
        public byte[] Ranges { get; set; }

        public DateTime? LastUpdated { get; set; }

        public string UrlFileName { get; set; }

        public BlockList()
        {
            Id = MongoGuidGenerator.GenerateNewID();
            Ranges = new byte[0];
        }

        public bool Contains(IPAddress address)
        {
            try
            {
                // Non-IPv4 addresses never match, and any failure in the search is reported and
                // treated as no match.
                if (address.AddressFamily != AddressFamily.InterNetwork)
                {
                    return false;
                }
                return ContainsInRange(Ranges, 0, Ranges.Length / 8 - 1, address.GetAddressBytes());
            }
            catch (Exception ex)
            {
                ex.Report();
                return false;
            }
        }

        /// <summary>
        /// Narrows the index window [low, high] to at most three ranges and tests each; a range
        /// matches when its start is at or below the address and its end is at or above it. The
        /// middle index rounds up and itself becomes the new bound, so the range whose start lies
        /// just below the address stays in the window. Example: with low 0 and high 9, middle is 5;
        /// if range 5 starts above the address, high becomes 5, then middle is 3, and so on until
        /// the span is two or less.
        /// </summary>
        static bool ContainsInRange(byte[] ranges, int low, int high, byte[] address)
        {
            while (true)
            {
                if (low == high)
                {
                    bool afterStart = CompareAt(ranges, low * 8, address) <= 0;
                    bool beforeEnd = CompareAt(ranges, low * 8 + 4, address) >= 0;
                    return afterStart && beforeEnd;
                }
                if (high - low == 1)
                {
                    return ContainsInRange(ranges, low, low, address) || ContainsInRange(ranges, low + 1, low + 1, address);
                }
                if (high - low == 2)
                {
                    return ContainsInRange(ranges, low, low, address) || ContainsInRange(ranges, low + 1, low + 1, address) || ContainsInRange(ranges, low + 2, low + 2, address);
                }
                int middle = low + (high - low) / 2 + 1;
                if (CompareAt(ranges, middle * 8, address) > 0)
                {
                    high = middle;
                }
                else
                {
                    low = middle;
                }
            }
        }

        /// <summary>
        /// Compares the 4 stored bytes at the offset from the most significant byte down, returning
        /// 1, -1 or 0 as the stored address is above, below or equal to the given one.
        /// </summary>
        static int CompareAt(byte[] ranges, int offset, byte[] address)
        {
            for (int i = 0; i < 4; i++)
            {
                if (ranges[offset + i] > address[i])
                {
                    return 1;
                }
                if (ranges[offset + i] < address[i])
                {
                    return -1;
                }
            }
            return 0;
        }

        public override string ToString()
        {
            return Name;
        }

        public static byte[] LoadRangesFromUri(Uri uri)
        {
            // Each call uses a fresh folder under the temp path, so extractions from different
            // calls do not mix.
            string extractDir = Path.GetTempPath() + Guid.NewGuid();
            Directory.CreateDirectory(extractDir);
            var downloadedFile = Path.GetTempFileName();
            byte[] result;
            using (var client = new WebClient())
            {
                client.DownloadFile(uri, downloadedFile);
            }
            try
            {
                using (var zip = new ZipFile(downloadedFile))
                {
                    // The trailing separator keeps the prefix test below from matching a sibling
                    // folder whose name merely begins with the same text.
                    string baseDir = Path.GetFullPath(extractDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    foreach (ZipEntry entry in zip)
                    {
                        string target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
                        // Entries whose path resolves outside the extraction folder, for example
                        // through ../ segments, are skipped.
                        if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        entry.Extract(baseDir, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                // Only the first extracted file is parsed. A download that is not a zip, an
                // archive with no files, or a parse error all fall through to the gzip attempt.
                result = ParseRangesFile(Directory.GetFiles(extractDir, "*.*").First());
            }
            catch (Exception)
            {
                try
                {
                    // Second try: treat the download as gzip and decompress it in 1 KB chunks into
                    // another temp file.
                    var unpackedFile = Path.GetTempFileName();
                    using (var input = new FileStream(downloadedFile, FileMode.Open))
                    {
                        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                        {
                            using (var output = new FileStream(unpackedFile, FileMode.OpenOrCreate))
                            {
                                var buffer = new byte[1024];
                                int read;
                                while ((read = gzip.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    output.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                    result = ParseRangesFile(unpackedFile);
                }
                catch (Exception)
                {
                    // Last try: parse the download as plain text; errors here propagate to the
                    // caller.
                    result = ParseRangesFile(downloadedFile);
                }
            }
            return result;
        }

        public static byte[] LoadRanges(string urlFileName)
        {
            // Uri.IsFile is true for local paths and file URIs, and other sources are downloaded.
            // A string that cannot form a Uri throws here.
            if (IsFile(urlFileName))
            {
                FileInfo file = new FileInfo(urlFileName);
                if (file.Exists)
                {
                    return ParseRangesFile(file.FullName);
                }
                throw new FileNotFoundException(string.Format("The file '{0}' was not found.", urlFileName));
            }
            return LoadRangesFromUri(new Uri(urlFileName));
        }

        static bool IsFile(string urlFileName)
        {
            return new Uri(urlFileName).IsFile;
        }

        static byte[] ParseRangesFile(string path)
        {
            using (var reader = File.OpenText(path))
            {
                var comparer = new IPAddressComparer();
                IPAddress previousStart = null;
                bool needsSorting = false;
                List<Tuple<IPAddress, IPAddress>> ranges = new List<Tuple<IPAddress, IPAddress>>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
                    {
                        string[] parts = line.Substring(line.LastIndexOf(':') + 1, line.Length - line.LastIndexOf(':') - 1).Split(new[]
				        {
					        '-'
				        });
                        var start = IPAddress.Parse(parts[0]);
                        var end = IPAddress.Parse(parts[1]);
                        if (start.AddressFamily == AddressFamily.InterNetwork && end.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (comparer.Compare(start, end) == 1)
                            {
                                var swap = start;
                                start = end;
                                end = swap;
                            }
                            // Sorting is skipped when the starts already arrive in ascending
                            // order; a single start lower than its predecessor switches it on for
                            // the whole list.
                            if (!needsSorting && previousStart != null && comparer.Compare(previousStart, start) == 1)
                            {
                                needsSorting = true;
                            }
                            previousStart = start;
                            ranges.Add(Tuple.Create(start, end));
                        }
                    }
                }
                IEnumerable<Tuple<IPAddress, IPAddress>> ordered = ranges;
                if (needsSorting)
                {
                    ordered = ranges.OrderBy(range => range.Item1, comparer);
                }
                // Sized at 8 bytes per kept range, the layout that Contains and BlockListManager's
                // range count expect.
                byte[] result = new byte[ranges.Count * 8];
                int index = 0;
                foreach (Tuple<IPAddress, IPAddress> range in ordered)
                {
                    Array.Copy(range.Item1.GetAddressBytes(), 0, result, index * 8, 4);
                    Array.Copy(range.Item2.GetAddressBytes(), 0, result, index * 8 + 4, 4);
                    index++;
                }
                return result;
            }
        }

        /// <summary>
        /// Orders IPv4 addresses byte by byte from the most significant byte, comparing only the
        /// first 4 bytes.
        /// </summary>
        class IPAddressComparer : IComparer<IPAddress>
        {
            public int Compare(IPAddress x, IPAddress y)
            {
                byte[] first = x.GetAddressBytes();
                byte[] second = y.GetAddressBytes();
                for (int i = 0; i < 4; i++)
                {
                    if (first[i] > second[i])
                    {
                        return 1;
                    }
                    if (first[i] < second[i])
                    {
                        return -1;
                    }
                }
                return 0;
            }
        }
    }
}

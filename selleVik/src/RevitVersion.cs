/*
 * Reads a year-like version starting with "20" from a Revit file. It first opens the file as an
 * OLE compound file and decodes a header stream chosen by file extension. If opening or parsing
 * throws, it falls back to scanning the raw bytes as UTF-16 text with GetVersion(FileStream),
 * using the same still-open stream. Both overloads return the digits or string.Empty.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using System.Text.RegularExpressions;
using OpenMcdf;

namespace selleVik
{
    public class RevitVersion
    {
        // 2013以前版本用BasicFileInfo信息头
        const string BasicFileInfo = "BasicFileInfo";

        // 2014以后版本更改为PartAtom信息头
        const string PartAtom = "PartAtom";

        // 或 2013以前版本用BasicFileInfo信息头
        const string BasicFileInfoVersion = @"(Autodesk Revit 20[\d]{2})|(20[\d]{2})";

        // 2014以后版本更改为PartAtom信息头，且用此匹配pattern
        const string PartAtomVersion = @"<A:product-version>20[\d]{2}</A:product-version>";

        //Version: Autodesk Revit Structure 2015
        const string MatchVersion = @"((?<=Autodesk Revit )20\d{2})|((?<=Format: )20\d{2})";

        /// <summary>
        /// 通过文件路径识别Revit文件版本
        /// </summary>
        /// <param name="filePath">Revit所有家族文件的完整路径，包括文件名后缀</param>
        /// <returns>返回版本信息，未匹配则为string.Empty</returns>
        public static string GetVersion(string filePath)
        {
            string version = string.Empty;
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    // LeaveOpen keeps fs usable after the compound file is closed, and both catch
                    // blocks rely on that to rescan the stream.
                    using (CompoundFile sCompFile = new CompoundFile(fs, CFSUpdateMode.ReadOnly, CFSConfiguration.LeaveOpen))
                    {
                        try
                        {
                            string extension = Path.GetExtension(filePath).ToLowerInvariant();//后缀
                            string headTitle = "";//匹配信息头
                            string matchPattern = "";//匹配Pattern
                            bool isRf = false;  //表示族文件
                            // For any other extension, headTitle and matchPattern stay empty.
                            switch (extension)
                            {
                                case ".rfa":
                                case ".rft":
                                    headTitle = PartAtom;
                                    matchPattern = PartAtomVersion;
                                    isRf = true;
                                    break;
                                case ".rvt":
                                case ".rte":
                                    headTitle = BasicFileInfo;
                                    matchPattern = BasicFileInfoVersion;
                                    break;
                            }
                            CFItem item = sCompFile.GetAllNamedEntries(headTitle).FirstOrDefault();
                            // Only a stream entry has data to decode; a missing or storage entry
                            // leaves version empty with no fallback.
                            if (item != null && item.IsStream)
                            {
                                byte[] bData = (item as CFStream).GetData();
                                // Family headers are decoded as UTF-8, and project and template
                                // headers as UTF-16 little-endian.
                                string text = isRf ? Encoding.UTF8.GetString(bData) : Encoding.Unicode.GetString(bData);
                                Regex regex = new Regex(matchPattern);
                                Match match = regex.Match(text);
                                if (match.Success)
                                {
                                    // Keeps only the first run of digits, so
                                    // "<A:product-version>2015</A:product-version>" yields "2015".
                                    version = (Regex.Match(match.Value, @"\d+")).ToString();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            version = GetVersion(fs);
                        }
                        finally
                        {
                            sCompFile.Close();
                        }
                    }
                }
                catch
                {
                    // Reached when opening the compound file itself throws.
                    version = GetVersion(fs);
                }
                fs.Close();
                fs.Dispose();
            }
            return version;
        }


        /// <summary>
        /// 通过流识别Revit文件版本
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <returns>返回版本信息，未匹配则为string.Empty</returns>
        public static string GetVersion(FileStream fs)
        {
            string version = string.Empty;
            Encoding encoding = Encoding.Unicode;
            // Makes 20 full passes over the file, each starting one byte later. Odd starting
            // offsets line up UTF-16 decoding with text that begins on an odd byte. Shifted chunk
            // boundaries may also catch text that a previous pass split across two 2000-byte
            // reads.
            for (int i = 0; i < 20; i++)
            {
                // read  Data
                byte[] buffer = new byte[2000];
                fs.Seek(i, SeekOrigin.Begin);
                while (fs.Read(buffer, 0, buffer.Length) != 0)
                {
                    string text = encoding.GetString(buffer);
                    // The lookbehinds leave only the year in the match, so text "Format: 2019"
                    // yields "2019".
                    Regex regex = new Regex(MatchVersion);
                    Match match = regex.Match(text);
                    if (match.Success)
                    {
                        version = match.ToString();
                        return version;
                    }
                }
            }
            // Empty when no pass found a match.
            return version;
        }
    }
}

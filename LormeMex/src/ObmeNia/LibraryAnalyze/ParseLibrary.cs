/*
 * Reads an iTunes library (.itl) file into a Library object and can write new tracks back into it.
 * parse(FileInfo) opens the file and turns every failure into a null result. parse(BinaryReader)
 * lets Hdfm decode the outer header. drain then walks the decoded fileData chunk by chunk: htim,
 * haim and hpim chunks open a new track, podcast with artwork, or playlist, and the hohm and hptm
 * chunks after them fill in that current object. drain also records each chunk's offset, type and
 * key in diagnostics. WriteData(List<Track>, iTunesType) relies on an earlier parse: it uses those
 * offsets to cut fileData into parts, inserts htim and hptm blocks built by WriteHtim and
 * WriteHptm, patches the counts that change, writes the result through hdr.write to a temp file
 * and copies that over the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ObmeNia.Entity;
using System.Runtime.InteropServices;
using ObmeNia.Diagnostics;
namespace ObmeNia.LibraryAnalyze
{
    /// <summary>
    /// 分析iTunesl类库
    /// </summary>
    public class ParseLibrary
    {
        #region "字段"
        /// <summary>
        /// Holds one InputRange per chunk that drain visits, in stream order, with the offset where
        /// the chunk begins, its type, its header length and optional Key, More or Details text.
        /// The offsets are positions within hdr.fileData. WriteData searches this list by Type and
        /// Key to find where to split that data and which words to patch.
        /// </summary>
        List<InputRange> diagnostics = new List<InputRange>();
        /// <summary>
        /// 保存iTunes的播放信息
        /// </summary>
        List<Playlist> playlists = new List<Playlist>();
        /// <summary>
        /// 保存iTunes中的Podcast类信息
        /// </summary>
        List<Podcast> podcasts = new List<Podcast>();
        /// <summary>
        /// 保存iTunes中插图的信息
        /// </summary>
        List<Artwork> resourcesWithArtwork = new List<Artwork>();
        /// <summary>
        /// 保存iTunes中Track类中的扩展信息
        /// </summary>
        List<Track> tracks = new List<Track>();
        /// <summary>
        /// Set by parse(FileInfo): false after a parse that completes, true when any exception ends
        /// it; read through IsItlDamage.
        /// </summary>
        private Boolean _isItlDamage;
        /// <summary>
        /// hohm chunks carry no reference to their owner and are attached to whatever object was
        /// opened just before them. That is why the last artwork, playlist and track are kept here.
        /// readHaim sets currentArtwork and also makes a new Podcast the currentTrack.
        /// </summary>
        private Artwork currentArtwork;
        /// <summary>
        /// Set by readHpim; the hohm subtypes 100 to 103 and every hptm item attach to it until the
        /// next hpim.
        /// </summary>
        private Playlist currentPlaylist;
        /// <summary>
        /// Set by readHtim and readHaim; the track-level hohm subtypes write into it.
        /// </summary>
        private Track currentTrack;
        private static byte[] BLANK_ID = new byte[8];
        /// <summary>
        /// Receives the text that drain returns for the bytes after the end marker and is handed to
        /// Library. Being static, it is shared by every ParseLibrary instance and overwritten by
        /// each parse.
        /// </summary>
        private static String path = "";
        /// <summary>
        /// The library file given to parse(FileInfo). WriteData reparses it when lib is null and
        /// takes its full name as the destination. It then replaces this field with the FileInfo of
        /// the temporary copy it writes.
        /// </summary>
        private System.IO.FileInfo file;
        #endregion

        #region "属性"
        /// <summary>
        /// 对iTunes库进行分析
        /// </summary>
        public Library lib = null;
        #endregion
        /// <summary>
        /// 分析iTunesLibrary.itl类库
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="totalLength"></param>
        /// <param name="hdr"></param>
        /// <returns></returns>
        public String drain(BinaryReader reader, int totalLength, Hdfm hdr)
        {
            // Each chunk's consumed size is subtracted from remaining. The loop only stops when
            // readHdsm reports the end marker, so remaining is checked once, after the loop.
            int remaining = totalLength;
            var keepGoing = true;
            while (keepGoing)
            {
                // The range is recorded before the header is read, so its Origin is the offset of
                // the chunk's type word. It stays in diagnostics even when handling the chunk
                // later throws.
                var hunk = new InputRange(reader.BaseStream.Position);
                diagnostics.Add(hunk);
                // Counts the bytes of this chunk that are treated as consumed. Most branches set
                // it to the full chunk size; it is subtracted from remaining at the end of the
                // iteration.
                int currentPosition = 0;
                // The first word names the chunk; it is read as an integer honouring
                // hdr.isMustReverse and turned by Util.toString into the four-character type
                // compared below.
                String type = Util.toString(Util.ToInt32(reader.ReadBytes(4), 0, hdr.isMustReverse));
                currentPosition += 4;

                // The second word is the length of the chunk's own header, which for hohm, htim
                // and hdsm chunks is not the size of the whole chunk.
                int length = Util.ToInt32(reader.ReadBytes(4), 0, hdr.isMustReverse);
                currentPosition += 4;

                hunk.Length = length;
                hunk.Type = type;

                int nextPosition = 0;

                // A hohm chunk carries one field for the object opened most recently. Its 16-byte
                // header holds type, header length, total size and subtype, and the field data
                // fills the rest up to the total size.
                if (type.Equals("hohm"))
                {
                    // Total size of this hohm counted from its first byte. Each handled case sets
                    // currentPosition to it, so the whole chunk is subtracted from remaining.
                    nextPosition = Util.ToInt32(reader.ReadBytes(4), 0, hdr.isMustReverse);
                    currentPosition += 4;

                    // The subtype decides which field the data belongs to and how that data is
                    // laid out.
                    int more = Util.ToInt32(reader.ReadBytes(4), 0, hdr.isMustReverse);
                    currentPosition += 4;

                    hunk.More = more;

                    switch ((long)more)
                    {

                        // Subtype 1 is not supported; the IOException reaches parse(FileInfo),
                        // which marks the library as damaged.
                        case 1:
                            BriviTec.SysLog.LogMessager.Write("Looks complicated...", BriviTec.SysLog.LogMessager.LogMessageType.Error);
                            throw new IOException("Looks complicated...");

                        case 2:
                            // readGenericHohm consumes 24 bytes of string header plus the string.
                            // A 10-byte string therefore fills a chunk of 16 + 24 + 10 = 50 bytes,
                            // the same total that WriteHOHM writes back for it.
                            String name = readGenericHohm(reader, hdr.isMustReverse);
                            // A name, like the fields of cases 3 to 13, must come after an htim or
                            // haim; a hohm before any track ends parsing with an exception.
                            if (currentTrack == null)
                            {
                                BriviTec.SysLog.LogMessager.Write("Track name with no track defined", BriviTec.SysLog.LogMessager.LogMessageType.Error);
                                throw new Exception("Track name with no track defined");
                            }
                            currentTrack.Name = name;
                            currentPosition = nextPosition;
                            break;

                        case 3:
                            String album = readGenericHohm(reader, hdr.isMustReverse);
                            if (currentTrack == null)
                            {
                                BriviTec.SysLog.LogMessager.Write("Album name with no track defined", BriviTec.SysLog.LogMessager.LogMessageType.Error);
                                throw new Exception("Album name with no track defined");
                            }
                            currentTrack.Album = album;
                            currentPosition = nextPosition;
                            break;

                        case 4:
                            String artist = readGenericHohm(reader, hdr.isMustReverse);
                            if (currentTrack == null)
                                throw new Exception("Artist with no track defined");
                            currentTrack.Artist = (artist);
                            currentPosition = nextPosition;
                            break;

                        case 5:
                            String genre = readGenericHohm(reader, hdr.isMustReverse);
                            if (currentTrack == null)
                                throw new Exception("Genre with no track defined");
                            currentTrack.Genre = (genre);
                            currentPosition = nextPosition;
                            break;

                        case 6:
                            String kind = (readGenericHohm(reader, hdr.isMustReverse));
                            if (currentTrack == null)
                                throw new Exception("Kind with no track defined");
                            currentTrack.Kind = (kind);
                            currentPosition = nextPosition;
                            break;

                        case 11:
                            String localUrl = (readGenericHohm(reader, hdr.isMustReverse));
                            if (currentTrack == null)
                                throw new Exception("Podcast URL with no track defined");
                            currentTrack.Localurl = (localUrl);
                            currentPosition = nextPosition;
                            break;

                        case 13:
                            String location = (readGenericHohm(reader, hdr.isMustReverse));
                            if (currentTrack == null)
                                throw new Exception("Location with no track defined");
                            currentTrack.Location = (location);
                            currentPosition = nextPosition;
                            break;

                        case 18:
                            String subTitle = readGenericHohm(reader, hdr.isMustReverse);
                            currentTrack.Itunessubtitle = (subTitle);
                            currentPosition = nextPosition;
                            break;

                        case 19:
                            // Subtype 19 keeps the URL raw. After the header come a size word and
                            // four zero bytes, so currentPosition reaches 24 and the text is the
                            // remaining nextPosition - 24 bytes. A 64-byte chunk yields 40 bytes,
                            // which is what WriteHOHM case 19 produces for a 20-character URL.
                            int size = Util.ToInt32(reader.ReadBytes(4), 0, hdr.isMustReverse);
                            ParseLibrary.expectZeroBytes(reader, 4);
                            currentPosition += 8;
                            var bytes = new byte[nextPosition - currentPosition];
                            bytes = reader.ReadBytes(bytes.Length);
                            // The private ToString picks UTF-16BE when the first byte is zero,
                            // which holds for UTF-16BE text that starts with an ASCII character.
                            var urlStr = ToString(bytes);
                            if (currentTrack == null)
                                throw new Exception("URL with no track defined");
                            currentTrack.Url = (urlStr);
                            currentPosition = nextPosition;
                            break;

                        case 21:
                            // Subtypes 21 and 36 are passed over by reading and dropping the
                            // nextPosition - 16 bytes that follow the header.
                            HexDumpBytes(reader, nextPosition - currentPosition);
                            currentPosition = nextPosition;
                            break;

                        case 22:
                            string summary = readGenericHohm(reader, hdr.isMustReverse);
                            currentTrack.Summary = (summary);
                            currentPosition = nextPosition;
                            break;

                        case 23:
                            String keywords = readGenericHohm(reader, hdr.isMustReverse);
                            currentTrack.Ituneskeywords = (keywords);
                            currentPosition = nextPosition;
                            break;

                        // These subtypes are read as generic strings and not stored on any object,
                        // but their text is appended to hunk.More so it stays visible in
                        // diagnostics.
                        case 8:
                        case 9:
                        case 12:
                        case 14:
                        case 20:
                        case 27:
                        case 30:
                        case 31:
                        case 32:
                        case 33:
                        case 34:
                        case 45:
                        case 46:
                        case 47:
                        case 200:
                        case 201:
                        case 401:
                        case 504:
                        case 505:
                        case 506:
                            String ignored = readGenericHohm(reader, hdr.isMustReverse);
                            currentPosition = nextPosition;
                            hunk.More = (more + " [ignored]" + ignored);
                            break;

                        case 24:
                        case 25:
                        case 26:
                        case 28:
                        case 29:
                        case 35:
                        case 304:
                            // These subtypes are read as generic strings and dropped without any
                            // note in diagnostics.
                            readGenericHohm(reader, hdr.isMustReverse);
                            currentPosition = nextPosition;
                            break;

                        case 36:
                            HexDumpBytes(reader, nextPosition - currentPosition);
                            currentPosition = nextPosition;
                            break;

                        case 37:
                            String podcastUrl = readGenericHohm(reader, hdr.isMustReverse);
                            if (currentTrack == null)
                                throw new Exception("Podcast URL with no track defined");
                            currentTrack.Podcasturl = (podcastUrl);
                            currentPosition = nextPosition;
                            break;

                        case 43:
                            readGenericHohm(reader, hdr.isMustReverse);
                            currentPosition = nextPosition;
                            break;

                        case 48:
                        case 50:
                            // Subtypes 48 and 50 must have eight zero bytes after the header or
                            // expectZeroBytes throws. The text after them runs up to nextPosition
                            // and is not attached to any object.
                            ParseLibrary.expectZeroBytes(reader, 8);
                            currentPosition += 8;
                            bytes = new Byte[(nextPosition - currentPosition)];
                            bytes = reader.ReadBytes(bytes.Length);
                            String stun = Encoding.Default.GetString(bytes);
                            currentPosition = nextPosition;
                            break;

                        case 100:
                            // Names the playlist opened by the last hpim and also becomes
                            // hunk.Key. A second name for the same playlist throws.
                            String playlistName = readGenericHohm(reader, hdr.isMustReverse);
                            if (currentPlaylist == null)
                                throw new Exception("Playlist title without defined playlist");
                            if (!String.IsNullOrEmpty(currentPlaylist.Name))
                                throw new Exception("Playlist name defined twice");
                            currentPlaylist.Name = (playlistName);
                            hunk.Key = (playlistName);
                            currentPosition = nextPosition;
                            break;

                        case 101:
                            // Subtypes 101 and 102 keep their data as raw bytes: after the 16
                            // header bytes and 8 zero bytes, the remaining nextPosition - 24 bytes
                            // are stored unparsed. currentPosition is not raised by 8, so the
                            // extra -8 accounts for the zero bytes. Without a current playlist the
                            // bytes are read and dropped; a second block for the same playlist
                            // throws.
                            ParseLibrary.expectZeroBytes(reader, 8);
                            var smartCriteria = new byte[(nextPosition - currentPosition - 8)];
                            smartCriteria = reader.ReadBytes(smartCriteria.Length);
                            if (currentPlaylist != null && currentPlaylist.Smartcriteria != null)
                                throw new Exception("Unexpected duplicate smart criteria");
                            if (currentPlaylist != null)
                                currentPlaylist.Smartcriteria = (smartCriteria);
                            currentPosition = nextPosition;
                            break;

                        case 102:
                            ParseLibrary.expectZeroBytes(reader, 8);
                            var smartInfo = new byte[nextPosition - currentPosition - 8];
                            smartInfo = reader.ReadBytes(smartInfo.Length);
                            if (currentPlaylist != null && currentPlaylist.Smartinfo != null)
                                throw new Exception("Unexpected duplicate smart info");
                            if (currentPlaylist != null)
                                currentPlaylist.Smartinfo = (smartInfo);
                            currentPosition = nextPosition;
                            break;
                        case 103:
                            // The whole rest of the chunk is read first, so the outer stream is
                            // already at the next chunk whatever HohmPodcast.parse does with its
                            // copy.
                            var podcastBytes = new byte[nextPosition - currentPosition];
                            podcastBytes = reader.ReadBytes(podcastBytes.Length);
                            try
                            {
                                MemoryStream ms = new MemoryStream(podcastBytes);
                                currentPlaylist.Hohmpodcast = HohmPodcast.parse(new BinaryReader(ms), podcastBytes.Length, hdr.isMustReverse);
                            }
                            catch (Exception e)
                            {
                                // Any failure here, including a missing current playlist, is only
                                // logged; parsing goes on with the next chunk.
                                BriviTec.SysLog.LogMessager.Write(e.StackTrace, BriviTec.SysLog.LogMessager.LogMessageType.Error);
                            }
                            currentPosition = nextPosition;
                            break;

                        case 104:
                        case 105:
                        case 106:
                        case 107:
                        case 500:
                        case 503:
                            {
                                // These subtypes are passed over by seeking past the rest of the
                                // chunk instead of reading it, and are marked as skipped in
                                // hunk.More.
                                reader.BaseStream.Seek(nextPosition - currentPosition, SeekOrigin.Current);
                                currentPosition = nextPosition;
                                hunk.More = (more + " [skipped]");
                            }
                            break;

                        case 300:
                            String podcastTitle = readGenericHohm(reader, hdr.isMustReverse);
                            // Subtypes 300 to 400 belong to the podcast and artwork created by the
                            // last haim chunk. Subtype 300 sets the title on both.
                            currentArtwork.Title = (podcastTitle);
                            ((Podcast)currentTrack).Podcasttitle = (podcastTitle);
                            currentPosition = nextPosition;
                            hunk.Details = (podcastTitle);
                            break;

                        case 301:
                            String albumArtist = readGenericHohm(reader, hdr.isMustReverse);
                            // The album artist goes on the current artwork and into hunk.Details.
                            currentArtwork.Artist = (albumArtist);
                            currentPosition = nextPosition;
                            hunk.Details = (albumArtist);
                            break;

                        case 302:
                            // The text of subtype 302 is kept only in diagnostics.
                            hunk.Details = readGenericHohm(reader, hdr.isMustReverse);
                            currentPosition = nextPosition;
                            break;

                        case 305:
                            // The text of subtype 305 is stored in Podcasturl, the same property
                            // that subtype 37 sets.
                            String podcastIssue = readGenericHohm(reader, hdr.isMustReverse);
                            ((Podcast)currentTrack).Podcasturl = (podcastIssue);
                            currentPosition = nextPosition;
                            break;

                        case 306:
                            String appleStoreMedia = readGenericHohm(reader, hdr.isMustReverse);
                            // The text of subtype 306 goes to the artwork's Apptitle and into
                            // hunk.Details.
                            currentArtwork.Apptitle = (appleStoreMedia);
                            currentPosition = nextPosition;
                            hunk.Details = (appleStoreMedia);
                            break;

                        case 400:
                            // Subtype 400 may occur more than once; each occurrence is passed to
                            // addPodcastAuthor.
                            String podcastAuthor = readGenericHohm(reader, hdr.isMustReverse);
                            ((Podcast)currentTrack).addPodcastAuthor(podcastAuthor);
                            currentPosition = nextPosition;
                            break;

                        default:
                            // Unknown subtypes have their remaining bytes read and dropped.
                            var other = new byte[nextPosition - currentPosition];
                            reader.ReadBytes(other.Length);
                            break;
                    }
                }
                else if (type.Equals("hdsm"))
                {
                    // readHdsm returns true for the end marker, which stops the loop after this
                    // chunk. skipLength lets a chunk whose real size is larger than its header
                    // length be credited in full. Example: header length 96, data word 19 and size
                    // word 1000 give skipLength 904, so 1000 bytes are credited, matching what
                    // readHdsm consumed.
                    int skipLength = 0;
                    keepGoing = !readHdsm(reader, length, hdr.isMustReverse, ref skipLength);
                    currentPosition = length + skipLength;

                }
                else if (type.Equals("hpim"))
                {
                    // The new playlist's Distinguishedkind becomes the range's Key, which
                    // WriteData matches against "0", "204" and the iTunesType value.
                    readHpim(reader, length, hdr.isMustReverse);
                    hunk.Key = (currentPlaylist.Distinguishedkind.ToString());
                    currentPosition = length;
                }
                else if (type.Equals("hptm"))
                {
                    // readHptm consumes exactly length bytes, so only the header length is
                    // credited.
                    readHptm(reader, length, hdr.isMustReverse);
                    currentPosition = length;
                }
                else if (type.Equals("htim"))
                {
                    int skipLength = 0;
                    // readHtim consumes exactly length bytes and returns 0, so the credited size
                    // is the header length. The track's hohm fields follow as separate chunks that
                    // later iterations handle.
                    skipLength = readHtim(reader, length, hdr.isMustReverse);
                    currentPosition = length;
                    currentPosition += skipLength;
                }
                else if (type.Equals("haim"))
                {
                    // haim headers must be 88 bytes: 8 are already read and readHaim requires the
                    // remaining 80. The artwork id text it returns, if any, is kept as Details.
                    hunk.Details = readHaim(reader, length - currentPosition);
                    currentPosition = length;
                }
                else if (type.Equals("hdfm"))
                {
                    // An hdfm inside the data is handed to Hdfm.readInline along with the 8 bytes
                    // already read, and its whole header length is credited.
                    Hdfm.readInline(reader, length, currentPosition, hdr.isMustReverse);
                    currentPosition = length;
                }
                else if (type.Equals("hghm") || type.Equals("halm") || type.Equals("hilm") || type.Equals("htlm") || type.Equals("hplm") || type.Equals("hiim") || type.Equals("hslm") || type.Equals("hqlm") || type.Equals("hqim") || type.Equals("hpsm"))
                {
                    var rest = new byte[(length - currentPosition)];
                    var blah = reader.Read(rest, 0, rest.Length);
                    currentPosition = length;
                }
                else
                {
                    // For any other type nothing beyond the 8 header bytes is read, and only those
                    // 8 are credited.
                    Util.isIdentifier(type);
                }
                // Example: a hohm with total size 50 lowers remaining by 50, however many of those
                // bytes its case actually read.
                remaining -= currentPosition;
            }
            // Whatever lies after the end marker is returned as text, one char per byte; parse
            // stores it in the static path field.
            if (remaining > 0)
            {
                var bytes = new byte[remaining];
                bytes = reader.ReadBytes(bytes.Length);
                string encoding = "iso-8859-1";
                return Encoding.GetEncoding(encoding).GetString(bytes);
            }
            return "";
        }

        public static void expectZeroBytes(BinaryReader reader, int count)
        {
            // Same check with an empty location suffix in the messages.
            expectZeroBytes(reader, count, "");
        }

        public static void expectZeroBytes(BinaryReader reader, int count, String where)
        {
            // Reads count bytes and requires every one of them to be zero. The first non-zero byte
            // is logged and thrown with its value and offset, so bytes 00 00 2A report "Was: 0x2A
            // at offset 2". The bytes are consumed either way. If the stream ends early, only the
            // bytes actually returned are checked.
            byte[] bytes = new byte[count];
            bytes = reader.ReadBytes(bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                var b = bytes[i];
                if (b != 0)
                {
                    BriviTec.SysLog.LogMessager.Write("Expected " + count + " zero bytes" + where + ". Was: 0x" + BitConverter.ToString(new byte[] { b }).Replace("-", string.Empty) + " at offset " + i, BriviTec.SysLog.LogMessager.LogMessageType.Error);

                    throw new Exception("Expected " + count + " zero bytes" + where + ". Was: 0x" + BitConverter.ToString(new byte[] { b }).Replace("-", string.Empty) + " at offset " + i);
                }
            }
        }

        /// <summary>
        /// 对HOHM块重新编码
        /// </summary>
        /// <param name="hohm"></param>
        private void GetHOHMData(ref MemoryStream hohm, byte[] hohmbyte, byte[] lengthbyte, int recLength, byte[] ht, string name)
        {
            // Writes one string hohm: "hohm", the header-length word passed in, the total size,
            // the subtype word, then the WriteGenericHohm payload. The total is always recomputed
            // as payload + 16, so the recLength value passed in is not used. For "AB" the payload
            // is 28 bytes and the total 44, the size drain expects.
            byte[] namearray = WriteGenericHohm(name);
            recLength = namearray.Length + 16;
            var lengthhbytearray = Util.GetBytes(recLength, 4);
            hohm.Write(hohmbyte, 0, hohmbyte.Length);
            hohm.Write(lengthbyte, 0, lengthbyte.Length);
            hohm.Write(lengthhbytearray, 0, lengthhbytearray.Length);
            hohm.Write(ht, 0, ht.Length);
            hohm.Write(namearray, 0, namearray.Length);
        }
        public static String guessEncoding(byte[] data)
        {
            // UTF-16BE is chosen when the data has an even length above one and starts with a zero
            // byte, otherwise Latin-1. "h" in UTF-16BE is 00 68 and is detected, while a single
            // byte, an odd length or a non-zero first byte falls back to Latin-1.
            if (data.Length > 1 && data.Length % 2 == 0 && data[0] == 0)
            {
                return "utf-16be";
            }
            return "iso-8859-1";
        }

        public static void HexDumpBytes(BinaryReader reader, int count)
        {
            // Only advances the reader by count bytes, reading and discarding them one at a time;
            // a count of zero or less reads nothing.
            for (int j = 0; j < count; j++)
            {
                reader.ReadByte();
            }
        }

        /// <summary>
        /// 解析iTunes库
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Library parse(System.IO.FileInfo file)
        {
            // Stored so that WriteData can reparse this file and later overwrite it.
            this.file = file;
            var sourceFileSize = file.Length;
            BinaryReader reader = null;
            // The lists are cleared. The current* fields keep what earlier parses left.
            if (diagnostics != null && diagnostics.Count > 0)
                diagnostics.Clear();
            if (resourcesWithArtwork != null && resourcesWithArtwork.Count > 0)
                resourcesWithArtwork.Clear();
            if (playlists != null && playlists.Count > 0)
                playlists.Clear();
            if (podcasts != null && podcasts.Count > 0)
                podcasts.Clear();
            if (tracks != null && tracks.Count > 0)
                tracks.Clear();
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                reader = new BinaryReader(file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                // The inner parse sets lib itself and also returns it.
                this.lib = parse(reader, sourceFileSize);
                IsItlDamage = false;

            }
            catch (IOException ex)
            {
                // Every failure, including format errors thrown as plain Exception, ends as
                // IsItlDamage true and a null result, so callers check the return value rather
                // than catch.
                IsItlDamage = true;
                BriviTec.SysLog.LogMessager.Write(ex.StackTrace, BriviTec.SysLog.LogMessager.LogMessageType.Error);

                this.lib = null;
            }
            catch (Exception ex)
            {
                IsItlDamage = true;
                BriviTec.SysLog.LogMessager.Write(ex.StackTrace, BriviTec.SysLog.LogMessager.LogMessageType.Error);

                this.lib = null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return this.lib;
        }



        /// <summary>
        /// 解析iTunes库
        /// </summary>
        /// <param name="reader">二进制流</param>
        /// <param name="fileLength">二进制流的大小</param>
        /// <returns>返回分析后的类</returns>
        public Library parse(BinaryReader reader, long fileLength)
        {
            // Hdfm.read decodes the outer header and supplies fileData. drain then works on a
            // MemoryStream over that array, so every Origin in diagnostics is an offset into
            // fileData, which WriteData relies on.
            Hdfm hdr = Hdfm.read(reader, fileLength);
            BinaryReader it = new BinaryReader(new MemoryStream(hdr.fileData));
            ParseLibrary.path = this.drain(it, hdr.fileData.Length, hdr);
            List<Track> located = tracks;
            if (tracks.Count > 0)
            {
                // Tracks without a location are left out of the Library. WriteData keeps counting
                // every htim in the file, so tracks itself stays whole.
                located = tracks.FindAll(t => !string.IsNullOrEmpty(t.Location));
            }
            // Library keeps the header, which WriteData later uses through hdr.fileData and
            // hdr.write.
            this.lib = new Library(hdr, path, playlists, podcasts, located, resourcesWithArtwork);
            return this.lib;
        }

        /// <summary>
        /// 分析iTunes库中HOHM块的字段，其中就包括HOHM块的类型值
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="isMustReverse"></param>
        /// <returns></returns>
        public static String readGenericHohm(BinaryReader reader, bool isMustReverse)
        {
            // Layout after the 16-byte hohm header: 8 ignored bytes, an encoding flag, the byte
            // length of the string, 8 bytes that must be zero, then the string. 24 + length bytes
            // are consumed in total, and the flag picks the decoder in the static ToString.
            var pad = reader.ReadBytes(8);
            var encodingFlag = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var length = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            expectZeroBytes(reader, 8, " in HOHM block");
            byte[] bytes = new byte[length];
            return ToString(reader.ReadBytes(bytes.Length), encodingFlag, isMustReverse);
        }

        private String readHaim(BinaryReader reader, int length)
        {
            // length is counted after the 8-byte type and length words, so 80 means an 88-byte
            // haim.
            if (length != 80)
            {
                BriviTec.SysLog.LogMessager.Write("Unexpected HAIM length. Expected 80, was " + length, BriviTec.SysLog.LogMessager.LogMessageType.Error);
                throw new IOException("Unexpected HAIM length. Expected 80, was " + length);
            }
            // Each haim opens a new Podcast that becomes currentTrack, so the 300-series hohm
            // chunks after it have a target.
            var track = new Podcast();
            podcasts.Add(track);
            this.currentTrack = track;
            // 24 + 8 + 8 + 40 bytes are consumed here, exactly the 80 that were checked.
            reader.BaseStream.Seek(24, SeekOrigin.Current);
            byte[] persistentId = readPersistentId(reader);
            reader.BaseStream.Seek(8, SeekOrigin.Current);
            ParseLibrary.expectZeroBytes(reader, 40);
            if (persistentId != null)
            {
                // Either way a new Artwork becomes currentArtwork. The returned id text is what
                // drain stores in the range's Details.
                var art = new Artwork(persistentId);
                resourcesWithArtwork.Add(art);
                currentArtwork = art;
                return Util.pidToString(persistentId);
            }
            else
            {
                currentArtwork = new Artwork();
                resourcesWithArtwork.Add(currentArtwork);
                return null;
            }
        }

        private Boolean readHdsm(BinaryReader reader, int length, bool isMustReverse, ref int skipLength)
        {
            // Two words follow the header. When the second is 19, the first is a size measured
            // from the chunk start: the seek goes to that end, and skipLength reports how far past
            // the header length it went. Otherwise the seek ends at the header length. A second
            // word of 4 marks the end of the chunk sequence.
            var subType = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var data = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            if (data == 19)
            {
                reader.BaseStream.Seek(subType - 16, SeekOrigin.Current);
                skipLength = subType - length;
            }
            else
            {
                reader.BaseStream.Seek(length - 16, SeekOrigin.Current);
            }
            return data == 4;
        }

        private void readHpim(BinaryReader reader, int length, bool isMustReverse)
        {
            // Twelve bytes follow the 8 already read, so remaining starts at chunk offset 20; the
            // indexes below are offsets into remaining.
            var subtype = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var totalnum = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var numm = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            // The fixed indexes up to 550 need a header length of at least 571. A shorter header
            // makes the indexing throw, and parse(FileInfo) then reports the file as damaged.
            var remaining = new byte[length - 20];
            remaining = reader.ReadBytes(remaining.Length);

            // A value of 1 in byte 2 marks the master playlist.
            byte dub = remaining[2];
            byte menuorder1 = remaining[549];
            byte menuorder2 = remaining[550];
            byte[] menuorder = new byte[1];
            byte[] menuorder3 = new byte[1];
            menuorder[0] = menuorder1;
            menuorder3[0] = menuorder2;
            byte[] parentid = new byte[4];
            for (int i = 0; i < parentid.Length; i++)
            {
                parentid[i] = remaining[546 + i];
            }
            byte[] playlistid = new byte[8];
            // Bytes 420 to 427 hold the playlist's persistent id, kept both as raw bytes and as a
            // hex string.
            Array.Copy(remaining, 420, playlistid, 0, playlistid.Length);

            currentPlaylist = new Playlist();
            currentPlaylist.Ppid = playlistid;
            currentPlaylist.Playlistpersistentid = (Util.ByteToHexString(playlistid));
            // Distinguishedkind comes from byte 549, or from byte 550 when that is zero; it is the
            // value drain stores as the range Key.
            currentPlaylist.Distinguishedkind = (Util.GetInt32(menuorder));

            if (dub == 1)
                currentPlaylist.Master = true;
            if (currentPlaylist.Distinguishedkind == 0)
                currentPlaylist.Distinguishedkind = (Util.GetInt32(menuorder3));

            // The playlist is added and stays current, so the hohm 100 to 103 and hptm chunks that
            // follow attach to it until the next hpim.
            playlists.Add(currentPlaylist);
        }

        /// <summary>
        /// 以数据项的顺序解析播放列表
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="length"></param>
        /// <param name="isMustReverse"></param>
        private void readHptm(BinaryReader reader, int length, bool isMustReverse)
        {
            // The 16 bytes after the header are skipped, so the track id sits at chunk offset 24,
            // where WriteHptm puts it.
            var remaining = new byte[16];
            remaining = reader.ReadBytes(remaining.Length);
            var trackid = 0;
            try
            {
                trackid = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            }
            catch (Exception)
            {
                trackid = 0;
            }
            // An item before any hpim is only logged. An id of 0, or one that could not be read,
            // is not added.
            if (currentPlaylist == null)
            {
                BriviTec.SysLog.LogMessager.Write("Playlist item outside playlist content", BriviTec.SysLog.LogMessager.LogMessageType.Error);
            }
            else if (trackid != 0)
            {
                currentPlaylist.AddItem(trackid);
            }
            // 8 + 16 + 4 = 28 bytes have been read, so this seek lands at the end of the header;
            // for the 76-byte items WriteHptm writes, it skips 48 bytes.
            reader.BaseStream.Seek(length - 28, SeekOrigin.Current);
        }
        /// <summary>
        /// 以数据项顺序解析Track类
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="length"></param>
        /// <param name="isMustReverse"></param>
        /// <returns>因为还需要解析HOHM分块所以需要一个跳过的长度</returns>
        private int readHtim(BinaryReader reader, int length, bool isMustReverse)
        {
            // Fields are read at fixed offsets from the chunk start: 8 total size including
            // children, 12 child count, 16 track id, 32 date modified, 36 size, 40 total time, 54
            // year, 58 bit rate, 60 sample rate, 76 play count, 100 last play date, 108 rating,
            // 120 date added, 128 persistent id, ending at offset 156. WriteHtim writes the same
            // layout.
            var htimLength = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var htimChildCount = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);//子集
            var d = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var data = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var t = new Track()
            {
                Trackid = d
            };
            reader.BaseStream.Seek(8, SeekOrigin.Current);
            t.Datemodified = (Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse).ToString());
            var size = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            t.Size = (size);
            var totaltime = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            t.Totaltime = (long)(totaltime);
            reader.BaseStream.Seek(10, SeekOrigin.Current);
            var year = Util.ToShort(reader.ReadBytes(2), 0, isMustReverse);
            t.Year = (short)(year);
            reader.BaseStream.Seek(2, SeekOrigin.Current);
            var bitrate = Util.ToShort(reader.ReadBytes(2), 0, isMustReverse);
            t.Bitrate = (bitrate);
            var samplerate = Util.ToShort(reader.ReadBytes(2), 0, isMustReverse);
            t.Samplerate = (samplerate);
            var v5 = Util.ToShort(reader.ReadBytes(2), 0, isMustReverse);
            reader.BaseStream.Seek(12, SeekOrigin.Current);
            var playCount = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            t.Playcount = (playCount);
            reader.BaseStream.Seek(16, SeekOrigin.Current);
            var playCount2 = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            var lastPlayDate = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            t.Lastplaydate = (lastPlayDate);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            int rating = reader.ReadByte();
            t.Rating = (rating);
            reader.BaseStream.Seek(11, SeekOrigin.Current);
            var dateAdded = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            t.Dateadded = (dateAdded.ToString());
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            var persistentId = readPersistentId(reader);
            // The 8 id bytes are kept as Latin-1 text, one char per byte, so WriteHtim writes the
            // same 8 bytes back.
            t.Persistentid = (Encoding.GetEncoding("iso-8859-1").GetString(persistentId));
            reader.BaseStream.Seek(20, SeekOrigin.Current);

            // When more than 152 bytes follow offset 156, the next 144 bytes hold the video flag
            // at 0x4D and the media type word at 0x6C, and an album persistent id follows at
            // offset 300. extra then shrinks by 152 so the final seek still stops at the header
            // length. Example: header length 660 gives extra 504, then 352 bytes to skip.
            var extra = length - 156;
            if (extra > 152)
            {
                var header = reader.ReadBytes(0x90);
                t.IsVideo = Convert.ToBoolean(header[0x4D]);
                var mediaTypeBytes = new byte[4];
                Array.Copy(header, 0x6C, mediaTypeBytes, 0, mediaTypeBytes.Length);
                t._mediaTypeInt = Util.ToInt32(mediaTypeBytes, 0, isMustReverse);
                var albumPersistentid = readPersistentId(reader);
                extra = extra - 0x90 - 8;
                t.AlbumPersistentid = albumPersistentid;
            }
            reader.BaseStream.Seek(extra, SeekOrigin.Current);
            var toSkipPosition = reader.BaseStream.Position;

            // The track is kept even without a location and becomes currentTrack for the hohm
            // chunks that follow.
            tracks.Add(t);
            this.currentTrack = t;
            // Always 0, so drain credits exactly the header length.
            return 0;
        }

        private byte[] readPersistentId(BinaryReader reader)
        {
            // Always consumes 8 bytes, which keeps the fixed offsets of readHaim and readHtim
            // aligned.
            var id = new byte[8];
            id = reader.ReadBytes(id.Length);
            if (!object.Equals(id, BLANK_ID))
            {
                return id;
            }
            else
            {
                return null;
            }
        }

        private String ToString(byte[] data)
        {
            // Used for subtype-19 URLs, which carry no encoding flag.
            string encoding = guessEncoding(data);
            return Encoding.GetEncoding(encoding).GetString(data);
        }

        public static String ToString(byte[] data, int encodingFlag, bool isMustReverse)
        {
            // Maps the flag from readGenericHohm: 0 ASCII, 1 UTF-16 in the byte order given by
            // isMustReverse ("Unicode" is little-endian in .NET), 2 UTF-8, 3 windows-1252. Any
            // other flag is logged and thrown.
            switch (encodingFlag)
            {
                case 0:
                    return Encoding.GetEncoding("US-ASCII").GetString(data);
                case 1:
                    if (!isMustReverse)
                    {
                        return Encoding.GetEncoding("Unicode").GetString(data);
                    }
                    else
                    {
                        return Encoding.GetEncoding("UTF-16BE").GetString(data);
                    }
                case 2:
                    return Encoding.GetEncoding("UTF-8").GetString(data);
                case 3:
                    return Encoding.GetEncoding("windows-1252").GetString(data);
                default:
                    char[] error = new char[1];
                    BriviTec.SysLog.LogMessager.Write("Unknown encoding type " + encodingFlag + " for string: " + new String(error), BriviTec.SysLog.LogMessager.LogMessageType.Error);
                    throw new Exception("Unknown encoding type " + encodingFlag + " for string: " + new String(error));
            }
        }

        public void WriteData(List<string> pathlst)
        {
            // Adds files through the iTunesLib automation object instead of editing the library
            // file: each path is passed to AddFile on the library playlist, in list order.
            iTunesLib.iTunesApp app = new iTunesLib.iTunesApp();
            iTunesLib.IITLibraryPlaylist ply = app.LibraryPlaylist;
            foreach (string str in pathlst)
            {
                ply.AddFile(str);
            }
        }

        /// <summary>
        /// Offset in fileData after which the first hpim ends the part that WriteData patches for
        /// the playlist keyed "0". Left at 0, it selects the first hpim with a non-zero offset.
        /// </summary>
        public long totalPreHpimPos;

        /// <summary>
        /// Same role for the part holding the playlist whose key equals the iTunesType value passed
        /// to WriteData.
        /// </summary>
        public long categoryPreHpimPos;

        /// <summary>
        /// Same role for the part holding the playlist keyed "204".
        /// </summary>
        public long recentlyPreHpimPos;

        /// <summary>
        /// WriteData has a parameter of the same name, which hides this field inside it.
        /// </summary>
        public iTunesType itt;

        #region 写入iTunes库数据

        internal void WriteData(List<Track> tls, iTunesType itt)
        {
            // The splice points come from diagnostics and tracks, so a parsed library is needed.
            // Without one the file is parsed first, and without a file this throws.
            if (lib == null)
            {
                if (file != null)
                    lib = parse(file);
                else
                    throw new Exception("Was not written to the object file information!");
            }
            System.IO.FileStream fs = null;
            // The original path stays the final destination. The new content is built in a file of
            // the same name under TEMP, and this.file points to that copy from here on.
            string path = this.file.FullName;
            string location = "";
            if (file.Exists)
            {
                location = Environment.GetEnvironmentVariable("TEMP") + "\\" + file.Name;
                file = new System.IO.FileInfo(location);
                // Any earlier temp file of that name is removed so the write starts from an empty
                // file.
                if (file.Exists)
                {
                    file.Delete();
                }
                fs = file.Create();
            }
            // fs is null when the original file does not exist, and then nothing is written.
            if (fs != null)
            {
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fs);
                MemoryStream msf = new MemoryStream();
                msf.Write(lib.hdr.fileData, 0, lib.hdr.fileData.Length);
                string str = Util.ByteToHexString(lib.hdr.fileData);
                Int64 htlm = 0;
                Int64 nexthpim = 0;
                Int64 trackhpim = 0;
                Int64 listhpim = 0;
                Int64 totalcount = 0;
                Int64 nexttotal = 0;
                Int64 playlisthpim = 0;
                if (diagnostics != null)
                {
                    // Origin of the first htlm chunk; the first part ends 92 bytes after it. With
                    // no htlm at all, First throws.
                    htlm = (from ir in diagnostics where ir.Type == "htlm" select ir).First().Origin;
                    try
                    {
                        // Each try finds a pair: the hpim whose Key matches a Distinguishedkind,
                        // where counts are patched, and the first hpim after a saved position,
                        // where that part ends. If either lookup finds nothing, both stay 0 and
                        // the part is left empty.
                        totalcount = (from ir in diagnostics where ir.Type == "hpim" && ir.Key == "0" select ir).First().Origin;
                        nexthpim = (from ir in diagnostics where ir.Type == "hpim" && ir.Origin > totalPreHpimPos select ir).First().Origin;
                    }
                    catch
                    {
                        totalcount = 0;
                        nexthpim = 0;
                    }
                    try
                    {
                        // The key comes from the itt parameter. The segment ends at the first hpim
                        // after categoryPreHpimPos.
                        nexttotal = (from ir in diagnostics where ir.Type == "hpim" && ir.Key == ((int)itt).ToString() select ir).First().Origin;
                        trackhpim = (from ir in diagnostics where ir.Type == "hpim" && ir.Origin > categoryPreHpimPos select ir).First().Origin;
                    }
                    catch
                    {
                        nexttotal = 0;
                        trackhpim = 0;
                    }
                    try
                    {
                        playlisthpim = (from ir in diagnostics where ir.Type == "hpim" && ir.Key == "204" select ir).First().Origin;
                        listhpim = (from ir in diagnostics where ir.Type == "hpim" && ir.Origin > recentlyPreHpimPos select ir).First().Origin;
                    }
                    catch
                    {
                        playlisthpim = 0;
                        listhpim = 0;
                    }
                }
                if (htlm == 0)
                {
                    throw new Exception("File has been damaged!");
                }
                // fileData is cut into five consecutive parts: qian up to htlm + 92, hpim up to
                // nexthpim, hptmlist up to listhpim, htimhtm up to trackhpim, and hou to the end.
                // Example: htlm 1000, nexthpim 5000, listhpim 9000, trackhpim 12000 and 20000
                // bytes in all give parts of 1092, 3908, 4000, 3000 and 8000 bytes.
                var qian = new byte[htlm + 92];
                byte[] hpim;
                if (totalcount == 0)
                {
                    hpim = new byte[0];
                }
                else
                    hpim = new byte[nexthpim - qian.Length];
                byte[] hptmlist;
                if (playlisthpim == 0)
                {
                    hptmlist = new byte[0];
                }
                else
                    hptmlist = new byte[listhpim - qian.Length - hpim.Length];
                byte[] htimhtm;
                if (nexttotal == 0)
                {
                    htimhtm = new byte[0];
                }
                else
                {
                    htimhtm = new byte[trackhpim - qian.Length - hpim.Length - hptmlist.Length];
                }

                var hou = new byte[lib.hdr.fileData.Length - qian.Length - hpim.Length - hptmlist.Length - htimhtm.Length];
                msf.Seek(0, SeekOrigin.Begin);
                //读取to...hpim、hptmlist、htimhtm
                msf.Read(qian, 0, qian.Length);
                var blah = Util.GetBytes(tracks.Count() + tls.Count, 4);
                // This is htlm + 8. The track count there is replaced by the number of htim blocks
                // already in the file plus the new ones.
                int tocheck = qian.Length - 4 - 80;
                for (var i = 0; i < 4; i++)
                {
                    qian[tocheck + i] = blah[i];
                }

                msf.Seek(qian.Length, SeekOrigin.Begin);
                msf.Read(hpim, 0, hpim.Length);
                msf.Seek(qian.Length + hpim.Length, SeekOrigin.Begin);
                msf.Read(hptmlist, 0, hptmlist.Length);
                msf.Seek(qian.Length + hpim.Length + hptmlist.Length, SeekOrigin.Begin);
                msf.Read(htimhtm, 0, htimhtm.Length);
                msf.Seek(qian.Length + hpim.Length + hptmlist.Length + htimhtm.Length, SeekOrigin.Begin);
                msf.Read(hou, 0, hou.Length);
                MemoryStream htim = new MemoryStream();
                // New tracks get ids after the largest existing one, in list order: with a maximum
                // of 250, three new tracks get 251, 252 and 253. The caller's Track objects are
                // changed.
                int maxtid = 0;
                if (tracks != null && tracks.Count > 0)
                {
                    maxtid = tracks.Max(ar => ar.Trackid);
                }
                List<MemoryStream> matser_pl_content_htims = new List<MemoryStream>();
                for (int index = 0; index < tls.Count(); index++)
                {
                    var tmp = tls[index];
                    tmp.Trackid = maxtid + index + 1;
                    // Every new htim goes into one stream, and each track also gets its own
                    // 76-byte hptm item pointing at its new id.
                    WriteHtim(ref htim, tmp);
                    MemoryStream htptm = new MemoryStream();
                    WriteHptm(ref htptm, tmp.Trackid);
                    matser_pl_content_htims.Add(htptm);
                }
                MemoryStream msp = new MemoryStream();
                foreach (MemoryStream ms in matser_pl_content_htims)
                {
                    msp.Write(ms.ToArray(), 0, (Int32)ms.Length);
                }
                // The combined items are inserted into three playlists, so each grows by totallen
                // bytes and numhpim items; three tracks give 228 and 3. bi/bw, si/io and ba/ao
                // hold the new values for the three playlists.
                int totallen = (int)msp.Length;
                int numhpim = matser_pl_content_htims.Count;
                Int32 bi = totallen, bw = numhpim, ba = totallen, ao = numhpim, si = totallen, io = numhpim;
                byte[] arr = new byte[4];
                // The hpim keyed "0" must lie inside the hpim part at offset totalcount -
                // qian.Length. The words at +8 and +16 of that hpim are read here, raised by the
                // byte length and count above, and written back further down.
                for (int i = 0; i < 4; i++)
                {
                    arr[i] = hpim[(Int32)(totalcount - qian.Length + 8 + i)];
                }
                byte[] arr1 = new byte[4];
                for (int ia = 0; ia < 4; ia++)
                {
                    arr1[ia] = hpim[(Int32)(totalcount - qian.Length + 16 + ia)];
                }
                bi += Util.GetInt32(arr);
                bw += Util.GetInt32(arr1);
                // The "204" playlist is patched the same way, but any failure there, such as that
                // playlist being absent, is caught and its words are left as they were.
                try
                {
                    arr = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        arr[i] = hptmlist[(Int32)(playlisthpim - qian.Length - hpim.Length + 8 + i)];
                    }
                    arr1 = new byte[4];
                    for (int ia = 0; ia < 4; ia++)
                    {
                        arr1[ia] = hptmlist[(Int32)(playlisthpim - qian.Length - hpim.Length + 16 + ia)];
                    }
                    si += Util.GetInt32(arr);
                    io += Util.GetInt32(arr1);
                }
                catch
                {
                }
                // The playlist keyed by the iTunesType value is patched the same way inside
                // htimhtm, with no catch around it.
                arr = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    arr[i] = htimhtm[(Int32)(nexttotal - qian.Length - hpim.Length - hptmlist.Length + 8 + i)];
                }
                arr1 = new byte[4];
                for (int ia = 0; ia < 4; ia++)
                {
                    arr1[ia] = htimhtm[(Int32)(nexttotal - qian.Length - hpim.Length - hptmlist.Length + 16 + ia)];
                }
                ba += Util.GetInt32(arr);
                ao += Util.GetInt32(arr1);
                var dhpimtotlen1 = Util.GetBytes(bi, 4);
                var dhpimnumhpim1 = Util.GetBytes(bw, 4);
                for (var i = 0; i < dhpimtotlen1.Length; i++)
                {
                    hpim[(Int32)(totalcount - qian.Length + 8 + i)] = dhpimtotlen1[i];
                }
                for (var i = 0; i < dhpimnumhpim1.Length; i++)
                {
                    hpim[(Int32)(totalcount - qian.Length + 16 + i)] = dhpimnumhpim1[i];
                }
                try
                {
                    dhpimtotlen1 = Util.GetBytes(si, 4);
                    dhpimnumhpim1 = Util.GetBytes(io, 4);
                    for (var i = 0; i < dhpimtotlen1.Length; i++)
                    {
                        hptmlist[(Int32)(playlisthpim - qian.Length - hpim.Length + 8 + i)] = dhpimtotlen1[i];
                    }
                    for (var i = 0; i < dhpimnumhpim1.Length; i++)
                    {
                        hptmlist[(Int32)(playlisthpim - qian.Length - hpim.Length + 16 + i)] = dhpimnumhpim1[i];
                    }
                }
                catch
                {
                }
                dhpimtotlen1 = Util.GetBytes(ba, 4);
                dhpimnumhpim1 = Util.GetBytes(ao, 4);
                for (var i = 0; i < dhpimtotlen1.Length; i++)
                {
                    htimhtm[(Int32)(nexttotal - qian.Length - hpim.Length - hptmlist.Length + 8 + i)] = dhpimtotlen1[i];
                }
                for (var i = 0; i < dhpimnumhpim1.Length; i++)
                {
                    htimhtm[(Int32)(nexttotal - qian.Length - hpim.Length - hptmlist.Length + 16 + i)] = dhpimnumhpim1[i];
                }
                // The output is the five parts in order, with insertions: the new htim blocks
                // right after qian, and the hptm items at the end of each of the three playlist
                // parts, that is, just before the hpim that ends it. An empty part gets no
                // insertion.
                MemoryStream huojian = new MemoryStream();
                if (qian.Length != 0)
                {
                    huojian.Write(qian, 0, qian.Length);
                    huojian.Write(htim.ToArray(), 0, (Int32)htim.Length);
                }
                if (hpim.Length != 0)
                {
                    huojian.Write(hpim, 0, hpim.Length);
                    huojian.Write(msp.ToArray(), 0, (Int32)msp.Length);
                }
                if (hptmlist.Length != 0)
                {
                    huojian.Write(hptmlist, 0, hptmlist.Length);
                    huojian.Write(msp.ToArray(), 0, (Int32)msp.Length);
                }
                if (htimhtm.Length != 0)
                {
                    huojian.Write(htimhtm, 0, htimhtm.Length);
                    huojian.Write(msp.ToArray(), 0, (Int32)msp.Length);
                }
                if (hou.Length != 0)
                {
                    huojian.Write(hou, 0, hou.Length);
                    // hdr.write receives the temp-file writer and the rebuilt data; it is only
                    // called when the last part is non-empty.
                    lib.hdr.write(writer, huojian.ToArray());
                }
                str = Util.ByteToHexString(huojian.ToArray());
                // The temp file then replaces the original at the saved path.
                System.IO.File.Copy(location, path, true);
                byte[] bytesStr = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(ParseLibrary.path);
                writer.Close();
            }
        }

        public byte[] WriteGenericHohm(string str)
        {
            // Builds the payload that readGenericHohm reads back: 12 bytes taken as its 8 ignored
            // bytes plus the encoding-flag word, with only the last byte set to 1, then a length
            // word, 8 zero bytes and the text in UTF-16BE. "AB" gives 12 + 4 + 8 + 4 = 28 bytes.
            var unknown = new byte[12];
            for (var i = 0; i < unknown.Length; i++)
            {
                unknown[i] = 0;
            }
            unknown[11] = 1;
            var strBytes = System.Text.Encoding.GetEncoding("utf-16be").GetBytes(str);
            var strLengthBytes = Util.GetBytes(strBytes.Length, 4);
            var pad = new byte[8];
            for (var i = 0; i < pad.Length; i++)
            {
                pad[i] = 0;
            }
            var arrBytes = new byte[unknown.Length + strLengthBytes.Length + 8 + strBytes.Length];
            Array.Copy(unknown, 0, arrBytes, 0, unknown.Length);
            Array.Copy(strLengthBytes, 0, arrBytes, unknown.Length, strLengthBytes.Length);
            Array.Copy(pad, 0, arrBytes, unknown.Length + strLengthBytes.Length, pad.Length);
            Array.Copy(strBytes, 0, arrBytes, unknown.Length + strLengthBytes.Length + pad.Length, strBytes.Length);
            return arrBytes;
        }

        private void WriteHOHM(ref MemoryStream hohm, Object source, int hohmType)
        {
            // Writes one hohm chunk for field hohmType of source, always with 24 as the
            // header-length word. String subtypes go through GetHOHMData, and a null field is
            // written as empty text. Subtypes 19, 101 and 102 write their own layout, subtype 1
            // throws as in the reader, and unknown subtypes write nothing.
            char[] bd = "hohm".ToCharArray();
            var tchar = new byte[4];
            for (var i = 0; i < bd.Length; i++)
            {
                tchar[i] = (byte)bd[i];
            }
            var lengthhbytes = Util.GetBytes(24, 4);
            var toatallen = 0;
            byte[] byteType = Util.GetBytes(hohmType, 4);
            switch (hohmType)
            {
                case 3:
                    string album = ((Track)source).Album != null ? ((Track)source).Album.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, album);
                    break;
                case 2:
                    string name = ((Track)source).Name != null ? ((Track)source).Name.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, name);
                    break;
                case 1:
                    throw new IOException("Looks complicated...");
                case 6:
                    string kind = ((Track)source).Kind != null ? ((Track)source).Kind.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, kind);
                    return;
                case 5:
                    string genre = ((Track)source).Genre != null ? ((Track)source).Genre.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, genre);
                    break;
                case 4:
                    string artist = ((Track)source).Artist != null ? ((Track)source).Artist.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, artist);
                    break;
                case 18:
                    string subtitle = ((Track)source).Itunessubtitle != null ? ((Track)source).Itunessubtitle.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, subtitle);
                    break;
                case 19:
                    {
                        string url = ((Track)source).Url != null ? ((Track)source).Url.ToString() : "";
                        byte[] urlbt = Encoding.GetEncoding("utf-16be").GetBytes(url);
                        toatallen = urlbt.Length + 24;
                        byte[] totalLengthBytes = Util.GetBytes(toatallen, 4);
                        byte[] sizeWordBytes = Util.GetBytes(1, 4);
                        byte[] zeroWord = new byte[4];
                        for (int i = 0; i < zeroWord.Length; i++)
                            zeroWord[i] = 0;
                        hohm.Write(tchar, 0, tchar.Length);
                        hohm.Write(lengthhbytes, 0, lengthhbytes.Length);
                        hohm.Write(totalLengthBytes, 0, totalLengthBytes.Length);
                        hohm.Write(byteType, 0, byteType.Length);
                        hohm.Write(sizeWordBytes, 0, sizeWordBytes.Length);
                        hohm.Write(zeroWord, 0, zeroWord.Length);
                        hohm.Write(urlbt, 0, urlbt.Length);
                        return;
                    }
                case 22:
                    {
                        String summary = ((Track)source).Summary != null ? ((Track)source).Summary.ToString() : "";
                        GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, summary);
                        break;
                    }
                case 23:
                    {
                        string ituneskeywords = ((Track)source).Ituneskeywords != null ? ((Track)source).Ituneskeywords.ToString() : "";
                        GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, ituneskeywords);
                        break;
                    }
                case 37:
                    {
                        String podcasturl = ((Track)source).Podcasturl != null ? ((Track)source).Podcasturl.ToString() : "";
                        GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, podcasturl);
                        break;
                    }
                case 100:
                    string listname = ((Playlist)source).Name != null ? ((Playlist)source).Name.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, listname);
                    break;
                case 101:
                    // Smart criteria and smart info are written back unchanged after 8 zero bytes,
                    // with total size data + 24; with no data, no chunk is written.
                    if (((Playlist)source).Smartcriteria != null)
                    {
                        var subunknown1 = new byte[8];
                        for (var i = 0; i < subunknown1.Length; i++)
                        {
                            subunknown1[i] = 0;
                        }
                        var smartCriteria = ((Playlist)source).Smartcriteria;
                        toatallen = smartCriteria.Length + 24;
                        byte[] totalLengthBytes = Util.GetBytes(toatallen, 4);
                        hohm.Write(tchar, 0, tchar.Length);
                        hohm.Write(lengthhbytes, 0, lengthhbytes.Length);
                        hohm.Write(totalLengthBytes, 0, totalLengthBytes.Length);
                        hohm.Write(byteType, 0, byteType.Length);
                        hohm.Write(subunknown1, 0, subunknown1.Length);
                        hohm.Write(smartCriteria, 0, smartCriteria.Length);
                    }
                    break;
                case 102:
                    if (((Playlist)source).Smartinfo != null)
                    {
                        var unknown2 = new byte[8];
                        for (var i = 0; i < unknown2.Length; i++)
                        {
                            unknown2[i] = 0;
                        }
                        var smartInfo = ((Playlist)source).Smartinfo;
                        toatallen = smartInfo.Length + 24;
                        byte[] totalLengthBytes = Util.GetBytes(toatallen, 4);
                        hohm.Write(tchar, 0, tchar.Length);
                        hohm.Write(lengthhbytes, 0, lengthhbytes.Length);
                        hohm.Write(totalLengthBytes, 0, totalLengthBytes.Length);
                        hohm.Write(byteType, 0, byteType.Length);
                        hohm.Write(unknown2, 0, unknown2.Length);
                        hohm.Write(smartInfo, 0, smartInfo.Length);
                    }
                    break;
                case 11:
                    string locatstr = ((Track)source).Localurl != null ? ((Track)source).Localurl.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, locatstr);
                    break;
                case 13:
                    string locat = ((Track)source).Location != null ? ((Track)source).Location.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, locat);
                    break;
                case 300:
                    string podcastTitle = ((Podcast)source).Podcasttitle != null ? ((Podcast)source).Podcasttitle.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, podcastTitle);
                    break;
                case 301:
                    {
                        string albumArtist = ((Artwork)source).Artist != null ? ((Artwork)source).Artist.ToString() : "";
                        GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, albumArtist);
                        break;
                    }
                case 305:
                    // Takes Podcasturl, the property drain fills from subtype 305.
                    string podcastIssue = ((Podcast)source).Podcasturl;
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, podcastIssue);
                    break;
                case 306:
                    string appleStoreMedia = ((Artwork)source).Apptitle != null ? ((Artwork)source).Apptitle.ToString() : "";
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, appleStoreMedia);
                    break;
                case 400:
                    // For subtype 400 the source is the author string itself, not a track.
                    string podcastAuthor = (string)source;
                    GetHOHMData(ref hohm, tchar, lengthhbytes, toatallen, byteType, podcastAuthor);
                    break;
                default:
                    break;
            }
        }

        private MemoryStream WriteHohmField(Track track, int hohmType, ref Int64 totallen)
        {
            // Writes one field into a fresh stream and adds its byte length to the running total
            // that WriteHtim puts into the htim header.
            MemoryStream hohm = new MemoryStream();
            WriteHOHM(ref hohm, track, hohmType);
            totallen += hohm.Length;
            return hohm;
        }

        private void WriteHptm(ref MemoryStream ms, int trackid)
        {
            // Writes a 76-byte playlist item: type, 76 as both header length and total size, 12
            // zero bytes, the track id at offset 24, and 48 zero bytes. The padding is 76 -
            // ms.Length, so ms must be empty on entry.
            char[] bd = "hptm".ToCharArray();
            var tchar = new byte[4];
            for (var i = 0; i < bd.Length; i++)
            {
                tchar[i] = (byte)bd[i];
            }
            ms.Write(tchar, 0, tchar.Length);
            var bd1 = Util.GetBytes(76, 4);
            ms.Write(bd1, 0, bd1.Length);
            ms.Write(bd1, 0, bd1.Length);
            var buls = new byte[12];
            for (var i = 0; i < buls.Length; i++)
            {
                buls[i] = 0;
            }
            ms.Write(buls, 0, buls.Length);
            byte[] bptrackid = new byte[4];
            bptrackid = Util.GetBytes(trackid, 4);
            ms.Write(bptrackid, 0, bptrackid.Length);
            buls = new byte[(Int32)(76 - ms.Length)];
            for (var i = 0; i < buls.Length; i++)
            {
                buls[i] = 0;
            }
            ms.Write(buls, 0, buls.Length);
        }

        private void WriteHtim(ref MemoryStream ms, Track track)
        {
            // ah is the header length of the first recorded chunk whose type is "Htim", or 660
            // when none is found. It must be at least 308 for the padding at the end.
            int ah = 0;
            try
            {
                ah = (from ir in diagnostics where ir.Type == "Htim" select ir).First().Length;
            }
            catch
            {
                ah = 660;
            }
            Int64 toatallen = 0;
            int htimHpnum = 0;
            // The twelve fields are written in this order, and their total byte length builds up
            // in toatallen. Null fields become empty strings, not missing chunks.
            var ms2s = new List<MemoryStream>(){
            WriteHohmField(track, 2, ref toatallen),
            WriteHohmField(track, 3, ref toatallen),
            WriteHohmField(track, 4, ref toatallen),
            WriteHohmField(track, 5, ref toatallen),
            WriteHohmField(track, 6, ref toatallen),
            WriteHohmField(track, 13, ref toatallen),
            WriteHohmField(track, 11, ref toatallen),
            WriteHohmField(track, 19, ref toatallen),
            WriteHohmField(track, 37, ref toatallen),
            WriteHohmField(track, 23, ref toatallen),
            WriteHohmField(track, 18, ref toatallen),
            WriteHohmField(track, 22, ref toatallen)
            };
            MemoryStream hohmm = new MemoryStream();
            foreach (MemoryStream ms2 in ms2s)
            {
                hohmm.Write(ms2.ToArray(), 0, (Int32)ms2.Length);
                ms2.Close();
                ms2.Dispose();
            }
            // The size word covers the header plus its children: with ah 660 and 600 bytes of
            // fields it is 1260, and the child count is 12.
            toatallen += ah;
            htimHpnum = ms2s.Count;
            MemoryStream hmtim = new MemoryStream();
            char[] bd = "htim".ToCharArray();
            var tchar = new byte[4];
            for (var i = 0; i < bd.Length; i++)
            {
                tchar[i] = (byte)bd[i];
            }
            // From here the header follows readHtim's offsets, with zeros in the parts it skips.
            hmtim.Write(tchar, 0, tchar.Length);
            var lengthhbytes = Util.GetBytes(ah, 4);
            hmtim.Write(lengthhbytes, 0, lengthhbytes.Length);
            var totalbytes = Util.GetBytes((Int32)toatallen, 4);
            var hpbytes = Util.GetBytes(htimHpnum, 4);
            hmtim.Write(totalbytes, 0, totalbytes.Length);
            hmtim.Write(hpbytes, 0, hpbytes.Length);
            var trackbytes = Util.GetBytes(track.Trackid, 4);
            hmtim.Write(trackbytes, 0, trackbytes.Length);
            // The word at offset 20, read by readHtim but not stored, is written as 1.
            var blankinf = Util.GetBytes(1, 4);
            hmtim.Write(blankinf, 0, blankinf.Length);
            var unknown1 = new byte[8];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            byte[] datemodified = Util.GetBytes(!string.IsNullOrEmpty(track.Datemodified) ? Convert.ToInt32(track.Datemodified) : 0, 4);
            hmtim.Write(datemodified, 0, datemodified.Length);
            byte[] size = Util.GetBytes(track.Size, 4);
            hmtim.Write(size, 0, size.Length);
            byte[] totaltim = Util.GetBytes((Int32)track.Totaltime, 4);
            hmtim.Write(totaltim, 0, totaltim.Length);
            unknown1 = new byte[10];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            byte[] bd1 = Util.GetBytes(track.Year, 2);
            hmtim.Write(bd1, 0, bd1.Length);
            unknown1 = new byte[2];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            bd1 = Util.GetBytes(track.Bitrate, 2);
            hmtim.Write(bd1, 0, bd1.Length);
            bd1 = Util.GetBytes(track.Samplerate, 2);
            hmtim.Write(bd1, 0, bd1.Length);
            unknown1 = new byte[14];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            var pc0 = track.Playcount;
            var pc1 = Util.GetBytes(pc0, 4);
            hmtim.Write(pc1, 0, pc1.Length);
            unknown1 = new byte[20];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            var lpd0 = track.Lastplaydate;
            var lpd = Util.GetBytes(lpd0, 4);
            hmtim.Write(lpd, 0, lpd.Length);
            unknown1 = new byte[4];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            var ra = Util.GetBytes(track.Rating, 1);
            hmtim.Write(ra, 0, ra.Length);
            unknown1 = new byte[11];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            byte[] dateadded = Util.GetBytes(!string.IsNullOrEmpty(track.Dateadded) ? Convert.ToInt32(track.Dateadded) : 0, 4);
            hmtim.Write(dateadded, 0, dateadded.Length);
            unknown1 = new byte[4];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            var track1 = track.Persistentid != null ? track.Persistentid.ToString() : "";
            byte[] track2 = Encoding.GetEncoding("iso-8859-1").GetBytes(track1);
            // The id is written only when Latin-1 turns it back into exactly 8 bytes.
            // Anything else, including an empty id, gives eight zero bytes.
            if (track2.Length == 8)
            {
                hmtim.Write(track2, 0, track2.Length);
            }
            else
            {
                byte[] track3 = new byte[8];
                for (var i = 0; i < track3.Length; i++)
                {
                    track3[i] = 0;
                }
                hmtim.Write(track3, 0, track3.Length);
            }
            unknown1 = new byte[20];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);

            // The 144 bytes where readHtim finds the video flag and media type are zeros, so new
            // tracks carry neither.
            unknown1 = new byte[144];
            for (var i = 0; i < unknown1.Length; i++)
            {
                unknown1[i] = 0;
            }
            hmtim.Write(unknown1, 0, unknown1.Length);
            // The album id goes to offset 300, where readHtim reads it; an id whose length is not
            // 8 throws.
            if (track.AlbumPersistentid != null)
            {
                byte[] albumpersistentid = track.AlbumPersistentid;
                if (albumpersistentid.Length != 8)
                    throw new Exception("Length of albumpersistentid is not 8!");
                hmtim.Write(albumpersistentid, 0, albumpersistentid.Length);
            }
            else
            {
                var zeroAlbumId = new byte[8];
                for (var i = 0; i < zeroAlbumId.Length; i++)
                {
                    zeroAlbumId[i] = 0;
                }
                hmtim.Write(zeroAlbumId, 0, zeroAlbumId.Length);
            }
            // Zero padding brings the header to ah bytes: 156 + 144 + 8 + (ah - 308), which for
            // 660 is 352 bytes of padding.
            var ba = new byte[ah - 156 - 152];
            for (var i = 0; i < ba.Length; i++)
            {
                ba[i] = 0;
            }
            hmtim.Write(ba, 0, ba.Length);
            // The header comes first, then the field chunks, the order drain expects when reading.
            ms.Write(hmtim.ToArray(), 0, (Int32)hmtim.Length);
            ms.Write(hohmm.ToArray(), 0, (Int32)hohmm.Length);
        }
        #endregion 写入iTunes库数据


        public Boolean IsItlDamage
        {
            // Reports whether the last parse(FileInfo) ended in an exception.
            get { return _isItlDamage; }
            set { _isItlDamage = value; }
        }
    }
}

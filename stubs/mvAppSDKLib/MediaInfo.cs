// Part of the stand-in for the video engine (see MVCoordinatorClass.cs): tells a media file's
// format by its first bytes and reads what can be read from its header without a decoder.
// Pictures: PNG, GIF, BMP, JPEG (size), TIFF. Videos: AVI, MP4/MOV/3GP (length, size), ASF/WMV,
// MPEG program and transport streams. Music: WAV, MP4/M4A (length), MP3 (length at constant bit
// rate), AAC frames, ASF/WMA. What cannot be read keeps the caller's defaults.
using System;
using System.IO;
using System.Text;

namespace mvAppSDKLib
{
    internal static class MediaInfo
    {
        /// <summary>Kinds of source a format can be, as bits 1 &lt;&lt; kind (0 picture, 1 video, 2 music).</summary>
        public const int PICTURE = 1, VIDEO = 2, MUSIC = 4;

        /// <summary>
        /// Fills in width, height, length (seconds) and frame rate where the header gives them, and
        /// returns the kinds the file's format can be (0 for a format not known).
        /// </summary>
        public static int Read(string sFile, ref int nWidth, ref int nHeight, ref double dblDur, ref double dblFps)
        {
            byte[] b = new byte[1 << 20];
            long nLen;
            int n;
            using (FileStream fs = File.OpenRead(sFile))
            {
                nLen = fs.Length;
                n = fs.Read(b, 0, b.Length);
            }
            if (n < 4)
                return 0;

            if (Is(b, 0, "II*\0") || Is(b, 0, "MM\0*"))
                return PICTURE;
            if (b[0] == 0x89 && Is(b, 1, "PNG"))
            {
                nWidth = (int)BE(b, 16, 4);
                nHeight = (int)BE(b, 20, 4);
                return PICTURE;
            }
            if (Is(b, 0, "GIF"))
            {
                nWidth = (int)LE(b, 6, 2);
                nHeight = (int)LE(b, 8, 2);
                return PICTURE;
            }
            if (Is(b, 0, "BM"))
            {
                nWidth = (int)LE(b, 18, 4);
                nHeight = Math.Abs((int)LE(b, 22, 4));
                return PICTURE;
            }
            if (b[0] == 0xFF && b[1] == 0xD8)
            {
                // JPEG: walk the segments to the first start-of-frame marker.
                for (int i = 2; i + 9 < n && b[i] == 0xFF; i += 2 + (int)BE(b, i + 2, 2))
                {
                    int m = b[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        nHeight = (int)BE(b, i + 5, 2);
                        nWidth = (int)BE(b, i + 7, 2);
                        break;
                    }
                }
                return PICTURE;
            }
            if (Is(b, 0, "RIFF") && Is(b, 8, "AVI ") && Is(b, 24, "avih"))
            {
                double usPerFrame = LE(b, 32, 4);
                if (usPerFrame > 0)
                {
                    dblFps = 1e6 / usPerFrame;
                    dblDur = LE(b, 48, 4) * usPerFrame / 1e6;
                }
                nWidth = (int)LE(b, 64, 4);
                nHeight = (int)LE(b, 68, 4);
                return VIDEO;
            }
            if (Is(b, 0, "RIFF") && Is(b, 8, "WAVE"))
            {
                long nByteRate = LE(b, 28, 4);
                if (nByteRate > 0)
                    dblDur = (nLen - 44) / (double)nByteRate;
                return MUSIC;
            }
            // MP4/MOV: a file type box, or a movie, data or padding box first (older QuickTime).
            if (Is(b, 4, "ftyp") || Is(b, 4, "moov") || Is(b, 4, "mdat") || Is(b, 4, "wide") || Is(b, 4, "free"))
            {
                ReadMp4(sFile, ref nWidth, ref nHeight, ref dblDur);
                return VIDEO | MUSIC;
            }
            // ASF (WMV, WMA), then MPEG program and transport streams (a 188-byte packet, or 192 in M2TS).
            if (b[0] == 0x30 && b[1] == 0x26 && b[2] == 0xB2 && b[3] == 0x75)
                return VIDEO | MUSIC;
            if ((b[0] == 0 && b[1] == 0 && b[2] == 1 && b[3] == 0xBA) || (b[0] == 0x47 && b[188] == 0x47 && b[376] == 0x47) || (b[4] == 0x47 && b[196] == 0x47 && b[388] == 0x47))
                return VIDEO;
            // MP3 or AAC frames: skip an ID3 tag, then take the bit rate of the first MPEG-1 layer III frame.
            int f = Is(b, 0, "ID3") ? (int)((b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) + 10) : 0;
            if (f + 4 >= n || b[f] != 0xFF || (b[f + 1] & 0xF0) != 0xF0)
                return 0;
            int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
            int nRate = (b[f + 1] & 0x0E) == 0x0A ? kbps[b[f + 2] >> 4] : 0;
            if (nRate > 0)
                dblDur = (nLen - f) * 8.0 / (nRate * 1000);
            return MUSIC;
        }

        /// <summary>
        /// MP4/MOV: length from the movie header (mvhd), size from the first track header (tkhd)
        /// that has one. Top-level boxes are walked, so a movie box at the end of the file is found.
        /// </summary>
        private static void ReadMp4(string sFile, ref int nWidth, ref int nHeight, ref double dblDur)
        {
            using (FileStream fs = File.OpenRead(sFile))
            {
                byte[] h = new byte[16];
                for (long p = 0; p + 8 <= fs.Length; )
                {
                    fs.Position = p;
                    fs.Read(h, 0, 16);
                    long nSize = BE(h, 0, 4);
                    if (nSize == 1)
                        nSize = BE(h, 8, 8);
                    else if (nSize == 0)
                        nSize = fs.Length - p;
                    if (nSize < 8)
                        return;
                    if (Is(h, 4, "moov"))
                    {
                        byte[] m = new byte[Math.Min(nSize, 1 << 24)];
                        fs.Position = p;
                        int n = fs.Read(m, 0, m.Length);
                        for (int i = 4; i + 40 < n; i++)
                        {
                            if (Is(m, i, "mvhd"))
                            {
                                int o = i + (m[i + 4] == 1 ? 24 : 16);
                                long nScale = BE(m, o, 4);
                                long nDur = m[i + 4] == 1 ? BE(m, o + 4, 8) : BE(m, o + 4, 4);
                                if (nScale > 0)
                                    dblDur = nDur / (double)nScale;
                            }
                            else if (Is(m, i, "tkhd") && nWidth == 0)
                            {
                                int o = i + (m[i + 4] == 1 ? 92 : 80);
                                if (o + 8 > n)
                                    break;
                                nWidth = (int)(BE(m, o, 4) >> 16);
                                nHeight = (int)(BE(m, o + 4, 4) >> 16);
                            }
                        }
                        return;
                    }
                    p += nSize;
                }
            }
        }

        private static bool Is(byte[] b, int i, string s)
        {
            return i + s.Length <= b.Length && Encoding.ASCII.GetString(b, i, s.Length) == s;
        }

        private static long BE(byte[] b, int i, int n)
        {
            long v = 0;
            for (int k = 0; k < n; k++)
                v = v << 8 | b[i + k];
            return v;
        }

        private static long LE(byte[] b, int i, int n)
        {
            long v = 0;
            for (int k = n - 1; k >= 0; k--)
                v = v << 8 | b[i + k];
            return v;
        }
    }
}

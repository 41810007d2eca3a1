// Stand-in for the maker's ManagedWavHelpers library, which can't be had: only the fields and
// the method that Job's AddWAVInfoFile uses, reading the RIFF/WAVE header itself.
using System;
using System.IO;
using System.Text;

namespace ManagedWavHelpers
{
    /// <summary>
    /// The format of one WAV file, read from its 'fmt ' and 'data' chunks.
    /// </summary>
    public class WavFileInfo
    {
        public ushort m_wFormatTag;
        public ushort m_nChannels;
        public uint   m_dwChannelMask;
        public uint   m_nSamplesPerSec;
        public uint   m_nAvgBytesPerSec;
        public ushort m_nBlockAlign;
        public ushort m_wBitsPerSample;
        public uint   m_nNumFrames;

        private const ushort WAVE_FORMAT_EXTENSIBLE = 0xFFFE;

        /// <summary>
        /// Sets every field from the file's header. Returns false, without throwing, when the file
        /// is not RIFF/WAVE or lacks a 'fmt ' or 'data' chunk.
        /// </summary>
        public bool GetFileInfo(string in_path)
        {
            m_wFormatTag = m_nChannels = m_nBlockAlign = m_wBitsPerSample = 0;
            m_dwChannelMask = m_nSamplesPerSec = m_nAvgBytesPerSec = m_nNumFrames = 0;

            bool bFoundFmt = false;
            long dataSize = -1;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(in_path)))
                {
                    if (ReadId(reader) != "RIFF")
                        return false;
                    reader.ReadUInt32();
                    if (ReadId(reader) != "WAVE")
                        return false;

                    Stream stream = reader.BaseStream;
                    while (stream.Position + 8 <= stream.Length && !(bFoundFmt && dataSize >= 0))
                    {
                        string id = ReadId(reader);
                        uint size = reader.ReadUInt32();
                        // Chunks are padded to an even size.
                        long next = stream.Position + size + (size & 1);

                        if (id == "fmt ")
                        {
                            m_wFormatTag = reader.ReadUInt16();
                            m_nChannels = reader.ReadUInt16();
                            m_nSamplesPerSec = reader.ReadUInt32();
                            m_nAvgBytesPerSec = reader.ReadUInt32();
                            m_nBlockAlign = reader.ReadUInt16();
                            m_wBitsPerSample = reader.ReadUInt16();
                            // The extension: cbSize, valid bits per sample, then the channel mask.
                            if (m_wFormatTag == WAVE_FORMAT_EXTENSIBLE && size >= 24)
                            {
                                reader.ReadUInt32();
                                m_dwChannelMask = reader.ReadUInt32();
                            }
                            bFoundFmt = true;
                        }
                        else if (id == "data")
                        {
                            dataSize = size;
                        }
                        stream.Position = next;
                    }
                }
            }
            catch (EndOfStreamException)
            {
                return false;
            }

            if (!bFoundFmt || dataSize < 0)
                return false;
            if (m_nBlockAlign != 0)
                m_nNumFrames = (uint)(dataSize / m_nBlockAlign);
            return true;
        }

        private static string ReadId(BinaryReader in_reader)
        {
            return Encoding.ASCII.GetString(in_reader.ReadBytes(4));
        }
    }
}

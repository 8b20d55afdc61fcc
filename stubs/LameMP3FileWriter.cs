// Stand-in for the NAudio.Lame package: an MP3 writer that hands 16-bit PCM to the LAME library
// (libmp3lame.dll beside the exe on Windows, Debian's libmp3lame.so.0 under Mono via Stubs.dll.config).
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    public enum LAMEPreset
    {
        // LAME's own preset number: an average bitrate of 16 kbit/s.
        ABR_16 = 16
    }

    public class LameMP3FileWriter : Stream
    {
        const string LameDll = "libmp3lame";

        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr lame_init();
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_set_brate(IntPtr gfp, int brate);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_set_preset(IntPtr gfp, int preset);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_init_params(IntPtr gfp);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] pcm, int nsamples, byte[] mp3buf, int mp3bufSize);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_encode_flush(IntPtr gfp, byte[] mp3buf, int size);
        [DllImport(LameDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int lame_close(IntPtr gfp);

        IntPtr lame;
        readonly Stream output;
        readonly bool ownsOutput;
        readonly int blockAlign;
        bool flushed;

        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate, object id3)
            : this(outStream, false, format)
        {
            lame_set_brate(lame, bitRate);
            lame_init_params(lame);
        }

        public LameMP3FileWriter(string outFileName, WaveFormat format, LAMEPreset quality, object id3)
            : this(File.Create(outFileName), true, format)
        {
            lame_set_preset(lame, (int)quality);
            lame_init_params(lame);
        }

        LameMP3FileWriter(Stream outStream, bool ownsStream, WaveFormat format)
        {
            output = outStream;
            ownsOutput = ownsStream;
            blockAlign = format.BlockAlign;
            lame = lame_init();
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_num_channels(lame, format.Channels);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int samples = count / blockAlign;
            short[] pcm = new short[count / 2];
            Buffer.BlockCopy(buffer, offset, pcm, 0, count);
            byte[] mp3 = new byte[samples * 5 / 4 + 7200];
            int written = lame_encode_buffer_interleaved(lame, pcm, samples, mp3, mp3.Length);
            output.Write(mp3, 0, written);
        }

        // Writes the encoder's last frames; the MP3 in the output is complete after this.
        public override void Flush()
        {
            if (flushed)
                return;
            flushed = true;
            byte[] mp3 = new byte[7200];
            int written = lame_encode_flush(lame, mp3, mp3.Length);
            output.Write(mp3, 0, written);
        }

        protected override void Dispose(bool disposing)
        {
            if (lame != IntPtr.Zero)
            {
                Flush();
                lame_close(lame);
                lame = IntPtr.Zero;
                if (ownsOutput)
                    output.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

using System;
using System.IO;
using NAudio.Wave;
using Xunit;

namespace ElNotes.Tests
{
    public class VoiceNoteEncodingTests
    {
        // A one-second 440 Hz tone in the format NoteViewModel records: 44100 Hz, stereo, 16-bit.
        static MemoryStream MakeToneWav()
        {
            var ms = new MemoryStream();
            var writer = new WaveFileWriter(ms, new WaveFormat(44100, 2));
            for (int i = 0; i < 44100; i++)
            {
                float sample = 0.25f * (float)Math.Sin(2 * Math.PI * 440 * i / 44100.0);
                writer.WriteSample(sample);
                writer.WriteSample(sample);
            }
            // Flush, not Dispose: the writer would close the stream, as in NoteViewModel.StopRecording.
            writer.Flush();
            return ms;
        }

        static byte[] Encode(int bitrateIndex)
        {
            Properties.Settings.Default.Bitrate = bitrateIndex;
            var ms = MakeToneWav();
            return NoteViewModel.ConvertWavStreamToMp3Buffer(ref ms);
        }

        [Fact]
        public void ConvertWavStreamToMp3BufferGivesMp3FramesAndAHigherBitrateGivesMore()
        {
            int saved = Properties.Settings.Default.Bitrate;
            try
            {
                byte[] low = Encode(1);   // 16 kbit/s
                byte[] high = Encode(6);  // 128 kbit/s

                foreach (byte[] mp3 in new[] { low, high })
                {
                    Assert.True(mp3.Length > 2);
                    Assert.Equal(0xFF, mp3[0]);
                    Assert.Equal(0xE0, mp3[1] & 0xE0);
                }
                Assert.True(high.Length > low.Length, $"{high.Length} bytes at index 6, {low.Length} at index 1");
            }
            finally
            {
                Properties.Settings.Default.Bitrate = saved;
            }
        }
    }
}

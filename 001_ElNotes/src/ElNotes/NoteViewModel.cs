/*
 * Backs the window for creating a note: it takes the parent view model's current note and category
 * list and, for audio notes, starts capturing microphone input into an in-memory WAV stream as
 * soon as it is constructed. Captured buffers are only written while IsRecButtonPressed is true,
 * and a timer can ask the user whether to go on once recording time passes a configured limit.
 * StopRecording encodes the WAV stream to MP3 bytes in the note's Data and releases the capture
 * objects. AddNote calls it first, then hands the note to the parent view model and updates its
 * selection.
 */
using ELLocalization;
using NAudio.Wave;
using NAudio.Lame;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace ElNotes
{
    public class NoteViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate lets NotifyPropertyChanged raise the event without a
        /// null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void NotifyPropertyChanged(string propertyName) {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// WaveSource, WaveFile and RecTimer are created only for audio notes; StopRecording sets
        /// the first two back to null.
        /// </summary>
        WaveIn WaveSource;
        WaveFileWriter WaveFile;
        MemoryStream WaveFileMS;

        MyLocalization Dict;

        bool _recbuttonpressed;
        /// <summary>
        /// Acts as the gate in waveSource_DataAvailable: buffers arriving while it is false are
        /// dropped, so capture runs the whole time but only pressed spans are kept.
        /// </summary>
        public bool IsRecButtonPressed
        {
            get { return _recbuttonpressed; }
            set
            {
                _recbuttonpressed = value;
                NotifyPropertyChanged("IsRecButtonPressed");
            }
        }

        MyTimer RecTimer;

        ViewModel parentVM;
        Note _currenttnote;
        public Note CurrentNote
        {
            get { return _currenttnote; }
            set { _currenttnote = value; }
        }
        ObservableCollection<Category> _categories;
        public ObservableCollection<Category> Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        /// <summary> Создать новую заметку </summary>
        public NoteViewModel(ViewModel vm, System.Windows.Input.Key hotkey)
        {
            parentVM = vm;
            this.CurrentNote = parentVM.CurrentNote;
            this.HotKey = hotkey;
            Dict = (MyLocalization)Application.Current.Resources["LDict"];

            this.CloseAfterRec = false;
            // The category with Id 1 is left out of the choices offered for the new note.
            this.Categories = new ObservableCollection<Category>(parentVM.Categories.Where(c => c.Id != 1));

            if (this.CurrentNote.NType == NoteTypes.Audio)
            {
                RecTimer = new MyTimer();
                RecTimer.Interval = TimeSpan.FromSeconds(5);
                RecTimer.Tick = OnOutOfRecTimeEvent;

                WaveSource = new WaveIn();
                WaveSource.DeviceNumber = 0;
                WaveSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);

                // 44100 Hz, 2 channels and NAudio's default 16 bits give 44100 × 2 × 2 = 176,400
                // bytes per second, about 10.6 MB per minute, all held in WaveFileMS.
                WaveSource.WaveFormat = new WaveFormat(44100, 2);

                WaveFileMS = new MemoryStream();
                WaveFile = new WaveFileWriter(WaveFileMS, WaveSource.WaveFormat);

                WaveSource.StartRecording();
            }
        }

        // это происходит когда люди забывают остановить запись по F1
        void OnOutOfRecTimeEvent(object sender, EventArgs args)
        {
            // LimitRecTime is in minutes; with a value of 10, the prompt appears on the first tick
            // after TotalTime passes 10 minutes.
            if (RecTimer.TotalTime > TimeSpan.FromMinutes(Properties.Settings.Default.LimitRecTime))
            {
                // Clearing the flag before the modal box stops writing while it is open; the data
                // handler then resets and stops RecTimer, so after Yes the count starts again with
                // the next recorded buffer.
                IsRecButtonPressed = false;
                if (MessageBox.Show(Dict.Dict["TimeLimitExceededMessageText"], "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    IsRecButtonPressed = true;
                }
            }
        }

        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (IsRecButtonPressed)
            {
                // The limit timer is started only when limiting is enabled and no hotkey was given
                // (Key.NoName).
                if (Properties.Settings.Default.IsLimitRecTime && HotKey == Key.NoName &&
                   !RecTimer.isRunning)
                {
                    RecTimer.Start();
                }
                WaveFile.Write(e.Buffer, 0, e.BytesRecorded);
            }
            else if (RecTimer.isRunning)
            {
                // Releasing the button resets the timer, so the limit applies to one continuous
                // press.
                RecTimer.Reset();
                RecTimer.Stop();
            }
        }

        void waveSource_RecordingStopped(object sender, EventArgs e)
        {
            WaveSource.Dispose();
            WaveSource = null;
            WaveFile.Close();
            WaveFile = null;
        }

        public void StopRecording()
        {
            if (this.CurrentNote.NType == NoteTypes.Audio)
            {
                // After a first call both fields are null, so a second call skips encoding and
                // leaves Data as it was.
                if (WaveSource != null && WaveFile != null)
                {
                    // Flush brings the WAV header's lengths up to date so WaveFileReader can parse
                    // the stream; encoding comes before Close because closing the writer also
                    // disposes WaveFileMS.
                    WaveFile.Flush();
                    this.CurrentNote.Data = ConvertWavStreamToMp3Buffer(ref WaveFileMS);

                    WaveSource.Dispose();
                    WaveSource = null;
                    WaveFile.Close();
                    WaveFile = null;
                }
                IsRecButtonPressed = false;

                if (RecTimer != null && RecTimer.isRunning)
                {
                    RecTimer.Reset();
                    RecTimer.Stop();
                }
            }
        }

        /// <summary> Попытаться сохранить заметку </summary>
        /// <returns> Возвращает true, если заметка успешно сохранена </returns> 
        public bool AddNote()
        {
            // Stopping first puts the encoded MP3 into Data before the note is saved.
            this.StopRecording();

            this.CurrentNote.Title = CurrentNote.Title.Trim();

            Note n;
            n = parentVM.AddNote(CurrentNote);
            // A null result from the parent view model means the note was not saved.
            if (n == null)
            {
                MessageBox.Show(Dict.Dict["ErrorSaveNoteInDBMessageText"]);
                return false;
            }
            if (parentVM.SelectedCategory.Id != 1)
            {
                parentVM.SelectedCategory = CurrentNote.NCategory;
            }
            else parentVM.SelectedCategory = parentVM.SelectedCategory;

            parentVM.SelectedNote = CurrentNote;
            parentVM.SelectedNote.Data = null;
            // это чтобы у СЕЛЕКТЕД НОТ русало PropertyChanged, а иначе отображение заметки не обновится
            return true;
        }

        public static void ConvertWavStreamToMp3File(ref MemoryStream ms, string savetofilename)
        {
            // The writer leaves the stream positioned at its end, so it must be rewound before
            // reading.
            ms.Seek(0, SeekOrigin.Begin);

            using (MemoryStream outMs = new MemoryStream())
            using (WaveFileReader rdr = new WaveFileReader(ms))
            using (LameMP3FileWriter wtr = new LameMP3FileWriter(savetofilename,
                                           rdr.WaveFormat,
                                           LAMEPreset.ABR_16, null))
                rdr.CopyTo(wtr);
        }

        public static byte[] ConvertWavStreamToMp3Buffer(ref MemoryStream ms)
        {
            ms.Seek(0, SeekOrigin.Begin);
            int mp3Bitrate = 0;
            // Maps the stored index 0–6 to a bitrate in kbps; for example, index 3 encodes at 48
            // kbps.
            switch (Properties.Settings.Default.Bitrate)
            {
                case 0: mp3Bitrate = 8; break;
                case 1: mp3Bitrate = 16; break;
                case 2: mp3Bitrate = 32; break;
                case 3: mp3Bitrate = 48; break;
                case 4: mp3Bitrate = 64; break;
                case 5: mp3Bitrate = 96; break;
                case 6: mp3Bitrate = 128; break;
            }

            using (MemoryStream outMs = new MemoryStream())
            using (WaveFileReader rdr = new WaveFileReader(ms))
            using (LameMP3FileWriter wtr = new LameMP3FileWriter(outMs,
                                           rdr.WaveFormat, mp3Bitrate, null))
            {
                rdr.CopyTo(wtr);
                rdr.Flush();
                wtr.Flush();
                outMs.Flush();
                // ToArray copies the whole buffer whatever the stream position.
                return outMs.ToArray();
            }
            
        }

        /// <summary>
        /// Key.NoName means no hotkey, which is the only case where the recording time limit is
        /// enforced.
        /// </summary>
        public Key HotKey { get; set; }
        /// <summary>
        /// Set to false in the constructor and not read in this class.
        /// </summary>
        public bool CloseAfterRec { get; set; }
    }
}

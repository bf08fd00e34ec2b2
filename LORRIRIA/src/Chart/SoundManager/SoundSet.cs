/*
 * Keeps the list of alert sound names and plays the selected one through the Windows winmm API.
 * Names come from .wav files in the relative "Alerts" folder and in
 * Core.CustomAlertSoundsDirectory. TryAddSound puts user files into the custom folder, converting
 * MP3 to WAV, and TryRemoveSound deletes only custom files. CheckFilePath finds the selected
 * name's path and stores it. PlaySound then sets the device volume and queues a thread-pool loop
 * that plays the stored file TimesToRepeat times.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using NAudio.Wave;

namespace LORRIRIA.Chart.SoundManager
{
    public class SoundSet
    {
        #region Imports

        [DllImport("winmm.dll", EntryPoint="PlaySound")]
        private static extern bool PlaySound(string pszsound, UIntPtr hmod, uint fdwSound);

        [DllImport("winmm.dll")]
        public static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll")]
        public static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        #endregion

        #region Fields

        private const uint SND_ASYNC = 0x1;
        private const uint SND_SYNC = 0x0 ;
        private const uint SND_FILENAME = 0x00020000;
        private const uint SND_NODEFAULT = 0x00000002;
        public const int MM_MCINOTIFY = 0x3B9;

        private String _selectedSound;
        private Double _volumeLevel = 100;
        private Int32 _timesToRepeat = 1;
        private Boolean _isNowPlaying = false;
        private String _selectedSoundPath = string.Empty;

        #endregion

        #region Properties

        public ObservableCollection<String> SoundSource
        {
            get;
            set;
        }

        public String SelectedSound
        {
            get
            {
                return this._selectedSound;
            }
            set
            {
                // A new name invalidates the stored path; CheckFilePath must find it again before
                // anything is played.
                if(this._selectedSound != value){
                    this._selectedSound = value;
                    this._selectedSoundPath = string.Empty;
                }
            }
        }

        public Double VolumeLevel
        {
            get{ return _volumeLevel;}
            set
            {
                // Volume changes take effect on the wave output device at once, not only on the
                // next play.
                if (this._volumeLevel != value)
                {
                    this._volumeLevel = value;
                    SetVolume();
                }
            }
        }

        public Int32 TimesToRepeat
        {
            get { return _timesToRepeat; }
            set { _timesToRepeat = value; }
        }

        #endregion

        #region Constructors

        public SoundSet()
        {
            this.SoundSource = new ObservableCollection<string>();
            // Built-in sounds are listed first, then custom ones, so the first built-in sound
            // becomes the default selection when one exists. A name present in both folders is
            // listed twice.
            if (Directory.Exists("Alerts"))
            {
                foreach (String file in Directory.GetFiles("Alerts", "*.wav"))
                {
                    this.SoundSource.Add(Path.GetFileNameWithoutExtension(file));
                }               
            }

            if (Directory.Exists(Core.CustomAlertSoundsDirectory))
            {
                foreach (var file in Directory.GetFiles(Core.CustomAlertSoundsDirectory, "*.wav"))
                {
                    this.SoundSource.Add(Path.GetFileNameWithoutExtension(file));
                }
            }

            if (this.SoundSource.Count > 0)
                this.SelectedSound = this.SoundSource.FirstOrDefault();
        }

        #endregion 

        #region Methods

        private static string MP3_EXT = ".mp3";
        private static string WAV_EXT = ".wav";
        #region File managment

        private static void Mp3ToWav(String mp3File, String outputFile)
        {
            using (Mp3FileReader reader = new Mp3FileReader(mp3File))
            {
                WaveFileWriter.CreateWaveFile(outputFile, reader);
            }
        }

        public static SoundSet GetDefault()
        {
            return new SoundSet();
        }

        /// <summary>
        /// Like the constructor, this skips a folder that does not exist.
        /// </summary>
        public void CheckSoundsExisting()
        {
            // Replaces the collection object itself rather than clearing it, so anything bound to
            // the old instance keeps the old list.
            SoundSource = new ObservableCollection<string>();           
            if (Directory.Exists("Alerts"))
            foreach (String file in Directory.GetFiles("Alerts", "*.wav"))
            {
                this.SoundSource.Add(Path.GetFileNameWithoutExtension(file));
            }
            
            if (Directory.Exists(Core.CustomAlertSoundsDirectory))
            foreach (var file in Directory.GetFiles(Core.CustomAlertSoundsDirectory, "*.wav"))
            {
                this.SoundSource.Add(Path.GetFileNameWithoutExtension(file));
            }

            // CheckFilePath also refreshes the stored path when the current selection still
            // exists.
            if (!CheckFilePath())
                SelectedSound = null;
        }

        /// <summary>
        /// Returns an empty string on success and a message text on any refusal or failure.
        /// </summary>
        public string TryAddSound(String fullFileName)
        {
            String messageBoxText = String.Empty;          
            String ext = Path.GetExtension(fullFileName);           
            
            FileInfo info = new FileInfo(fullFileName);
            // The size limit is 409600 bytes. It is checked before the extension, so an oversized
            // file of any type gets the size message.
            if (info.Length > 400*1024)
            {
                messageBoxText = "File size should be less than 400 kB.";
                return messageBoxText;
            }

            if (!String.IsNullOrEmpty(ext) && (ext.Equals(MP3_EXT, StringComparison.InvariantCultureIgnoreCase) || ext.Equals(WAV_EXT, StringComparison.InvariantCultureIgnoreCase)))
            {
                String fileName = Path.GetFileNameWithoutExtension(fullFileName);
                // The name check is exact and case-sensitive against the current list.
                if (SoundNameExist(fileName))
                {
                    messageBoxText = "Sound with the same name alredy exist.Please rename file before adding.";
                return messageBoxText;   
                }

                if (ext.Equals(MP3_EXT, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        string outputFile = Path.Combine(Core.CustomAlertSoundsDirectory, fileName + WAV_EXT);
                        // An MP3 is stored as a WAV of the same base name, because listing and
                        // playing only look at .wav files.
                        Mp3ToWav(fullFileName, outputFile);
                    }
                    catch { return "Sound file could not be added."; }
                   
                }
                else
                {
                    try
                    {
                        string path = Path.Combine(Core.CustomAlertSoundsDirectory, Path.GetFileName(fullFileName));
                        // File.Copy does not overwrite, so an existing file with that name lands
                        // in the catch and returns the failure message.
                        File.Copy(fullFileName, path);
                    }
                    catch { return "Sound file could not be added."; }
                }
                
                // The name is added only after conversion or copying succeeded.
                this.SoundSource.Add(fileName);
            }                
            else
            {
                messageBoxText = "Not supported audio format. Please select .mp3 or .wav file.";               
            }
           
            return messageBoxText;
        }

        public string TryRemoveSound(String fileNameWithoutExtension)
        {
            string messageBoxText = string.Empty;
            // Any name that matches a file in the built-in folder is refused, even if a custom
            // file with the same name exists.
            String defaultFile = !Directory.Exists("Alerts") ? null : Directory.GetFiles("Alerts", "*.wav").FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == fileNameWithoutExtension);
            if (defaultFile != null)
            {
                messageBoxText = "Default sound can not be removed.";
                return messageBoxText;    
            }
            
            String customFile = !Directory.Exists(Core.CustomAlertSoundsDirectory) ? null : Directory.GetFiles(Core.CustomAlertSoundsDirectory, "*.wav").FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == fileNameWithoutExtension);                      
            // The dialog is shown only when a custom file matches. Answering No, or finding no
            // file, returns an empty string, just like a successful removal.
            if (customFile != null && MessageBox.Show("Are you sure you want to remove sound?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)           
            {
                try
                {
                    // If the delete throws, the error is swallowed and the name stays in the list.
                    File.Delete(customFile);
                    this.SoundSource.Remove(fileNameWithoutExtension);
                }
                catch { }
            }
            return messageBoxText;
        }
        #endregion

        #region Playing

        public void PlaySound()
        {
            // CheckFilePath must run first because it stores the path that DoPlaying plays.
            if (CheckFilePath())
            {
                SetVolume();
                if (!this._isNowPlaying)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.DoPlaying), null);
            }
        }

        private Boolean SoundNameExist(String fileName)
        {
            return this.SoundSource.FirstOrDefault(x => x == fileName) != null;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread. Without SND_ASYNC, each PlaySound call blocks until the
        /// sound ends, so repeats play one after another.
        /// </summary>
        private void DoPlaying(object o)
        {
            this._isNowPlaying = true;

            int counter = 0;
            // The count is read once at the start. With 3 the loop plays three times; with 0 or a
            // negative value it plays nothing.
            int timesToRepeat = this.TimesToRepeat;
            
            while (counter++ < timesToRepeat)
            {
                this.SetVolume();

                SoundSet.PlaySound(_selectedSoundPath, UIntPtr.Zero, SND_FILENAME | SND_NODEFAULT);
            }

            _isNowPlaying = false;
        }

        /// <summary>
        /// Looks in the built-in folder first, so a built-in file wins over a custom one with the
        /// same name. The stored path is left unchanged when neither exists.
        /// </summary>
        private Boolean CheckFilePath()
        {
            bool fileExist = false;

            String filePath = Path.Combine("Alerts", string.Format("{0}.wav", SelectedSound));
            if (File.Exists(filePath))
            {
                _selectedSoundPath = filePath;
                fileExist = true;
            }
            else
            {
                filePath = Path.Combine(Core.CustomAlertSoundsDirectory, string.Format("{0}.wav", SelectedSound));
                if (File.Exists(filePath))
                {
                    _selectedSoundPath = filePath;
                    fileExist = true;
                }
            }

            return fileExist;         
        }

        private void SetVolume()
        {
            // VolumeLevel is scaled from 0–100 to about 0–65535. The value goes into both 16-bit
            // halves, the low word for the left channel and the high word for the right. For
            // example, 50 gives 32750 (0x7FEE), sent as 0x7FEE7FEE.
            UInt32 volumeLeft = (UInt32)(655 * this.VolumeLevel);
            UInt32 volumeRight = (volumeLeft & 0x0000ffff) | (volumeLeft << 16);

            SoundSet.waveOutSetVolume(IntPtr.Zero, volumeRight);
        }
        #endregion

        #endregion  
    }
}

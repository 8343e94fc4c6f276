using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// A list of NSSpeaker objects. Used for testing by adding NSSpeakers to the list
    /// as speakers are discovered.
    /// </summary>
    public class NSSpeakerList : List<NSSpeaker>
    {
        
        public NSSpeakerList()
        {
            
        }
    }

    /// <summary>
    /// A class used to store speaker information
    /// </summary>
    public class NSSpeaker
    {
        private ENahimicSetting nsAudioChannelSetting;
        public ENahimicSetting NSAudioChannelSetting
        {
            get { return nsAudioChannelSetting; }
            set
            {
                nsAudioChannelSetting = value;
                // Setting the channel also loads its default, minimum and maximum angles from the
                // settings object and converts them from degrees to radians. For example, 90
                // becomes about 1.5708.
                float nsSpeakerDefaultAngle, nsSpeakerMinAngle, nsSpeakerMaxAngle = 0;
                NahimicSettingsBaseControl.UseNahimicSettings();
                NahimicSettingsBaseControl.s_NahimicSettings.GetFloatTraits(NSAudioChannelSetting, out nsSpeakerDefaultAngle, out nsSpeakerMinAngle, out nsSpeakerMaxAngle);
                NahimicSettingsBaseControl.ReleaseNahimicSettings();

                NSMinimumAngle = nsSpeakerMinAngle * (Math.PI / 180);
                NSMaximumAngle = nsSpeakerMaxAngle * (Math.PI / 180);
                NSDefaultAngle = nsSpeakerDefaultAngle * (Math.PI / 180);
            }
        }

        private NahimicAudioPlayer audioPlayer;

        /// <summary>
        /// The audio mask that will be associated with the audio  that is played
        /// via this speaker object
        /// </summary>
        public EAudioMask NSAudioMask { get; set; }

        /// <summary>
        /// The file path to the audio file that is associated with the speaker
        /// </summary>
        public string NSAudioFile { get; set; }

        /// <summary>
        /// The file path for the looped audio that is assoicated with the speaker
        /// </summary>
        public string NSLoopedAudioFile { get; set; }

        /// <summary>
        /// the minimum angle that the speaker can be set to
        /// </summary>
        public double NSMinimumAngle { get; set; }

        /// <summary>
        /// the maximum angle that the speaker can be set to
        /// </summary>
        public double NSMaximumAngle { get; set; }

        /// <summary>
        /// the default angle that the speaker can be set to
        /// </summary>
        public double NSDefaultAngle { get; set; }

        /// <summary>
        /// The current angle. This value changes depending io the user interaction with the speaker object
        /// </summary>
        public double NSAngle { get; set; }

        /// <summary>
        /// The multimedia device id. Used to link the NSSpeaker to an audio device
        /// </summary>
        public string MMDeviceId { get; set; }

        /// <summary>
        /// The button associated with this NSSpeaker object
        /// </summary>
        public NahimicSettingsSpeakerButton NSSpeakerButton { get; set; }

        /// <summary>
        /// This counter is static, so it is shared by every speaker. It counts playbacks started
        /// and not yet stopped.
        /// </summary>
        private static int numAudioPlay; 
        private static readonly object numAudioPlayLock = new object();
        
        /// <summary>
        /// We can run tests with mulitple speaker models running at the same time.
        /// This constructor will create our NahimicAudioPlayer object that will 
        /// be used for spatialized audio tests.
        /// </summary>
        public NSSpeaker()
        {
            audioPlayer = new NahimicAudioPlayer();
        }

        /// <summary>
        /// Overiding the equal function for the NSSpeaker. This is used
        /// to determine whether the correct speaker button was clicked
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality and the hash both depend only on the audio channel setting. Two speakers
            // for the same channel are equal whatever their files or device.
            return ((NSSpeaker)obj).NSAudioChannelSetting.Equals(NSAudioChannelSetting);
        }

        public override int GetHashCode()
        {
            return NSAudioChannelSetting.GetHashCode();
        }

        public void Play()
        {
            try
            {
                // The old player is stopped, then disposed and replaced. Each call gets a fresh
                // player, so the stop handler is attached once per player. The lock is on the old
                // instance, and later locks use the new one.
                audioPlayer.Stop();
                lock (audioPlayer)
                {
                    audioPlayer.Dispose();
                    audioPlayer = new NahimicAudioPlayer();
                    audioPlayer.IsLooped = false;
                    audioPlayer.SetMMDevice(MMDeviceId);
                    audioPlayer.Load(NSAudioFile);
                    // Subscribe before Play so the stop event of this playback is seen.
                    audioPlayer.AudioStopped += NahimicAudioPlayer_AudioStopped;
                    // The counter and button change only when Play reports success.
                    bool audPlay = audioPlayer.Play();
                    if (true == audPlay)
                        audioStarted();
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Plays the looped audio for the exisiting speaker.
        /// Looped audio explains how to set the speaker to the desired angle.
        /// </summary>
        public void StartLoopAudio()
        {
            try
            {
                // With no looped file, the method returns and any current playback keeps running.
                if (null == NSLoopedAudioFile)
                    return;

                audioPlayer.Stop();
                lock (audioPlayer)
                {
                    audioPlayer.Dispose();
                    audioPlayer = new NahimicAudioPlayer();
                    audioPlayer.IsLooped = true;
                    audioPlayer.SetMMDevice(MMDeviceId);
                    audioPlayer.Load(NSLoopedAudioFile);
                    audioPlayer.AudioStopped += NahimicAudioPlayer_AudioStopped;
                    bool audPlay = audioPlayer.Play();
                    if (true == audPlay)
                        audioStarted();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops the current looped audio.
        /// This is fired when the use taps on the speaker.
        /// </summary>
        public void StopLoopAudio()
        {
            try
            {
                lock (audioPlayer)
                {
                    audioPlayer.Stop();
                }
            }
            catch (Exception)
            {
                
            }
        }


        /// <summary>
        /// This is fired when the audio stops playing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NahimicAudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            // This locks whichever player the field holds at the time the event arrives.
            lock (audioPlayer)
            {
                audioStopped();
            }
        }
    
        /// <summary>
        /// This sends the angle to the Nahimic Settings Backend, converted from radians to degrees.
        /// </summary>
        /// <param name="angle"></param>
        public void SetSpeakerAngleSetting(double angle)
        {
            try
            {
                // Radians go to degrees, so pi/4 is sent as 45. Only COMException is caught here.
                double a = angle * (180 / Math.PI);
                NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(NSAudioChannelSetting, (float)a);
            }
            catch (COMException)
            {
                
            }
        }

        
        /// <summary>
        /// This is fired when the audio starts playing. This sets the IsPlaying boolean to true which
        /// is bound to the Play/Stop image of the NSSpeaker's NahimicSettingsSpeakerButton.
        /// </summary>
        private void audioStarted()
        {
            lock (numAudioPlayLock)
                numAudioPlay++;
            // NSSpeakerButton must be assigned before any playback starts, because it is
            // dereferenced here.
            NSSpeakerButton.IsPlaying = true;
        }

        /// <summary>
        /// This is fired when the audio stops playing. This sets the IsPlaying boolean to false which
        /// is bound to the Play/Stop image of the NSSpeaker's NahimicSettingsSpeakerButton.
        /// </summary>
        private void audioStopped()
        {
            NSSpeakerButton.IsPlaying = false;
            // Extra stop events never drive the shared counter below zero.
            lock (numAudioPlayLock)
                if (numAudioPlay > 0)
                    numAudioPlay--;
            
            if (0 == numAudioPlay)
            {
                ThreadStart ts = new ThreadStart(() =>
                {
                    if (null != this)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                        }));
                    }
                });
                Thread t = new Thread(ts);
            }
        }
    }
}

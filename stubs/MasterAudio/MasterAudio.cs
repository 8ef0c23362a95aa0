// Stand-in for DarkTonic.MasterAudio (sound device: prints what plays), written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        static readonly HashSet<string> groups = new HashSet<string>();
        static readonly List<SoundGroupVariation> playing = new List<SoundGroupVariation>();

        // ---- host side: the sound groups that the scene's MasterAudio object holds ----
        public static void DeclareGroups(params string[] names) { foreach (var n in names) groups.Add(n); }
        public static void ResetDevice() { groups.Clear(); playing.Clear(); }

        internal static void Print(string line) { Console.WriteLine(line); }
        internal static string Num(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }

        public static bool SoundGroupExists(string sType) { return sType != null && groups.Contains(sType); }

        /// <summary>
        /// variationName is ignored here and in PlaySound, so the group plays, where MasterAudio
        /// would play that named variation. The voice started here is not tracked, so
        /// FadeOutAllOfSound never stops it.
        /// </summary>
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Play(sType, volumePercentage, pitch, delaySoundTime) != null;
        }

        // Null when the group does not exist (the sound is not played), as the callers expect.
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            var v = Play(sType, volumePercentage, pitch, delaySoundTime);
            if (v == null) return null;
            playing.Add(v);
            return new PlaySoundResult { SoundPlayed = delaySoundTime <= 0f, SoundScheduled = delaySoundTime > 0f, ActingVariation = v };
        }

        static SoundGroupVariation Play(string sType, float volume, float? pitch, float delay)
        {
            bool exists = SoundGroupExists(sType);
            Print("sound: play " + sType + (volume != 1f ? " (volume " + Num(volume) + ")" : "")
                  + (delay > 0f ? " (after " + Num(delay) + " s)" : "") + (exists ? "" : " (no such group)"));
            if (!exists) return null;
            return new SoundGroupVariation(sType, pitch ?? 1f);
        }

        internal static void Stopped(SoundGroupVariation v) { playing.Remove(v); }

        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            Print("sound: fade out " + sType + " over " + Num(fadeTime) + " s" + (SoundGroupExists(sType) ? "" : " (no such group)"));
            // There is no volume ramp: matching voices stop at once, whereas MasterAudio fades
            // them over fadeTime before stopping.
            foreach (var v in playing.ToArray()) if (v.GroupName == sType) v.Finish();
        }

        /// <summary>
        /// Both only print. Nothing is paused or resumed, unlike MasterAudio, which pauses and
        /// unpauses all sounds and playlists.
        /// </summary>
        public static void PauseEverything() { Print("sound: pause everything"); }
        public static void UnpauseEverything() { Print("sound: unpause everything"); }

        // ---- music: the scene's PlaylistController objects ----
        public static PlaylistController OnlyPlaylistController
        {
            get { var all = PlaylistController.Instances; return all.Count > 0 ? all[0] : null; }
        }

        public static void StartPlaylist(string playlistName) { SwitchPlaylist(playlistName); }
        public static void ChangePlaylistByName(string playlistName) { SwitchPlaylist(playlistName); }

        static void SwitchPlaylist(string playlistName)
        {
            var all = PlaylistController.Instances;
            Print("music: playlist " + playlistName + (all.Count == 0 ? " (no playlist controller)" : ""));
            foreach (var pc in all) pc.Play(playlistName);
        }

        public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
        {
            Print("music: fade all playlists to " + Num(targetVolume) + " over " + Num(fadeTime) + " s");
            foreach (var pc in PlaylistController.Instances) pc.Fade(targetVolume, fadeTime);
        }
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed { get; set; }
        public bool SoundScheduled { get; set; }
        public SoundGroupVariation ActingVariation { get; set; }
    }

    // One playing voice of a sound group.
    public class SoundGroupVariation
    {
        internal readonly string GroupName;
        bool isPlaying = true;

        public VariationAudio VarAudio { get; private set; }

        internal SoundGroupVariation(string group, float pitch)
        {
            GroupName = group;
            VarAudio = new VariationAudio { pitch = pitch };
        }

        public void Stop(bool stopEndDetection = false)
        {
            if (!isPlaying) return;
            MasterAudio.Print("sound: stop " + GroupName);
            Finish();
        }

        internal void Finish() { isPlaying = false; MasterAudio.Stopped(this); }
    }

    // The variation's audio source: only what the scripts set.
    public class VariationAudio
    {
        public float pitch = 1f;
    }

    // Volumes the player chose, kept in PlayerPrefs; null until set.
    public static class PersistentAudioSettings
    {
        const string MusicKey = "MusicVolume", MixerKey = "MixerVolume";

        public static float? MusicVolume
        {
            get { return Read(MusicKey); }
            set { Write(MusicKey, value); MasterAudio.Print("music: volume " + (value.HasValue ? MasterAudio.Num(value.Value) : "default")); }
        }

        public static float? MixerVolume
        {
            get { return Read(MixerKey); }
            set { Write(MixerKey, value); MasterAudio.Print("sound: volume " + (value.HasValue ? MasterAudio.Num(value.Value) : "default")); }
        }

        static float? Read(string key) { return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetFloat(key) : (float?)null; }
        static void Write(string key, float? value)
        {
            if (value.HasValue) PlayerPrefs.SetFloat(key, value.Value);
            else PlayerPrefs.DeleteKey(key);
        }
    }
}

// Stand-in for DarkTonic.MasterAudio.PlaylistController (the music player a scene holds): prints what it plays and fades.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        public float _playlistVolume = 1f;

        [NonSerialized] string playlistName;
        [NonSerialized] float fadeTarget, fadeSpeed;
        [NonSerialized] bool fading;

        // Every live controller in the loaded scenes, in the order they were made.
        public static List<PlaylistController> Instances
        {
            get { return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<PlaylistController>()).ToList(); }
        }

        public void FadeToVolume(float targetVolume, float fadeTime)
        {
            MasterAudio.Print("music: fade to " + MasterAudio.Num(targetVolume) + " over " + MasterAudio.Num(fadeTime) + " s");
            Fade(targetVolume, fadeTime);
        }

        public void StopPlaylist()
        {
            MasterAudio.Print("music: stop" + (playlistName != null ? " " + playlistName : ""));
            playlistName = null;
        }

        /// <summary>
        /// Only records the playlist name. No song is loaded or played, unlike MasterAudio's
        /// controller, which starts the playlist's songs.
        /// </summary>
        internal void Play(string name) { playlistName = name; }

        internal void Fade(float target, float time)
        {
            if (time <= 0f) { _playlistVolume = target; fading = false; return; }
            fadeTarget = target;
            fadeSpeed = Mathf.Abs(target - _playlistVolume) / time;
            fading = true;
        }

        void Update()
        {
            if (!fading) return;
            float step = fadeSpeed * Time.unscaledDeltaTime;
            if (Mathf.Abs(fadeTarget - _playlistVolume) <= step) { _playlistVolume = fadeTarget; fading = false; }
            else _playlistVolume += Mathf.Sign(fadeTarget - _playlistVolume) * step;
        }
    }
}

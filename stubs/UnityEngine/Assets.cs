// Stand-in for the Unity engine (not the engine): assets from the Resources folder beside the
// program, sound kept as data, preferences in a small file, the log and the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isBatchMode => Host.BatchMode ?? Environment.GetCommandLineArgs().Contains("-batchmode");
        public static bool CanStreamedLevelBeLoaded(string sceneName) => Host.Scenes(sceneName);
        /// <summary>
        /// Only raises Host.QuitRequested, and the run goes on until the host stops calling Frame;
        /// Unity's player closes instead.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    /// <summary>Key and value pairs kept in a small text file that outlives the run.</summary>
    public static class PlayerPrefs
    {
        static string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnityEngine.StandIn", "PlayerPrefs.txt");
        static Dictionary<string, string> values;
        public static string Path { get => path; set { path = value; values = null; } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(path)) foreach (var line in File.ReadAllLines(path)) { int tab = line.IndexOf('\t'); if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1); }
                return values;
            }
        }
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        /// <summary>
        /// Nothing else writes the file, so values that are set but never saved are lost; Unity
        /// also writes its preferences when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            File.WriteAllLines(path, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public sealed class AudioClip : Object
    {
        readonly float[] data;
        public int channels { get; }
        public int frequency { get; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;
        AudioClip(float[] data, int channels, int frequency) { this.data = data; this.channels = channels; this.frequency = frequency; }
        public bool GetData(float[] buffer, int offsetSamples)
        {
            // Copies only up to the clip's end and leaves the rest of buffer as it was; Unity
            // wraps round to the clip's start instead.
            Array.Copy(data, offsetSamples * channels, buffer, 0, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }
        /// <summary>Reads a PCM wave file of 8 or 16 bits per sample.</summary>
        internal static AudioClip FromWave(byte[] bytes)
        {
            int channels = 1, rate = 44100, bits = 16, at = 12;
            while (at + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, at, 4); int size = BitConverter.ToInt32(bytes, at + 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(bytes, at + 10); rate = BitConverter.ToInt32(bytes, at + 12); bits = BitConverter.ToInt16(bytes, at + 22); }
                if (id == "data")
                {
                    int count = Math.Min(size, bytes.Length - at - 8) / (bits / 8); var samples = new float[count];
                    for (int i = 0; i < count; i++) samples[i] = bits == 8 ? (bytes[at + 8 + i] - 128) / 128f : BitConverter.ToInt16(bytes, at + 8 + i * 2) / 32768f;
                    return new AudioClip(samples, Math.Max(1, channels), rate);
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend, minDistance = 1, maxDistance = 500;
        public bool loop, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No sound plays, and isPlaying stays true until Stop even for a clip that does not loop;
        /// Unity clears it when such a clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public static class Resources
    {
        /// <summary>The Resources folder beside the program's files.</summary>
        public static string Folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>Text assets from .txt files and sounds from .wav files; null for anything else or what is not there.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = System.IO.Path.Combine(Folder, path);
            if (typeof(T) == typeof(TextAsset) && File.Exists(file + ".txt")) return new TextAsset(File.ReadAllText(file + ".txt")) { name = System.IO.Path.GetFileName(path) } as T;
            if (typeof(T) == typeof(AudioClip) && File.Exists(file + ".wav")) { var clip = AudioClip.FromWave(File.ReadAllBytes(file + ".wav")); if (clip != null) clip.name = System.IO.Path.GetFileName(path); return clip as T; }
            return null;
        }
    }
}

// Stand-in for UnityEngine.Time, Random, Debug, Application, Screen and QualitySettings (not the real engine).
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This is a fixed 1/60 second every frame, whereas Unity measures the real time between
        /// frames.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 1f / 60f;
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min > max ? rng.Next(max + 1, min + 1) : min;

        public static Vector2 insideUnitCircle
        {
            get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.x * v.x + v.y * v.y > 1f); return v; }
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This is always false here; in Unity it is true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Out.WriteLine("[warning] " + (message ?? "Null"));
        public static void LogError(object message) => Console.Out.WriteLine("[error] " + (message ?? "Null"));
        public static void LogException(Exception exception) => Console.Out.WriteLine("[exception] " + exception);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        // The player quits at the end of the frame, after OnApplicationQuit (see EngineLoop.RequestQuit).
        public static void Quit() => EngineLoop.quitRequested = true;
        public static void CancelQuit() => EngineLoop.quitCancelled = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1280 by 720 here; Unity reports the real window or screen size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; } = 2;
        public static int masterTextureLimit { get; set; }
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static BlendWeights blendWeights => BlendWeights.FourBones;
        public static int GetQualityLevel() => 3;
    }
}

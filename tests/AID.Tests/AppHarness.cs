/*
 * Runs the app inside the test process, so xUnit tests can drive it frame by frame without a real
 * player. The static constructor points configuration at a folder named for this process and
 * records every logged exception in Errors. Start stops the player loop, clears the app assembly's
 * writable static fields, reruns the type initializers, then registers the scenes and boots the
 * loop again. RunFor and RunUntil advance simulated time in 0.1 s frames, with optional real
 * sleeps. Find, Go, Shown and Text look up loaded objects and prefer active ones. Parallel test
 * runs are off because all of this is shared process state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AID.Tests
{
    // Runs the AID in-process with the example's scenes; each Start is a fresh process as far as the AID can tell:
    // its statics are cleared and their initializers run again.
    public static class App
    {
        /// <summary>
        /// The process id in the folder name keeps two test processes on one machine from sharing
        /// files.
        /// </summary>
        public static readonly string sRoot = Path.Combine(Path.GetTempPath(), "aid-tests-" + Environment.ProcessId);
        /// <summary>
        /// Guarded by a lock on every access, because the log callback and the tests both touch it.
        /// </summary>
        public static readonly List<string> Errors = new List<string>();

        static App()
        {
            // Set before anything reads it, so code that resolves its config folder through
            // XDG_CONFIG_HOME writes under sRoot and not the user's real config folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(sRoot, "config"));
            Application.logMessageReceived += (sText, sStack, type) =>
            {
                // Only exceptions are recorded; errors and warnings are not, so tests that assert
                // Errors is empty are checking for exceptions alone.
                if (type == LogType.Exception)
                    lock (Errors)
                        Errors.Add(sText);
            };
        }

        // Boots scene 0; bKeepData keeps the persistent data folder, as a restart on the same machine would.
        public static void Start(bool bKeepData = false)
        {
            // The loop is stopped first so that no frame runs while statics are half reset.
            PlayerLoop.Shutdown();
            // Open generic types are skipped because their static fields can't be set, and names
            // containing '<' are compiler-generated helper types.
            foreach (Type type in typeof(API_Table).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<')))
            {
                // DeclaredOnly resets each field once, from its declaring type. Constants and
                // readonly fields are left alone; the rest go back to default(T) for value types
                // and null otherwise, as at process start.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                if (type.TypeInitializer != null)
                {
                    // A static constructor can't simply be invoked again. This dynamic method
                    // belongs to the type's module and skips visibility checks, so it can emit a
                    // direct call to the initializer and re-assign the fields that were just
                    // cleared.
                    var rerun = new DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
                    ILGenerator il = rerun.GetILGenerator();
                    il.Emit(OpCodes.Call, type.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    rerun.Invoke(null, null);
                }
            }
            // The existence check avoids an exception on the first run, before the folder has been
            // created.
            if (!bKeepData && Directory.Exists(Application.persistentDataPath))
                Directory.Delete(Application.persistentDataPath, true);
            // Cleared after the reset and before the boot, so Errors holds only exceptions from
            // this run.
            lock (Errors)
                Errors.Clear();
            // Scene registration and boot come after the reset, so they start from freshly
            // initialized statics.
            Scenes.Register();
            PlayerLoop.Boot();
        }

        // Start, then play through the splash into the dashboard.
        public static void StartDashboard(bool bKeepData = false)
        {
            Start(bKeepData);
            // Waits up to 30 simulated seconds with no real sleep. The result is not checked, so a
            // splash that never finishes shows up in later assertions.
            RunUntil(() => PlayerLoop.activeScene == 1, 30, 0);
            RunFor(2.5f);
        }

        public static void RunFor(float fSeconds, int iRealMsPerFrame = 0)
        {
            // The 1 ms margin absorbs float drift. From Time.time 0, RunFor(0.5f) should take five
            // 0.1 s frames, but the accumulated time can come out a little under 0.5, which would
            // add a sixth frame without the margin.
            float fEnd = Time.time + fSeconds - 0.001f;
            while (Time.time < fEnd && PlayerLoop.isRunning)
                Frame(iRealMsPerFrame);
        }

        public static bool RunUntil(Func<bool> condition, float fMaxSeconds, int iRealMsPerFrame = 10)
        {
            // The condition is tested before each frame, so a condition that is already true
            // returns at once with no frame run. The method returns false on timeout or when the
            // loop has stopped.
            float fEnd = Time.time + fMaxSeconds;
            while (!condition())
            {
                if (Time.time > fEnd || !PlayerLoop.isRunning)
                    return false;
                Frame(iRealMsPerFrame);
            }
            return true;
        }

        static void Frame(int iRealMs)
        {
            // Each frame advances simulated time by exactly 0.1 s, whatever real time passes.
            PlayerLoop.Frame(0.1f);
            if (iRealMs > 0)
                Thread.Sleep(iRealMs);
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            // Inactive objects are included. OrderBy is stable, so active components come first in
            // their found order. Non-components always sort last. The result is null when none
            // exist.
            return UnityEngine.Object.FindObjectsOfType<T>(true).OrderBy(o => o is Component c && c.gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault();
        }

        public static GameObject Go(string sName)
        {
            // Returns the first object with that exact name, active ones first, or null.
            return UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject)
                .OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault(go => go.name == sName);
        }

        public static bool Shown(string sName)
        {
            GameObject go = Go(sName);
            return go != null && go.activeInHierarchy;
        }

        public static string Text(string sName)
        {
            // Go returns null for an unknown name, so this throws in that case. It also throws
            // when the object has no Text component.
            return Go(sName).GetComponent<UnityEngine.UI.Text>().text;
        }
    }
}

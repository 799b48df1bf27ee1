using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using run;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the real RunGame in a window (tests run under xvfb-run) while a test script, on its own
    /// thread, waits for frames, reads the game's state on the game thread and presses keys through
    /// the SDL that MonoGame loaded. MonoGame runs one Game per process, so each game runs in a
    /// process of its own: this assembly started again with the test's class and method, and the
    /// virtual controller as its startup hook.
    /// </summary>
    internal sealed class GameDriver : GameComponent
    {
        private const uint SdlQuit = 0x100, SdlKeyDown = 0x300, SdlKeyUp = 0x301;

        [StructLayout(LayoutKind.Sequential, Size = 56)]
        private struct SdlKeyboardEvent
        {
            public uint Type, Timestamp, WindowId;
            public byte State, Repeat, Padding2, Padding3;
            public int Scancode, Sym;
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(ref SdlKeyboardEvent e);

        public const int Tab = 9, Enter = 13, Escape = 27, Space = 32, H = 'h', X = 'x';
        public const int Down = 0x40000051, Up = 0x40000052, LeftControl = 0x400000E0;

        private readonly ConcurrentQueue<Action> onGameThread = new ConcurrentQueue<Action>();
        private volatile int frame;
        private volatile bool stopped;

        public new RunGame Game { get; }
        public string StorageDir { get; }

        private GameDriver(RunGame game, string storageDir) : base(game)
        {
            Game = game;
            StorageDir = storageDir;
        }

        /// <summary>
        /// In a game process, the number of the Play call that it runs; -1 in the test's own process.
        /// </summary>
        private static int gameToPlay = -1;
        private static bool played;
        private static readonly Dictionary<string, int> playCalls = new Dictionary<string, int>();

        /// <summary>
        /// The test's own process starts the calling test (a method of testClass) again in a game
        /// process, with its storage in storageDir, and fails when that fails. There only this Play
        /// call of the test starts a game: on this thread, while the script runs on another until it
        /// returns; then the game quits, and the process must end.
        /// </summary>
        public static void Play(object testClass, string storageDir, Action<GameDriver> script, [CallerMemberName] string test = null)
        {
            playCalls.TryGetValue(test, out var call);
            playCalls[test] = call + 1;
            if (gameToPlay < 0)
            {
                runGameProcess(storageDir, testClass.GetType(), test, call);
                return;
            }
            if (call != gameToPlay)
                return;
            played = true;
            Exception failure = null;
            var game = new RunGame();
            game.Content.RootDirectory = Path.Combine(AppContext.BaseDirectory, "Content");
            var driver = new GameDriver(game, storageDir);
            game.Components.Add(driver);
            var scriptThread = new Thread(() =>
            {
                try { script(driver); }
                catch (Exception e) { failure = e; }
                finally { driver.stopped = true; game.Exit(); }
            });
            scriptThread.Start();
            try
            {
                game.Run();
            }
            finally
            {
                driver.stopped = true;
                scriptThread.Join();
                game.Dispose();
            }
            if (failure != null)
                ExceptionDispatchInfo.Throw(failure);
        }

        private static void runGameProcess(string storageDir, Type testClass, string test, int call)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { typeof(GameDriver).Assembly.Location, testClass.FullName, test, call.ToString() },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["XNA_STORAGE_DIR"] = storageDir;
            start.Environment["DOTNET_STARTUP_HOOKS"] = typeof(StartupHook).Assembly.Location;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                var ended = process.WaitForExit(180000);
                if (!ended)
                    process.Kill(true);
                process.WaitForExit();
                Assert.True(ended && process.ExitCode == 0,
                    $"{test} in its game process: {(ended ? "exit code " + process.ExitCode : "the process did not end")}\n{output.Result}\n{errors.Result}");
            }
        }

        /// <summary>
        /// The game process's entry point: runs the one test named by its arguments.
        /// </summary>
        public static int Main(string[] args)
        {
            gameToPlay = int.Parse(args[2]);
            var testClass = typeof(GameDriver).Assembly.GetType(args[0]);
            try
            {
                testClass.GetMethod(args[1]).Invoke(Activator.CreateInstance(testClass), null);
                if (!played)
                    Console.Error.WriteLine("no game was played");
                return played ? 0 : 1;
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }

        /// <summary>
        /// A new empty folder for a test's storage device; in a game process, the test's folder.
        /// </summary>
        public static string NewStorageDir()
        {
            if (gameToPlay >= 0)
                return Environment.GetEnvironmentVariable("XNA_STORAGE_DIR");
            var dir = Path.Combine(Path.GetTempPath(), "run-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public override void Update(GameTime gameTime)
        {
            while (onGameThread.TryDequeue(out var action))
                action();
            frame++;
        }

        /// <summary>
        /// Runs f on the game thread between two frames and returns its result.
        /// </summary>
        public T Read<T>(Func<T> f)
        {
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                onGameThread.Enqueue(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                while (!done.Wait(50))
                    if (stopped) throw new InvalidOperationException("the game stopped");
            }
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
            return result;
        }

        public void Do(Action action)
        {
            Read(() => { action(); return true; });
        }

        public void WaitFrames(int count)
        {
            var until = frame + count;
            while (frame < until)
            {
                if (stopped) throw new InvalidOperationException("the game stopped");
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Waits, frame by frame, until the condition holds on the game thread; fails after the
        /// timeout.
        /// </summary>
        public void WaitUntil(Func<bool> condition, double seconds, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!Read(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting for " + what);
                WaitFrames(1);
            }
        }

        public void Press(int key)
        {
            Hold(key, 3);
        }

        /// <summary>
        /// Lets the key go only once the game's own input has seen it down for the given frames,
        /// and returns once it has seen it up, so no press is lost when one poll of SDL's events
        /// would hold both.
        /// </summary>
        public void Hold(int key, int frames)
        {
            push(SdlKeyDown, key);
            waitForTheGameToSee(key, true);
            WaitFrames(frames);
            push(SdlKeyUp, key);
            waitForTheGameToSee(key, false);
        }

        private void waitForTheGameToSee(int key, bool down)
        {
            var xnaKey = key == Down ? Keys.Down : key == Up ? Keys.Up : key == LeftControl ? Keys.LeftControl : (Keys)char.ToUpperInvariant((char)key);
            WaitUntil(() => Field<Controls>(Game, "controls").KeyboardState.IsKeyDown(xnaKey) == down, 10, $"the game to see key {xnaKey} {(down ? "down" : "up")}");
        }

        /// <summary>
        /// Presses the key, or closes the window when key is 0, and waits until the game has ended
        /// by itself.
        /// </summary>
        public void PressAndWaitForTheEnd(int key)
        {
            push(key == 0 ? SdlQuit : SdlKeyDown, key);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!stopped)
            {
                Assert.True(DateTime.UtcNow < deadline, "the game did not end");
                Thread.Sleep(10);
            }
        }

        private static void push(uint type, int key)
        {
            var e = new SdlKeyboardEvent { Type = type, State = (byte)(type == SdlKeyDown ? 1 : 0), Sym = key };
            Assert.Equal(1, SDL_PushEvent(ref e));
        }

        private const BindingFlags AnyInstance = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        private static FieldInfo field(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetField(name, AnyInstance);
                if (found != null)
                    return found;
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// A private field or property of the game, or of any of its objects.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            var property = owner.GetType().GetProperty(name, AnyInstance);
            return (T)(property != null ? property.GetValue(owner) : field(owner, name).GetValue(owner));
        }

        public static void SetField(object owner, string name, object value)
        {
            field(owner, name).SetValue(owner, value);
        }

        /// <summary>
        /// Calls a private method of one of the game's objects.
        /// </summary>
        public static T Call<T>(object owner, string name, params object[] args)
        {
            return (T)owner.GetType().GetMethod(name, AnyInstance).Invoke(owner, args);
        }

        public object State { get { return Field<object>(Game, "currentState"); } }

        /// <summary>
        /// From the start: waits for the "press start" splash, presses Enter, and waits for the
        /// main menu, with sharing started.
        /// </summary>
        public void PressStartToMainMenu()
        {
            WaitUntil(() => State is run.Menus.MainMenuState && Field<object>(State, "currentMode") == null, 20, "the splash");
            Press(Enter);
            WaitUntil(() => Field<object>(State, "currentMode") != null && Field<object>(Game, "distrSession") != null, 10, "the main menu");
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

// Game1 and the XNA stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Orbit.Tests
{
    /// <summary>
    /// Runs the real Game1 in a window (the test command runs under Xvfb), pressing keys through
    /// MonoGame's keyboard state and stepping Update and Draw with a chosen frame time. Each
    /// driver gets its own folder for saved data, signs in afresh, and starts in trial mode.
    /// </summary>
    class GameDriver : IDisposable
    {
        const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        public readonly Game1 game;
        public readonly string dataFolder;

        /// <summary>Sessions of the tests, the game's and the peers', meet away from the default ports.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void settings()
        {
            Environment.SetEnvironmentVariable("ORBIT_SESSION_PORT", "32460");
        }

        public GameDriver(string gamertag = "Tester", string dataFolder = null)
        {
            this.dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "orbit-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.dataFolder);
            Environment.SetEnvironmentVariable("ORBIT_GAMERTAG", gamertag);
            Gamer.SignedInGamers.signIn(null);
            Guide.SimulateTrialMode = true;
            game = new Game1();
            game.RunOneFrame();
        }

        public object get(string field)
        {
            return typeof(Game1).GetField(field, any).GetValue(game);
        }

        public void set(string field, object value)
        {
            typeof(Game1).GetField(field, any).SetValue(game, value);
        }

        public string state
        {
            get { return get("state").ToString(); }
        }

        public GameBoard board
        {
            get { return (GameBoard)get("game"); }
        }

        public void step(double seconds = 1 / 60.0)
        {
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
            typeof(Game1).GetMethod("Update", any).Invoke(game, new object[] { time });
            typeof(Game1).GetMethod("Draw", any).Invoke(game, new object[] { time });
        }

        /// <summary>Holds each key for one frame and releases it for one frame.</summary>
        public void press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                setKeys.Invoke(null, new object[] { new List<Keys> { key } });
                step();
                setKeys.Invoke(null, new object[] { new List<Keys>() });
                step();
            }
        }

        /// <summary>Steps frames until the condition holds, for what arrives over the network.</summary>
        public void stepUntil(Func<bool> condition)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition(); step())
            {
                Assert.True(DateTime.Now < end, "timed out in state " + state);
                System.Threading.Thread.Sleep(5);
            }
        }

        public void toTitle()
        {
            press(Keys.Space, Keys.Space);
            Assert.Equal("TitleScreen", state);
        }

        public void Dispose()
        {
            if (get("session") != null)
                ((IDisposable)get("session")).Dispose();
            game.Dispose();
        }
    }
}

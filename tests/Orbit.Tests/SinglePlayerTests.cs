/*
 * Drives the game through sign-in, the title menu, the help and credit pages, the single-player
 * countdown, the play controls, the pause menu, the trial limit and best-time saves, checking
 * Game1's fields by reflection. Each driver has a fresh data folder, so the best time starts at
 * 9999.99 unless a test reuses a folder. A long frame, such as step(6), passes the start countdown
 * in one update, and the next step enters play.
 */
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Orbit.Tests
{
    public class SinglePlayerTests
    {
        static string saveFile(GameDriver driver)
        {
            // The save path joins the driver's data folder, the Tester gamertag, the container
            // name and the file name; it is checked to exist only after a full-mode game.
            return Path.Combine(driver.dataFolder, "Orbit", "Tester", "Orbit Craze1", "savegame1.sav");
        }

        [Fact]
        public void spaceSignsInThenReachesTheTitle()
        {
            using (GameDriver driver = new GameDriver())
            {
                // The first Space signs Tester in and shows PressStart, and the second reaches the
                // title with the default best time.
                driver.press(Keys.Space);
                Assert.Equal("PressStart", driver.state);
                Assert.Equal("Tester", Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One].Gamertag);
                driver.press(Keys.Space);
                Assert.Equal("TitleScreen", driver.state);
                Assert.Equal(9999.99, (double)driver.get("bestTime"));

                // Signing out sends the game back to PressStart on the next frame.
                Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One].signOut();
                driver.step();
                Assert.Equal("PressStart", driver.state);
            }
        }

        [Fact]
        public void titleMenuWrapsBothWays()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.toTitle();
                // The menu holds three entries in the order SinglePlayer, OnlinePlay, HowToPlay,
                // so three Downs wrap back to SinglePlayer and Up from the top wraps to HowToPlay.
                driver.press(Keys.Down);
                Assert.Equal(MenuSelection.SelectedOption.OnlinePlay, ((MenuSelection)driver.get("selected")).getOption());
                driver.press(Keys.Down, Keys.Down);
                Assert.Equal(MenuSelection.SelectedOption.SinglePlayer, ((MenuSelection)driver.get("selected")).getOption());
                driver.press(Keys.Up);
                Assert.Equal(MenuSelection.SelectedOption.HowToPlay, ((MenuSelection)driver.get("selected")).getOption());
            }
        }

        [Fact]
        public void creditsAndHowToPlayPagesOpenAndGoBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.toTitle();
                // C opens the credits from the title and Escape returns; Up then Enter opens the
                // help pages.
                driver.press(Keys.C);
                Assert.Equal("Credits", driver.state);
                driver.press(Keys.Escape);
                Assert.Equal("TitleScreen", driver.state);
                driver.press(Keys.Up, Keys.Enter);
                Assert.Equal("HowToPlay1", driver.state);
                driver.press(Keys.Enter);
                Assert.Equal("HowToPlay2", driver.state);
                driver.press(Keys.Escape);
                Assert.Equal("HowToPlay1", driver.state);
                // Enter on the second help page returns to the title with SinglePlayer selected
                // again.
                driver.press(Keys.Enter, Keys.Enter);
                Assert.Equal("TitleScreen", driver.state);
                Assert.Equal(MenuSelection.SelectedOption.SinglePlayer, ((MenuSelection)driver.get("selected")).getOption());
            }
        }

        [Fact]
        public void singlePlayerCountsDownThenMovesSwapsAndTurns()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.toTitle();
                // Enter on SinglePlayer starts the countdown, which the 6-second frame passes.
                driver.press(Keys.Enter);
                Assert.Equal("WaitingToStart", driver.state);
                driver.step(6);
                driver.step();
                Assert.Equal("Playing", driver.state);
                GameBoard board = driver.board;
                // Right moves the starting pair clockwise so selected1 is at 1, and Down moves it
                // inward to ring 6.
                driver.press(Keys.Right);
                Assert.Equal(1, board.selected1.getLocation());
                driver.press(Keys.Down);
                Assert.Equal(6, board.selectedRing1);
                driver.press(Keys.S);
                Assert.Equal(GameBoard.SelectType.Vertical, board.currentType);
                Square outer = board.selected1;
                // S switched to vertical, so Space swaps across rings and the outer square lands
                // on ring 5 at location 1.
                driver.press(Keys.Space);
                Assert.Equal(1, board.switchesMade);
                Assert.Same(outer, board.getRing(5).getSquare(1));
                // D and A turn the board one step each way, carrying the swapped square from
                // location 1 to 2 and back.
                driver.press(Keys.D);
                Assert.Same(outer, board.getRing(5).getSquare(2));
                driver.press(Keys.A);
                Assert.Same(outer, board.getRing(5).getSquare(1));
                Assert.True((double)driver.get("timer") > 0);
            }
        }

        [Fact]
        public void trialGameEndsAtSixLinesAndOnlinePlayStaysOnTheTitle()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.toTitle();
                // In trial mode, choosing online play leaves the game on the title.
                driver.press(Keys.Down, Keys.Enter);
                Assert.Equal("TitleScreen", driver.state);
                driver.press(Keys.Up, Keys.Enter);
                // The replaced board already has ten lines, past the trial's six, so once the
                // countdown ends the game returns to the title and writes no save.
                driver.set("game", new GameBoard(Layouts.oneSwapFromSolved()));
                driver.step(6);
                driver.step();
                Assert.Equal("TitleScreen", driver.state);
                Assert.False(File.Exists(saveFile(driver)));
            }
        }

        [Fact]
        public void pauseResumesRestartsAndQuits()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.toTitle();
                driver.press(Keys.Enter);
                driver.step(6);
                driver.step();
                driver.press(Keys.Escape);
                Assert.Equal("Paused", driver.state);
                // While paused, a 5-second frame must leave the timer unchanged, and Enter resumes
                // play.
                double timer = (double)driver.get("timer");
                driver.step(5);
                Assert.Equal(timer, (double)driver.get("timer"));
                driver.press(Keys.Enter);
                Assert.Equal("Playing", driver.state);
                // Escape then Y restarts the game with the timer at 0; Escape then B quits to the
                // title.
                driver.press(Keys.Escape, Keys.Y);
                Assert.Equal("WaitingToStart", driver.state);
                Assert.Equal(0, (double)driver.get("timer"));
                driver.step(6);
                driver.step();
                driver.press(Keys.Escape, Keys.B);
                Assert.Equal("TitleScreen", driver.state);
            }
        }

        [Fact]
        public void fullGameSavesOnlyABetterTimeAndTheNextStartReadsIt()
        {
            string dataFolder;
            using (GameDriver driver = new GameDriver())
            {
                // Full mode is needed for the best time to be saved.
                Guide.SimulateTrialMode = false;
                dataFolder = driver.dataFolder;
                driver.toTitle();
                driver.press(Keys.Enter);
                driver.set("game", new GameBoard(Layouts.oneSwapFromSolved()));
                // The 6-second frame ends the countdown, the 3-second frame is play time, and the
                // few 1/60-second frames after it bring the best time to between 3 and 3.1.
                driver.step(6);
                driver.step(3);
                driver.step();
                driver.press(Keys.Space);
                Assert.Equal("Finished", driver.state);
                double best = (double)driver.get("bestTime");
                Assert.InRange(best, 3, 3.1);
                Assert.True(File.Exists(saveFile(driver)));

                // X plays again from the finished screen, and Escape then B returns to the title.
                driver.press(Keys.X);
                Assert.Equal("WaitingToStart", driver.state);
                driver.step(6);
                driver.step();
                driver.press(Keys.Escape, Keys.B);
                Assert.Equal("TitleScreen", driver.state);
                driver.press(Keys.Enter);
                // This second game is about ten seconds slower, so after Space and B the best time
                // stays the first one.
                driver.set("game", new GameBoard(Layouts.oneSwapFromSolved()));
                driver.step(6);
                driver.step(10);
                driver.step();
                driver.press(Keys.Space);
                Assert.Equal("Finished", driver.state);
                driver.press(Keys.B);
                Assert.Equal("TitleScreen", driver.state);
                driver.press(Keys.Enter);
                Assert.Equal(best, (double)driver.get("bestTime"));
            }
            // A new driver on the same data folder reads the saved best time when it reaches the
            // title.
            using (GameDriver restarted = new GameDriver("Tester", dataFolder))
            {
                restarted.toTitle();
                Assert.InRange((double)restarted.get("bestTime"), 3, 3.1);
            }
        }
    }
}

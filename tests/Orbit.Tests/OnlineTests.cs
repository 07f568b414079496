/*
 * End-to-end online tests. A GameDriver runs the game, and sessions from Peers, made in the same
 * process, act as the other players. Packets are told apart by length: 4-byte ints (layout
 * entries, line counts and other values) and 8-byte doubles (best and finished times), each value
 * in its own packet. The game side advances only when stepped and the peer side only when updated,
 * so each wait uses stepUntil on the driver or waitFor and receive on a peer. The using blocks
 * dispose the driver before its peers.
 */
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Orbit.Tests
{
    public class OnlineTests
    {
        /// <summary>
        /// The driver starts in trial mode, where online play stays on the title (see
        /// SinglePlayerTests), so trial mode is turned off before Down and Enter open the
        /// multiplayer menu.
        /// </summary>
        static GameDriver toMultiplayerMenu()
        {
            GameDriver driver = new GameDriver();
            Guide.SimulateTrialMode = false;
            driver.toTitle();
            driver.press(Keys.Down, Keys.Enter);
            Assert.Equal("MultiplayerMenu", driver.state);
            return driver;
        }

        /// <summary>
        /// Index 0 is the session's host and later entries follow in join order, as the tests below
        /// expect.
        /// </summary>
        static GamerInfo[] roster(GameDriver driver)
        {
            return (GamerInfo[])driver.get("gamersInServer");
        }

        [Fact]
        public void joinedTwoPlayerMatchMirrorsMovesRanksAndReturnsToTheLobby()
        {
            using (NetworkSession host = Peers.host("Host", 2))
            using (GameDriver driver = toMultiplayerMenu())
            {
                // Two Enters open the search and run it with the default filter; the extra step
                // lets the results arrive.
                driver.press(Keys.Enter, Keys.Enter);
                driver.step();
                Assert.Equal("FindGame", driver.state);
                AvailableNetworkSession listed = ((AvailableNetworkSessionCollection)driver.get("availableSessions")).Single();
                Assert.Equal("Host", listed.HostGamertag);
                Assert.Equal(1, listed.CurrentGamerCount);
                driver.press(Keys.Enter);
                Assert.Equal("OnlineLobby", driver.state);

                // On joining, the game first sends its best time, 9999.99 when nothing is saved,
                // and takes the host's reply of 42.5 as the host's best time.
                Peers.waitFor(host, () => host.AllGamers.Count == 2);
                Assert.Equal(9999.99, Peers.receive(host, 8).ReadDouble());
                Peers.send(host, 42.5);
                driver.stepUntil(() => driver.game.gamerAdded("Host"));
                Assert.Equal(new[] { "Host", "Tester" }, roster(driver).Take(2).Select(g => g.gamerTag));
                Assert.Equal(42.5, roster(driver)[0].bestTime);

                // The test waits for the game's waiting timer before it sends the layout and
                // starts the match.
                host.AllowJoinInProgress = false;
                driver.stepUntil(() => (bool)driver.get("multWaitingTimerStarted"));
                // The layout goes out one int per packet, and the joined game builds its own board
                // from it, giving ten lines.
                Peers.send(host, Layouts.oneSwapFromSolved());
                host.StartGame();
                driver.stepUntil(() => driver.state == "MultiPlayerGame");
                GameBoard mine = roster(driver)[1].gameBoard;
                Assert.Equal(10, mine.linesMatched());

                // One Space swaps the starting pair and completes the board at twelve lines; the
                // game then sends an int of 5 and its finished time.
                driver.step();
                driver.press(Keys.Space);
                Assert.Equal(12, mine.linesMatched());
                Assert.Equal(5, Peers.receive(host, 4).ReadInt32());
                double myTime = Peers.receive(host, 8).ReadDouble();
                Assert.Equal(myTime, roster(driver)[1].finishedTime);

                // The host answers in the same form with 30.0, so both players have finished. The
                // driver's time of a few frames ranks it ahead of the host.
                Peers.send(host, 5);
                Peers.send(host, 30.0);
                driver.stepUntil(() => driver.get("multiplayerState").ToString() == "Finished");
                Assert.Equal(30.0, roster(driver)[0].finishedTime);
                GamerInfo[] ranked = (GamerInfo[])typeof(Game1).GetMethod("getSortedGamers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(driver.game, null);
                Assert.Equal(new[] { "Tester", "Host" }, ranked.Take(2).Select(g => g.gamerTag));

                // Ending the game on the host takes the joined game back to the lobby.
                host.EndGame();
                driver.stepUntil(() => driver.state == "OnlineLobby");
            }
        }

        [Fact]
        public void hostedTwoPlayerMatchSendsTheLayoutPausesAndTheHostReturnsToTheLobby()
        {
            using (GameDriver driver = toMultiplayerMenu())
            {
                // Down and Enter open the create screen, and two Enters accept it and open the
                // lobby as host.
                driver.press(Keys.Down, Keys.Enter, Keys.Enter);
                using (NetworkSession bob = Peers.join("Bob"))
                {
                    Peers.send(bob, 11.0);
                    driver.stepUntil(() => driver.game.gamerAdded("Bob"));
                    // Enter starts the match, and one 9-second frame passes the start countdown.
                    driver.press(Keys.Enter);
                    driver.step(9);
                    Assert.Equal("TwoPlayerGame", driver.get("multGameType").ToString());
                    Peers.waitFor(bob, () => bob.SessionState == NetworkSessionState.Playing);
                    // Bob reads numberOfSquares int packets, one per square, which must equal the
                    // layout the host saved.
                    int[] layout = new int[GameBoard.numberOfSquares];
                    for (int i = 0; i < layout.Length; i++)
                        layout[i] = Peers.receive(bob, 4).ReadInt32();
                    Assert.Equal((int[])driver.get("randomSaved"), layout);

                    // Both boards are replaced so that a single swap finishes either one.
                    roster(driver)[0].insertGameBoard(new GameBoard(Layouts.oneSwapFromSolved()));
                    roster(driver)[1].insertGameBoard(new GameBoard(Layouts.oneSwapFromSolved()));
                    // Bob's int of 1 reaches the host, whose copy of Bob's board then shows its
                    // selection at location 1.
                    Peers.send(bob, 1);
                    driver.stepUntil(() => roster(driver)[1].gameBoard.selected1.getLocation() == 1);
                    // Bob sends 2 and 5 as two int packets, then his finished time, which the host
                    // stores as 30.0.
                    Peers.send(bob, 2, 5);
                    Peers.send(bob, 30.0);
                    driver.stepUntil(() => roster(driver)[1].finishedTime == 30.0);
                    Assert.True((bool)driver.get("timerStarted"));

                    driver.step();
                    // Escape during the match sets multiplayerState to Paused rather than changing
                    // the main state.
                    driver.press(Keys.Escape);
                    Assert.Equal("Paused", driver.get("multiplayerState").ToString());
                    // After Space and A the host's board still has ten lines, and one more Space
                    // finishes it and sends 5 to Bob.
                    driver.press(Keys.Space, Keys.A);
                    Assert.Equal(10, roster(driver)[0].gameBoard.linesMatched());
                    driver.press(Keys.Space);
                    Assert.Equal("Finished", driver.get("multiplayerState").ToString());
                    Assert.Equal(5, Peers.receive(bob, 4).ReadInt32());

                    // A 5.1-second frame passes the wait after the finish, and A then takes the
                    // host and Bob back to the lobby.
                    driver.step(5.1);
                    driver.step();
                    driver.press(Keys.A);
                    Assert.Equal("OnlineLobby", driver.state);
                    Peers.waitFor(bob, () => bob.SessionState == NetworkSessionState.Lobby);

                    // Escape leaves the lobby as host, and Bob is left alone in the session.
                    driver.press(Keys.Escape);
                    Assert.Equal("MultiplayerMenu", driver.state);
                    Peers.waitFor(bob, () => bob.AllGamers.Count == 1);
                }
            }
        }

        [Fact]
        public void createdGameHostsAThreeUpMatchWithLineCounts()
        {
            using (GameDriver driver = toMultiplayerMenu())
            {
                driver.press(Keys.Down, Keys.Enter);
                Assert.Equal("CreateGameSpecs", driver.state);
                // Eight Lefts push the player count down to its lowest value, 2, before the checks
                // on the specs.
                driver.press(Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Left);
                driver.press(Keys.Up, Keys.Up, Keys.Down, Keys.Down);
                Assert.Equal(2, (int)driver.get("maxPlayersForCreate"));
                Assert.Equal(0, (int)driver.get("privateSlotsForCreate"));
                // Right and Enter create the game, and Enter with no one joined does not start the
                // waiting timer.
                driver.press(Keys.Right, Keys.Enter);
                Assert.Equal("OnlineLobby", driver.state);
                driver.press(Keys.Enter);
                Assert.False((bool)driver.get("multWaitingTimerStarted"));

                using (NetworkSession bob = Peers.join("Bob"))
                using (NetworkSession carol = Peers.join("Carol"))
                {
                    // Carol sees the host and both joiners, in the order they entered the session.
                    Assert.Equal(new[] { "Tester", "Bob", "Carol" }, carol.AllGamers.Select(g => g.Gamertag));
                    Peers.send(bob, 11.0);
                    Peers.send(carol, 12.0);
                    driver.stepUntil(() => driver.game.gamerAdded("Bob") && driver.game.gamerAdded("Carol"));

                    // With two peers in, Enter starts the timer, and after the countdown three
                    // players give ThreeUpPlayerGame.
                    driver.press(Keys.Enter);
                    Assert.True((bool)driver.get("multWaitingTimerStarted"));
                    driver.step(9);
                    Assert.Equal("MultiPlayerGame", driver.state);
                    Assert.Equal("ThreeUpPlayerGame", driver.get("multGameType").ToString());
                    Peers.waitFor(bob, () => bob.SessionState == NetworkSessionState.Playing);
                    int[] layout = (int[])driver.get("randomSaved");
                    PacketReader first = Peers.receive(bob, 4);
                    Assert.Equal(layout[0], first.ReadInt32());

                    // Bob sends 12 lines (a full board) and 20.0, while Carol reports 7 lines,
                    // which shows as her linesCompleted.
                    roster(driver)[0].insertGameBoard(new GameBoard(Layouts.oneSwapFromSolved()));
                    Peers.send(bob, 12);
                    Peers.send(bob, 20.0);
                    Peers.send(carol, 7);
                    driver.stepUntil(() => roster(driver)[1].finishedTime == 20.0 && roster(driver)[2].linesCompleted == 7);
                    Assert.True((bool)driver.get("timerStarted"));

                    // Space finishes the host's board; once Carol sends 12 and 25.0 every player
                    // is done, and the state becomes Finished.
                    driver.press(Keys.Space);
                    Peers.send(carol, 12);
                    Peers.send(carol, 25.0);
                    driver.stepUntil(() => driver.get("multiplayerState").ToString() == "Finished");
                    // Carol first skips the layout packets, then every int until the host's 12,
                    // and the next double is the host's finished time.
                    for (int i = 0; i < layout.Length; i++)
                        Peers.receive(carol, 4);
                    while (Peers.receive(carol, 4).ReadInt32() != 12)
                    {
                    }
                    Assert.Equal(roster(driver)[0].finishedTime, Peers.receive(carol, 8).ReadDouble());

                    driver.step(5.1);
                    driver.step();
                    driver.press(Keys.A);
                    Assert.Equal("OnlineLobby", driver.state);
                    Peers.waitFor(carol, () => carol.SessionState == NetworkSessionState.Lobby);

                    // A second match starts from the same lobby, and Escape then B quits it to the
                    // multiplayer menu.
                    driver.press(Keys.Enter);
                    driver.step(9);
                    Assert.Equal("MultiPlayerGame", driver.state);
                    driver.step();
                    driver.press(Keys.Escape, Keys.B);
                    Assert.Equal("MultiplayerMenu", driver.state);
                    Peers.waitFor(bob, () => bob.AllGamers.Count == 1);
                }
            }
        }

        [Fact]
        public void joinErrorsAndTheSearchFilter()
        {
            // Full allows two players and Other joins it, the first session found, so it is full;
            // Closed is then barred from joining.
            using (NetworkSession full = Peers.host("Full", 2))
            using (NetworkSession closed = Peers.host("Closed", 4))
            using (NetworkSession other = Peers.join("Other"))
            using (GameDriver driver = toMultiplayerMenu())
            {
                closed.AllowJoinInProgress = false;
                // Three Rights change the search filter so that only the four-player Closed
                // session is listed, and joining it fails as not joinable.
                driver.press(Keys.Enter, Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
                driver.step();
                Assert.Equal("Closed", ((AvailableNetworkSessionCollection)driver.get("availableSessions")).Single().HostGamertag);
                driver.press(Keys.Enter);
                Assert.Equal("JoinError", driver.state);
                Assert.Equal(NetworkSessionJoinError.SessionNotJoinable, ((NetworkSessionJoinException)driver.get("joinError")).JoinError);

                // Three Lefts return the filter, and both sessions are listed; joining the first,
                // Full, fails as full.
                driver.press(Keys.Escape, Keys.Enter, Keys.Left, Keys.Left, Keys.Left, Keys.Enter);
                driver.step();
                Assert.Equal(2, ((AvailableNetworkSessionCollection)driver.get("availableSessions")).Count);
                driver.press(Keys.Enter);
                Assert.Equal(NetworkSessionJoinError.SessionFull, ((NetworkSessionJoinException)driver.get("joinError")).JoinError);

                driver.press(Keys.Escape, Keys.Enter, Keys.Enter);
                driver.step();
                // Closed is disposed after the search, so joining its listed entry fails as not
                // found.
                closed.Dispose();
                driver.press(Keys.Down, Keys.Enter);
                Assert.Equal(NetworkSessionJoinError.SessionNotFound, ((NetworkSessionJoinException)driver.get("joinError")).JoinError);
            }
        }
    }
}

/*
 * Creates and drives the peer sessions for online tests. host creates a PlayerMatch session whose
 * property 0 holds the player count, signed in as PlayerIndex.Two so PlayerIndex.One stays with
 * the game. join signs in another gamertag only for the duration of the join, then puts the
 * previous one back. send puts each value in its own packet, and receive and waitFor poll the
 * session with Update every 5 ms for up to 10 seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Orbit.Tests
{
    /// <summary>
    /// The other players of an online test: sessions of the stand-in, made in the test process
    /// and driven by the test in place of a second copy of the game.
    /// </summary>
    static class Peers
    {
        public static NetworkSession host(string gamertag, int maxPlayers)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            // Property 0 carries the player count, which the game's search filter matches.
            properties[0] = maxPlayers;
            NetworkSession session = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch,
                new[] { new SignedInGamer(gamertag, PlayerIndex.Two) }, maxPlayers, 0, properties, null, null));
            session.AllowJoinInProgress = true;
            return session;
        }

        /// <summary>Joins the first session found, signed in under another gamertag.</summary>
        public static NetworkSession join(string gamertag)
        {
            // The game's signed-in player is kept so that the finally block can restore it even if
            // the join throws.
            SignedInGamer player = Gamer.SignedInGamers[PlayerIndex.One];
            Gamer.SignedInGamers.signIn(new SignedInGamer(gamertag, PlayerIndex.One));
            try
            {
                // BeginFind gets no local gamers, and the first result is taken, so this fails
                // when no session is found.
                return NetworkSession.Join(NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, new SignedInGamer[0], null, null, null))[0]);
            }
            finally
            {
                Gamer.SignedInGamers.signIn(player);
            }
        }

        public static void send(NetworkSession session, params int[] values)
        {
            PacketWriter writer = new PacketWriter();
            // The writer is sent after each int, so every int goes as its own 4-byte packet, the
            // form receive expects.
            foreach (int value in values)
            {
                writer.Write(value);
                session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            }
        }

        public static void send(NetworkSession session, double value)
        {
            PacketWriter writer = new PacketWriter();
            writer.Write(value);
            session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>The game's next packet of the given length (4 for an int, 8 for a double).</summary>
        public static PacketReader receive(NetworkSession session, int length)
        {
            PacketReader reader = new PacketReader();
            // Each pass updates the session, drains its queue and then sleeps 5 ms.
            for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end; System.Threading.Thread.Sleep(5))
            {
                session.Update();
                while (session.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer sender;
                    // Packets of another length or from a sender other than Tester are read and
                    // dropped, so order within the queue is lost for them.
                    if (session.LocalGamers[0].ReceiveData(reader, out sender) == length && sender.Gamertag == "Tester")
                        return reader;
                }
            }
            throw new TimeoutException("no packet of " + length + " bytes");
        }

        public static void waitFor(NetworkSession session, Func<bool> condition)
        {
            // The condition is checked before each update, and the assert fails the test after 10
            // seconds.
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition(); System.Threading.Thread.Sleep(5))
            {
                Assert.True(DateTime.Now < end, "timed out");
                session.Update();
            }
        }
    }
}

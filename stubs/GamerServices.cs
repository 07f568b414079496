// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in and billing services), which
// MonoGame does not have. It is not a sign-in or billing service: one local profile signs in as
// player one, named by the ORBIT_GAMERTAG setting or else the user's login name, and the billing
// side always answers unpaid, so the game runs as a trial. Only the members the game calls exist.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// The billing stand-in answers unpaid. Only a test's own call sets this to false.
        /// </summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        // No guide window is ever shown here.
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
            {
                string gamertag = Environment.GetEnvironmentVariable("ORBIT_GAMERTAG");
                if (String.IsNullOrEmpty(gamertag))
                    gamertag = Environment.UserName;
                Gamer.SignedInGamers.signIn(new SignedInGamer(gamertag, PlayerIndex.One));
            }
        }

        // There is no marketplace: nothing opens and nothing is bought.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class SignedInGamerCollection
    {
        SignedInGamer playerOne;

        public SignedInGamer this[PlayerIndex index]
        {
            get { return index == PlayerIndex.One ? playerOne : null; }
        }

        public int Count
        {
            get { return playerOne == null ? 0 : 1; }
        }

        internal void signIn(SignedInGamer gamer)
        {
            playerOne = gamer;
        }
    }

    public class SignedInGamer : Gamer
    {
        // Raised only by signOut, which a test calls: there is no sign-out service here.
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsGuest { get { return false; } }
        public bool IsSignedInToLive { get { return true; } }
        public int PartySize { get { return 1; } }
        public GamerPrivileges Privileges { get; private set; }

        internal void signOut()
        {
            SignedInGamers.signIn(null);
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(this));
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class GamerProfile
    {
        // A blank 1x1 grey PNG stands in for every gamer picture.
        static readonly byte[] blankPicture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNoaGj4DwAFhAKAjM1mJgAAAABJRU5ErkJggg==");

        public Stream GetGamerPicture()
        {
            return new MemoryStream(blankPicture, false);
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    public class GamerPrivilegeException : Exception
    {
    }

    /// <summary>
    /// A call that is already finished when it returns, with a signalled wait handle, for the
    /// Begin/End pairs of the storage and session stand-ins.
    /// </summary>
    internal sealed class CompletedResult : IAsyncResult
    {
        public readonly object value;
        readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

        public CompletedResult(object value, AsyncCallback callback, object state)
        {
            this.value = value;
            AsyncState = state;
            if (callback != null)
                callback(this);
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}

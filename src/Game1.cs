/*
 * Runs the whole ring-puzzle game as one XNA Game. Update and Draw each branch on the shared state
 * field, and helper methods handle single-player play, menus, the lobby and online matches. Input
 * in every state is edge-triggered through keyWasPressed, previous and previousB, so a held key
 * acts once and only re-arms after release. Online, the host builds a board and sends its layout
 * ints so every machine builds the same board. Two-player games then relay each move code, larger
 * games relay only line counts, and finish times follow as doubles. Best times persist through the
 * StorageDevice picked at the press-start screen.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using System.Threading;
#endregion

namespace Orbit
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        //Constants
        const int sizeForLocalPlayer = 2;
        const int sizeFactorForSingle = 1;
        /// <summary>
        /// Initialize applies these as the back buffer size. Most draw calls use them for
        /// full-screen rectangles, so the layout below assumes a 1280 by 720 screen.
        /// </summary>
        const int screenWidth = 1280;
        const int screenHeight = 720;
        /// <summary>
        /// Threshold in seconds for the finished-screen animation step. Any frame longer than one
        /// millisecond passes it, so animateSquares runs on nearly every Update while the Finished
        /// state is shown.
        /// </summary>
        const float timeToMove = .001f;
        const float MinTimeSinceLastInput = .25f;
        const float MinTimeSinceLastInputStick = .25f;
        //Variables
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Each branch of Draw calls Begin on this batch once, and Draw calls End once at its
        /// bottom, so every drawn state must begin the batch exactly once.
        /// </summary>
        SpriteBatch spriteBatch;
        /// <summary>
        /// Radial gap in pixels between rings. It is recomputed in Initialize, when single player
        /// starts, and by each multiplayer layout helper (which subtracts 10), so its value depends
        /// on the mode that set it last.
        /// </summary>
        int spaceFromOrigin;
        /// <summary>
        /// The single-player board, which is also the source of piece sizes for layout maths. In
        /// games of three or more, the host inserts this same board as its own entry in
        /// gamersInServer.
        /// </summary>
        GameBoard game;
        Texture2D square, ringBack;
        /// <summary>
        /// Menu entries that track their own highlight. The selected field points at the
        /// highlighted one, and the menus compare entries through getOption rather than by
        /// reference.
        /// </summary>
        MenuSelection HowToPlay, SinglePlayer, OnlinePlay, selected, MainMenu, JoinGameM, RestartM, CreateGameM;
        Texture2D background, titleScreen, HowToPlayF, OnlinePlayerF, SinglePlayerF;

        SoundEffect bubble, move;
        Song music;
        SpriteFont timerFont, completedLines;
        /// <summary>
        /// originX and originY below are overwritten in Initialize with the screen centre, so these
        /// starting values only last until then.
        /// </summary>
        Vector2 origin = new Vector2(400, 300);
        int originX = 400;
        int originY = 300;
        Texture2D CreateGame, JoinGame, QuitGame, Restart, MainMenuF, pauseImage, pressStart, threePlayBack, smallSquare, twoPlayerBack, multPauseMenu, finishedMenu, menuBackground, joinGameMenu;
        Texture2D finishedMultiplayerMenu, hostResults, nonHostResults;
        SpriteFont timeResult, MultiplayerTagFont, BestTimeFont, waitingTimerFont;
        int linesCompleted = 0;
        /// <summary>
        /// Elapsed seconds of the current run, used in both single-player and online play.
        /// saveBestTime writes this value, not bestTime, so it must hold the finished time when a
        /// save happens.
        /// </summary>
        double timer = 0;
        /// <summary>
        /// The game starts at the press-start screen, where the controlling pad, profile and
        /// storage device are chosen.
        /// </summary>
        GameStates state = GameStates.PressStart;
        float timeSinceLastInput = 0.0f;
        /// <summary>
        /// Size factor handed to getRect and getHighRect. The single-player draws and the online
        /// layouts both read it, and the layout helpers reset it to 1.
        /// </summary>
        int sizeFactorForMult = 1;
        /// <summary>
        /// Screen areas where the menu textures are drawn. mainMenu and howToPlay share the same
        /// rectangle, and joinGameR is also the anchor for the text and arrows of both spec
        /// screens.
        /// </summary>
        Rectangle howToPlay = new Rectangle(530, 94, 220, 20);
        Rectangle singlePlayer = new Rectangle(410, 496, 460, 34);
        Rectangle onlinePlay = new Rectangle(454, 580, 386, 34);
        Rectangle joinGameR = new Rectangle(134, 133, 220, 20);
        Rectangle restart = new Rectangle(530, 160, 220, 20);
        Rectangle createGame = new Rectangle(134, 266, 220, 20);
        Rectangle mainMenu = new Rectangle(530, 94, 220, 20);
        /// <summary>
        /// Set when an invite is accepted while still on the press-start screen. It is consumed
        /// there once a storage device exists, which runs the same join steps as OnInviteAccepted.
        /// </summary>
        bool acceptedInvite = false;
        /// <summary>
        /// Shared input latch for every state. A press is handled only while this is false, and the
        /// key and button are stored in previous and previousB. Because the latch carries over when
        /// a press changes state, a still-held Enter cannot also trigger the new screen.
        /// </summary>
        bool keyWasPressed = false;
        Keys previous = Keys.A;
        Buttons previousB = Buttons.B;
        /// <summary>
        /// The one reader and one writer are shared by every send and receive. The protocol has no
        /// header, so a receiver decides whether to read a double or an int from the current state
        /// and from what it already knows about the sender.
        /// </summary>
        PacketReader packetReader = new PacketReader();
        PacketWriter packetWriter = new PacketWriter();
        /// <summary>
        /// Null until a game is hosted or joined. Leaving a lobby or match disposes it, but most
        /// paths keep the disposed reference.
        /// </summary>
        NetworkSession session;
        /// <summary>
        /// The pad that claimed the game at press start. All later input reads, profile lookups and
        /// storage calls use this index.
        /// </summary>
        PlayerIndex controllingPlayer = PlayerIndex.One;
        /// <summary>
        /// Single-player countdown in seconds. Draw shows the truncated value, so a run counts 5,
        /// 4, 3, 2, 1, then GO while the value is below 1, and Update starts play once it reaches
        /// 0.
        /// </summary>
        double waitingTimer = 6;
        /// <summary>
        /// True once the storage selector has been opened, so it is not reopened every frame while
        /// the guide is showing.
        /// </summary>
        bool deviceRequested = false;
        /// <summary>
        /// Filter for the session search, kept in the range 1 to 10. The value 1 means any size:
        /// FindServer then searches without requirements and the spec screen shows Any.
        /// </summary>
        int maxPlayersForSearch = 1;
        /// <summary>
        /// Player limit for a hosted session, kept in the range 2 to 10. CreateGameSpecs also sizes
        /// the host's roster with it.
        /// </summary>
        int maxPlayersForCreate = 10;
        /// <summary>
        /// Private slots for a hosted session, kept between 0 and maxPlayersForCreate minus 1, so
        /// at least one public slot always remains.
        /// </summary>
        int privateSlotsForCreate = 0;
        bool availableSessionExists;
        /// <summary>
        /// Sized to the player count in createMultiPlayerGame. The boards themselves are kept on
        /// each GamerInfo entry.
        /// </summary>
        GameBoard[] gameBoards;
        /// <summary>
        /// Whether the local gamer already has an entry in gamersInServer. The host sets it when
        /// creating a session; joiners start false and add themselves on their first lobby frame.
        /// </summary>
        bool MyTimeAddedToList = false;
        /// <summary>
        /// Best time shown in single player. It is loaded from storage at press start and at each
        /// single-player start, and set to timer when a run beats it.
        /// </summary>
        double bestTime;
        /// <summary>
        /// Seconds left once the first player finishes an online game. At 0, Update forces the
        /// match into Finished for everyone still playing, then restores 60.
        /// </summary>
        double winnerTimer = 60;
        /// <summary>
        /// Lobby start countdown in seconds. The host sets 9 when it presses start, and other paths
        /// reset it to 10.
        /// </summary>
        double multWaitingTime = 10;
        #region "Multiplayer Fields"
        MultiplayerGameType multGameType;
        /// <summary>
        /// Async handle shared by the storage selector at press start and by BeginCreate in
        /// hostGame.
        /// </summary>
        IAsyncResult result;
        MultiPlayerStates multiplayerState = MultiPlayerStates.Playing;
        NetworkSessionJoinException joinError;
        /// <summary>
        /// The results overlay first shows a blank panel (Waiting) for finishedWaitingTimer
        /// seconds, then switches to Ready, which shows the host or non-host options and accepts
        /// input.
        /// </summary>
        FinishedMultStates finishedMultState = FinishedMultStates.Waiting;
        double finishedWaitingTimer = 5.0;
        Texture2D gamerPicture;
        /// <summary>
        /// The board layout ints. The host takes them from a new GameBoard; joiners fill an array
        /// of GameBoard.numberOfSquares entries from the host's packets.
        /// </summary>
        int[] randomSaved;
        /// <summary>
        /// Roster of everyone in the session, sized to the session's max players, with empty slots
        /// left null. Entries are placed by AllGamers position when they arrive, and GamerLeft
        /// compacts the array.
        /// </summary>
        GamerInfo[] gamersInServer;
        /// <summary>
        /// Slot of the local gamer in gamersInServer. It is 0 for the host, the newest slot for a
        /// joiner, and GamerLeft shifts it down when an earlier slot leaves.
        /// </summary>
        int myIndex;
        bool multWaitingTimerStarted = false;
        /// <summary>
        /// True while the winner countdown runs; it is set when any board is complete.
        /// </summary>
        bool timerStarted = false;
        #endregion
        bool controllerDetermined = false;
        /// <summary>
        /// Trial flag captured when single player starts. A trial run ends at six matched lines.
        /// </summary>
        bool trialGame;
        float timeSinceLastMove = 0.0f;
        /// <summary>
        /// The profile picture for the single-player and pause screens is loaded only on the first
        /// draw that finds this false.
        /// </summary>
        bool retrievedImage = false;
        /// <summary>
        /// Results of the last session search. Each new search disposes the previous collection
        /// before replacing it.
        /// </summary>
        AvailableNetworkSessionCollection availableSessions;
        /// <summary>
        /// Scroll window over availableSessions. Draw uses its topIndex, bottomIndex and
        /// selectedIndex, and joining uses selectedIndex.
        /// </summary>
        ServerList servers;
        bool isServer;
        FindingGameState findGameState = FindingGameState.Loading;
        /// <summary>
        /// A 720 by 720 panel centred on the 1280-wide screen: 280 + 720 + 280 = 1280. Menus,
        /// credits and results overlays use it.
        /// </summary>
        Rectangle menusRectangle = new Rectangle(280, 0, 720, 720);
        /// <summary>
        /// Makes sure the local finish time is sent and saved only once per match; resetStats and
        /// the leave paths clear it.
        /// </summary>
        bool timeSent = false;
        float timeSinceLastInputStick = 0.0f;
        /// <summary>
        /// X centre of the local board in online layouts; the Y centre used with it is 360.
        /// </summary>
        int originXForLocal = 335;
        int squareSizeDifference = 0;
        int squareSizeDifferenceO = 0;
        int spaceFromOriginO = 0;
        /// <summary>
        /// Board centres for online layouts. Slot 0 is the local board; slots 1 and 2 hold the
        /// opponents' boards in the two- and three-board layouts.
        /// </summary>
        int[] listOfXOrigins = new int[3] { 0, 0, 0 };
        int[] listOfYOrigins = new int[3] { 0, 0, 0 };
        int gamerPictureSizeM;
        Texture2D gamerPictureTest;
        string gamerTagTest;
        bool pictureGrabbed = false;
        /// <summary>
        /// Lets drawMultiplayerTest compute its layout once.
        /// </summary>
        bool graphicsSet = false;
        /// <summary>
        /// X position of the opponent text list in games of three or more players.
        /// </summary>
        int xOriginForText = 810;
        #region "Setting up for buildings"
        /// <summary>
        /// Layout flags for the online draw helpers. Each helper computes its layout once, sets its
        /// own flag and clears the others, so switching modes forces a recompute; starting single
        /// player clears all three.
        /// </summary>
        Boolean fourPlayerUpSet = false;
        Boolean threePlayerSet = false;
        Texture2D[] gamerPictures;
        bool obtainedGamerPic = false;
        Boolean twoPlayerSet = false;
        Texture2D gamerPic;
        /// <summary>
        /// Placeholder names and list used by createOnlineLobby and updateTestLists.
        /// </summary>
        string[] testingServers;
        int numOfServersTest = 15;
        ServerList testList;
        #endregion
        Texture2D CreditsMenu;
        Song MenuMusic;
        Texture2D upArrow, downArrow, leftArrow, rightArrow;
        Texture2D hostLobby, nonHostLobby;
        Texture2D howToPlay1, howToPlay2, hostWaitingLobby;

        /// <summary>
        /// Each value selects a branch in Update and in Draw. Some values are handled on only one
        /// side: MultiplayerTestingStart and MultiplayerTesting are read in Update, and
        /// Multiplayer2Test only in Draw.
        /// </summary>
        enum GameStates
        {
            TitleScreen,
            PressStart,
            Playing,
            FindGame,
            Finished,
            Paused,
            MultiplayerMenu,
            OnlineLobby,
            MultiPlayerGame,
            MultiplayerTesting,
            MultiplayerTestingStart,
            WaitingToStart,
            JoinGameSpecs,
            CreateGameSpecs,
            MultiplayerFinished,
            Multiplayer2Test,
            JoinError,
            HowToPlay1,
            HowToPlay2,
            Credits,
        };

        /// <summary>
        /// TwoPlayerGame is chosen only when exactly two gamers are present; any other count gives
        /// ThreeUpPlayerGame.
        /// </summary>
        enum MultiplayerGameType
        {
            TwoPlayerGame,
            ThreeUpPlayerGame

        }

        /// <summary>
        /// Sub-state inside the MultiPlayerGame state. It decides which input the update helpers
        /// accept and which overlay Draw adds.
        /// </summary>
        enum MultiPlayerStates
        {
            Playing,
            Paused,
            Finished
        };

        /// <summary>
        /// Loading makes the next Update run a blocking search in FindServer; Scrolling shows the
        /// results and takes input.
        /// </summary>
        enum FindingGameState
        {
            Loading,
            Scrolling
        };

        /// <summary>
        /// Index into NetworkSessionProperties. Slot MaxPlayers carries the host's player limit,
        /// which joiners read to size their roster and the search uses as its filter.
        /// </summary>
        enum SessionProperty
        {
            MaxPlayers,
        }

        enum FinishedMultStates
        {
            Waiting,
            Ready
        };

        /// <summary>
        /// Move codes sent as ints in two-player games. The wire value is the member's position, so
        /// reordering or inserting members changes the codes and breaks play between builds. The
        /// receiving switch handles only the move members; any other code is ignored.
        /// </summary>
        enum GameMoves
        {
            StartGame,
            SelectedMovedClock,
            SelectedMovedCounter,
            SelectedMovedUp,
            SelectedMovedDown,
            SelectedMovedSwap,
            RotateClock,
            RotateCounter,
            SelectedMovePosition,
            Finished,
        }
        /// <summary>
        /// Storage device chosen at press start; getBestTime and saveBestTime read and write the
        /// best time through it.
        /// </summary>
        StorageDevice device;

        /// <summary>
        /// The GamerServicesComponent must be registered for the Gamer and Guide calls used
        /// everywhere else. The invite and sign-out handlers stay subscribed for the life of the
        /// game.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Components.Add(new GamerServicesComponent(this));
            Content.RootDirectory = "Content";
            NetworkSession.InviteAccepted += OnInviteAccepted;
            SignedInGamer.SignedOut += gamerSignedOut;
        }

        /// <summary>
        /// Reacts only when the controlling player's non-guest profile signs out. It sends the game
        /// back to press start so a controller, profile and storage device are chosen again, and
        /// stops the music. Any session is disposed, but the field keeps the disposed object.
        /// </summary>
        private void gamerSignedOut(Object sender, SignedOutEventArgs args)
        {
            if (args.Gamer.PlayerIndex == controllingPlayer)
            {
                if (!args.Gamer.IsGuest)
                {
                    controllerDetermined = false;
                    deviceRequested = false;
                    state = GameStates.PressStart;
                    MediaPlayer.Stop();
                    if (session != null)
                    {
                        session.Dispose();
                    }

                }
            }
        }

        /// <summary>
        /// Any current session is disposed first. Joining needs a signed-in controlling player and
        /// a storage device, so while still on the press-start screen the invite is only queued.
        /// </summary>
        private void OnInviteAccepted(object sender, InviteAcceptedEventArgs args)
        {
            if (session != null)
            {
                session.Dispose();
                session = null;
            }
            if (state != GameStates.PressStart)
            {
                try
                {
                    List<SignedInGamer> localGamers = new List<SignedInGamer>();
                    localGamers.Add(Gamer.SignedInGamers[controllingPlayer]);
                    session = NetworkSession.JoinInvited(localGamers);
                    // The joiner's roster takes its size from the host's MaxPlayers property
                    // rather than from the session's own limit.
                    gamersInServer = new GamerInfo[session.SessionProperties[(int)SessionProperty.MaxPlayers].Value];
                    MyTimeAddedToList = false;
                    // Sends the local best time as a double. The lobby code on the other machines
                    // reads each such packet to add this gamer to their rosters.
                    packetWriter.Write(getBestTime(device, controllingPlayer));
                    session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    // The handlers are attached after the join, so they only see changes made
                    // after this point.
                    session.GamerJoined += GamerJoined;
                    session.GamerLeft += GamerLeft;
                    state = GameStates.OnlineLobby;
                }
                catch (NetworkSessionJoinException e)
                {
                    // The JoinError screen reads joinError.JoinError to choose its message.
                    joinError = e;
                    state = GameStates.JoinError;
                }
            }
            else
            {
                // the invite was accepted before the title screen, so we queue it up
                acceptedInvite = true;
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Sets the 1280 by 720 back buffer and then takes its centre as the board origin, 640
            // by 360.
            IsMouseVisible = true;
            graphics.PreferredBackBufferWidth = screenWidth;
            graphics.PreferredBackBufferHeight = screenHeight;
            graphics.ApplyChanges();

            originX = (graphics.PreferredBackBufferWidth / 2);
            originY = (graphics.PreferredBackBufferHeight / 2);

            game = new GameBoard();
            // Ring spacing fits the rings into half the screen height minus half a piece and a
            // 30-pixel margin, using integer division. For example, a 40-pixel piece and 6 rings
            // give (360 - (20 + 30)) / 6 = 51.
            spaceFromOrigin = (graphics.PreferredBackBufferHeight / 2 - (game.getBiggestRing().getSquare(1).getPieceHeight() / 2 + 30)) / GameBoard.numOfRings;
            HowToPlay = new MenuSelection(howToPlay, "HowToPlay");
            SinglePlayer = new MenuSelection(singlePlayer, "SinglePlayer");
            OnlinePlay = new MenuSelection(onlinePlay, "OnlinePlay");
            RestartM = new MenuSelection(restart, "Restart");
            MainMenu = new MenuSelection(mainMenu, "MainMenu");
            CreateGameM = new MenuSelection(createGame, "CreateGame");
            JoinGameM = new MenuSelection(joinGameR, "JoinGame");
            // The title menu opens with Single Player highlighted; the title-screen handlers
            // assume exactly one of its three entries is selected.
            selected = SinglePlayer;
            SinglePlayer.select();
            SoundEffect.MasterVolume = .1f;
            // base.Initialize also initializes the registered components and leads to LoadContent,
            // so the fields set above exist before any content is loaded.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Loads every texture, font, sound and song once. The names are resolved under the
            // Content root, and a missing asset throws at startup instead of later.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            square = Content.Load<Texture2D>("Square");
            ringBack = Content.Load<Texture2D>("Circle");
            background = Content.Load<Texture2D>("Background");
            bubble = Content.Load<SoundEffect>(@"Sounds\Bubble");
            move = Content.Load<SoundEffect>(@"Sounds\Move");
            music = Content.Load<Song>(@"Sounds\Nothing_Personal_full_mix_mp3");
            timerFont = Content.Load<SpriteFont>(@"Fonts\Timer");
            completedLines = Content.Load<SpriteFont>(@"Fonts\LinesCompleted");
            titleScreen = Content.Load<Texture2D>("Orbit MenuNo");
            HowToPlayF = Content.Load<Texture2D>(@"MenuOpts\how to play");
            OnlinePlayerF = Content.Load<Texture2D>(@"MenuOpts\online player");
            SinglePlayerF = Content.Load<Texture2D>(@"MenuOpts\single player");
            CreateGame = Content.Load<Texture2D>(@"MenuOpts\Create Game");
            JoinGame = Content.Load<Texture2D>(@"MenuOpts\JoinGame");
            QuitGame = Content.Load<Texture2D>(@"MenuOpts\QuitGame");
            Restart = Content.Load<Texture2D>(@"MenuOpts\Restart");
            MainMenuF = Content.Load<Texture2D>(@"MenuOpts\Main Menu");
            pauseImage = Content.Load<Texture2D>(@"Pause Menu");
            pressStart = Content.Load<Texture2D>(@"start background game");
            threePlayBack = Content.Load<Texture2D>(@"Background 3players");
            MultiplayerTagFont = Content.Load<SpriteFont>(@"Fonts\OtherGamerTag");
            BestTimeFont = Content.Load<SpriteFont>(@"Fonts\SpriteFont1");
            waitingTimerFont = Content.Load<SpriteFont>(@"Fonts\BigFont");
            smallSquare = Content.Load<Texture2D>(@"smallSquare");
            twoPlayerBack = Content.Load<Texture2D>("Background 2players blk");
            multPauseMenu = Content.Load<Texture2D>("Multiplayer Pause Menu");
            finishedMenu = Content.Load<Texture2D>("Single player Completed Menu");
            timeResult = Content.Load<SpriteFont>(@"Fonts\TimeResult");
            menuBackground = Content.Load<Texture2D>("MenuBackground");
            joinGameMenu = Content.Load<Texture2D>("Join Game Menu");
            finishedMultiplayerMenu = Content.Load<Texture2D>("ResultsBlank");
            hostResults = Content.Load<Texture2D>("Results Host");
            nonHostResults = Content.Load<Texture2D>("Results NonHost");
            howToPlay1 = Content.Load<Texture2D>("HowToPlay1");
            howToPlay2 = Content.Load<Texture2D>("HowToPlay2");
            hostLobby = Content.Load<Texture2D>("hostLobby");
            nonHostLobby = Content.Load<Texture2D>("nonHostLobby");
            upArrow = Content.Load<Texture2D>(@"arrows up");
            downArrow = Content.Load<Texture2D>(@"arrows down");
            leftArrow = Content.Load<Texture2D>(@"arrows left");
            rightArrow = Content.Load<Texture2D>(@"arrows right");
            hostWaitingLobby = Content.Load<Texture2D>(@"HostWaitingLobby");
            MenuMusic = Content.Load<Song>(@"Sounds\Planning_Attack_full_mix_mp3");
            CreditsMenu = Content.Load<Texture2D>(@"Credit Menu");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            #region MultiplayerTesting
            // Testing entry: Enter or Start on pad one moves to Multiplayer2Test, which only Draw
            // handles.
            if (state == GameStates.MultiplayerTestingStart)
            {
                KeyboardState keyboard = Keyboard.GetState();
                GamePadState controller = GamePad.GetState(PlayerIndex.One);
                if (keyboard.IsKeyDown(Keys.Enter) || controller.IsButtonDown(Buttons.Start))
                {
                    state = GameStates.Multiplayer2Test;
                }
            }
            // The else below belongs to this MultiplayerTesting check, so every other state,
            // including MultiplayerTestingStart, falls into the main dispatch.
            if (state == GameStates.MultiplayerTesting)
            {
                saveBestTime();
            }
            #endregion
            else
            {
                #region "Used Shell Code For"
                // Press start: claim a controller, make sure it has a profile, then get a storage
                // device before the title screen.
                if (state == GameStates.PressStart)
                {
                    // Until a pad claims the game, input and profile lookups use pad one.
                    if (!controllerDetermined)
                    {
                        controllingPlayer = PlayerIndex.One;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.Space))
                    {
                        controllingPlayer = PlayerIndex.One;
                        controllerDetermined = true;
                    }
                    // Checks pads one to four in order and stops at the first that presses Start;
                    // the loop condition also stops once Space has claimed pad one.
                    for (PlayerIndex index = PlayerIndex.One; !controllerDetermined && !(index > PlayerIndex.Four); ++index)
                    {
                        if (GamePad.GetState(index).Buttons.Start == ButtonState.Pressed)
                        {
                            previousB = Buttons.Start;
                            controllingPlayer = index;
                            controllerDetermined = true;
                        }
                    }
                    if (controllerDetermined)
                    {
                        // With no profile on the chosen pad, the sign-in guide opens and the claim
                        // is cleared, so the player presses Start again after signing in. If the
                        // guide is already open, the exception is ignored and nothing changes this
                        // frame.
                        if (Gamer.SignedInGamers[controllingPlayer] == null && !Guide.IsVisible)
                        {
                            try
                            {
                                controllerDetermined = false;
                                Guide.ShowSignIn(1, false);

                            }
                            catch (GuideAlreadyVisibleException e)
                            {
                            }


                        }
                        else
                        {
                            // The selector opens only once per claim; deviceRequested stays true
                            // until the result comes back.
                            if (!Guide.IsVisible && !deviceRequested)
                            {
                                try
                                {
                                    result = StorageDevice.BeginShowSelector(controllingPlayer, null, null);
                                    deviceRequested = true;
                                }
                                catch (GuideAlreadyVisibleException e)
                                {
                                }

                               
                            }
                        }

                    }
                    // The selector is polled each frame. If the player cancels, the device is
                    // null: the claim is cleared and the else below clears deviceRequested, so
                    // pressing Start starts the whole sequence again.
                    if (result != null && result.IsCompleted && deviceRequested)
                    {
                        device = StorageDevice.EndShowSelector(result);
                        if(device == null)
                            controllerDetermined = false;
                        if (device != null && device.IsConnected)
                        {                            
                            // The stored best time is loaded here so the title and single-player
                            // screens can show it.
                            bestTime = getBestTime(device, controllingPlayer);
                            MediaPlayer.Play(MenuMusic);
                            MediaPlayer.IsRepeating = true;
                            // A queued invite is joined now that a controller and device exist,
                            // using the same steps as OnInviteAccepted.
                            if (acceptedInvite)
                            {
                                try
                                {
                                    
                                    acceptedInvite = false;
                                    List<SignedInGamer> localGamers = new List<SignedInGamer>();
                                    localGamers.Add(Gamer.SignedInGamers[controllingPlayer]);
                                    session = NetworkSession.JoinInvited(localGamers);
                                    gamersInServer = new GamerInfo[session.SessionProperties[(int)SessionProperty.MaxPlayers].Value];
                                    packetWriter.Write(getBestTime(device, controllingPlayer));
                                    session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                                    session.GamerJoined += GamerJoined;
                                    session.GamerLeft += GamerLeft;
                                    state = GameStates.OnlineLobby;
                                }
                                catch (NetworkSessionJoinException e)
                                {
                                    joinError = e;
                                    state = GameStates.JoinError;
                                }
                            }
                            else
                            {
                                MediaPlayer.Play(MenuMusic);
                                MediaPlayer.IsRepeating = true;
                                state = GameStates.TitleScreen;
                            }
                        }
                        else
                        {
                            deviceRequested = false;
                        }
                    }
                }
                else if (state == GameStates.TitleScreen)
                {

                    // Back on the controlling pad quits the game from the title screen.
                    if (GamePad.GetState(controllingPlayer).Buttons.Back == ButtonState.Pressed)
                        Exit();
                    updateTitleScreenState(gameTime);
                }
                else if (state == GameStates.Credits)
                {
                    // Credits only waits for Escape or B to return to the title.
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            state = GameStates.TitleScreen;
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                }
                else if (state == GameStates.HowToPlay1)
                {
                    // First help page: Enter or A goes to the second page, and Escape or B returns
                    // to the title with Single Player highlighted again.
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            previous = Keys.Enter;
                            previousB = Buttons.A;
                            keyWasPressed = true;
                            state = GameStates.HowToPlay2;
                        }
                        else if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            state = GameStates.TitleScreen;
                            selected = SinglePlayer;
                            SinglePlayer.select();
                            OnlinePlay.unselect();
                            HowToPlay.unselect();
                        }

                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                }
                else if (state == GameStates.HowToPlay2)
                {
                    // Second help page: Enter or A finishes on the title screen, and Escape or B
                    // goes back to the first page.
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            previous = Keys.Enter;
                            previousB = Buttons.A;
                            keyWasPressed = true;
                            state = GameStates.TitleScreen;
                            selected = SinglePlayer;
                            SinglePlayer.select();
                            OnlinePlay.unselect();
                            HowToPlay.unselect();
                        }
                        else if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            state = GameStates.HowToPlay1;
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                }
                else if (state == GameStates.MultiplayerMenu)
                {
                    updateMultiplayerMenuState(gameTime);
                }
                else if (state == GameStates.JoinGameSpecs)
                {
                    // Join options: left and right change the size filter between 1 and 10, Enter
                    // searches, and Escape returns to the online menu.
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.Right) || controller.DPad.Right == ButtonState.Pressed)
                        {
                            previous = Keys.Right;
                            previousB = Buttons.DPadRight;
                            keyWasPressed = true;
                            if (maxPlayersForSearch < 10)
                                maxPlayersForSearch++;
                        }
                        else if (keyboard.IsKeyDown(Keys.Left) || controller.DPad.Left == ButtonState.Pressed)
                        {
                            previous = Keys.Left;
                            previousB = Buttons.DPadLeft;
                            keyWasPressed = true;
                            if (maxPlayersForSearch > 1)
                                maxPlayersForSearch--;
                        }
                        else if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            previous = Keys.Enter;
                            previousB = Buttons.A;
                            keyWasPressed = true;
                            // Setting Loading makes the next FindGame update run the search.
                            state = GameStates.FindGame;
                            findGameState = FindingGameState.Loading;
                        }
                        else if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            state = GameStates.MultiplayerMenu;
                            selected = JoinGameM;
                            JoinGameM.select();
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                }
                else if (state == GameStates.CreateGameSpecs)
                {
                    // Create options: left and right set the player limit, up and down set private
                    // slots, Enter hosts, and Escape backs out.
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            previous = Keys.Enter;
                            previousB = Buttons.A;
                            keyWasPressed = true;
                            // The host's roster is sized to its own limit, and the host takes slot
                            // 0 with its tag, picture and stored best time.
                            gamersInServer = new GamerInfo[maxPlayersForCreate];
                            try
                            {
                                gamersInServer[0] = new GamerInfo(Gamer.SignedInGamers[controllingPlayer].Gamertag, Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[controllingPlayer].GetProfile().GetGamerPicture()), getBestTime(device, controllingPlayer), 0);
                            }
                            catch (InvalidOperationException e)
                            {
                                // Falls back to no picture when the profile picture cannot be
                                // read; the draw code skips null pictures.
                                gamersInServer[0] = new GamerInfo(Gamer.SignedInGamers[controllingPlayer].Gamertag, null, getBestTime(device, controllingPlayer), 0);
                            }
                            myIndex = 0;
                            MyTimeAddedToList = true;
                            // hostGame blocks until the session exists, so the lobby starts with a
                            // live session.
                            hostGame();
                            state = GameStates.OnlineLobby;
                        }
                        else if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            selected = CreateGameM;
                            CreateGameM.select();
                            state = GameStates.MultiplayerMenu;

                        }
                        else if (keyboard.IsKeyDown(Keys.Left) || controller.DPad.Left == ButtonState.Pressed)
                        {
                            previous = Keys.Left;
                            previousB = Buttons.DPadLeft;
                            keyWasPressed = true;
                            // The limit never drops below 2, and private slots are clamped to stay
                            // below it. For example, limit 3 with 2 private slots becomes limit 2
                            // with 1 private slot.
                            if (maxPlayersForCreate > 2) {
                                maxPlayersForCreate--;
                                if (privateSlotsForCreate >= maxPlayersForCreate)
                                {
                                    privateSlotsForCreate--;
                                }
                            }
                        }
                        else if (keyboard.IsKeyDown(Keys.Right) || controller.DPad.Right == ButtonState.Pressed)
                        {
                            previous = Keys.Right;
                            previousB = Buttons.DPadRight;
                            keyWasPressed = true;
                            if (maxPlayersForCreate < 10)
                            {
                                maxPlayersForCreate++;
                            }
                        }
                        else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                        {
                            previous = Keys.Up;
                            previousB = Buttons.DPadUp;
                            keyWasPressed = true;
                            // Private slots stop at the limit minus one. For example, with a limit
                            // of 4, up can raise private slots to 3 but no further.
                            if (privateSlotsForCreate < maxPlayersForCreate - 1)
                            {
                                privateSlotsForCreate++;
                            }
                        }
                        else if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                        {
                            previous = Keys.Down;
                            previousB = Buttons.DPadDown;
                            keyWasPressed = true;
                            if (privateSlotsForCreate > 0)
                            {
                                privateSlotsForCreate--;
                            }
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                }
                else if (state == GameStates.OnlineLobby)
                {
                    // session.Update pumps the network and raises the GamerJoined and GamerLeft
                    // events handled below.
                    if (session != null)
                    {
                        session.Update();

                    }
                    // A joiner sees the host close joining when the host starts the countdown, and
                    // starts its own countdown display to match.
                    if (!session.IsHost)
                    {
                        if (session.AllowJoinInProgress == false)
                            multWaitingTimerStarted = true;
                    }
                    // A joiner leaves the lobby when the host's StartGame puts the session into
                    // Playing. The host sent the layout ints before calling StartGame, so they are
                    // already queued here.
                    if (session.SessionState == NetworkSessionState.Playing && !session.IsHost)
                    {
                        multWaitingTimerStarted = false;
                        multWaitingTime = 10;
                        int index = 0;
                        randomSaved = new int[GameBoard.numberOfSquares];
                        // Reads one int per packet into the layout in arrival order. Packets from
                        // the local gamer are skipped, and anything past the array's length is
                        // dropped.
                        while (session.LocalGamers[0].IsDataAvailable)
                        {
                            NetworkGamer sender;
                            session.LocalGamers[0].ReceiveData(packetReader, out sender);
                            if (!sender.IsLocal && index < randomSaved.Length)
                            {
                                randomSaved[index] = packetReader.ReadInt32();
                                index++;
                            }
                        }
                        // Builds the boards from the host's layout so every machine starts from
                        // the same position.
                        createMultiPlayerGame(session.AllGamers.Count, randomSaved);
                        state = GameStates.MultiPlayerGame;
                        MediaPlayer.Play(music);
                    }
                    // The remaining lobby packets are best times (doubles). A sender not yet in
                    // the roster is stored at the slot matching its position in AllGamers; a
                    // packet from a known sender is not read.
                    while (session.LocalGamers[0].IsDataAvailable)
                    {
                        NetworkGamer sender;
                        session.LocalGamers[0].ReceiveData(packetReader, out sender);
                        if (!sender.IsLocal)
                        {
                            if (!gamerAdded(sender.Gamertag))
                            {
                                for (int i = 0; i < session.AllGamers.Count; i++)
                                {
                                    if (sender.Gamertag.Equals(session.AllGamers[i].Gamertag))
                                    {
                                        Texture2D image;
                                        try
                                        {
                                            image = Texture2D.FromStream(this.GraphicsDevice, session.AllGamers[i].GetProfile().GetGamerPicture());
                                        }
                                        catch (GamerPrivilegeException e)
                                        {
                                            image = null;
                                        }
                                        // The sender's packet is read only here, so the double is
                                        // consumed only when a new roster entry is made.
                                        gamersInServer[i] = new GamerInfo(sender.Gamertag, image, packetReader.ReadDouble(), i);
                                    }
                                }
                            }
                        }
                    }
                    // A joiner adds itself at the last AllGamers position, taking itself to be the
                    // newest member. For example, joining a session that already has two gamers
                    // gives a count of 3, so slot 2 and myIndex 2.
                    if (!MyTimeAddedToList)
                    {
                        try
                        {
                            gamersInServer[session.AllGamers.Count - 1] = new GamerInfo(Gamer.SignedInGamers[controllingPlayer].Gamertag, Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[controllingPlayer].GetProfile().GetGamerPicture()), getBestTime(device, controllingPlayer), session.AllGamers.Count - 1);
                        }
                        catch (InvalidOperationException e)
                        {
                            gamersInServer[session.AllGamers.Count - 1] = new GamerInfo(Gamer.SignedInGamers[controllingPlayer].Gamertag, null, getBestTime(device, controllingPlayer), session.AllGamers.Count - 1);
                        }
                        myIndex = session.AllGamers.Count - 1;
                        MyTimeAddedToList = true;
                    }
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        // The host can start only with at least two gamers and no countdown
                        // running. Starting closes the session to new joins and sets a 9-second
                        // countdown.
                        if (session.IsHost)
                        {
                            if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.Start == ButtonState.Pressed)
                            {
                                previous = Keys.Enter;
                                previousB = Buttons.Start;
                                keyWasPressed = true;
                                if (session.AllGamers.Count > 1 && !multWaitingTimerStarted)
                                {
                                    session.AllowJoinInProgress = false;
                                    multWaitingTimerStarted = true;
                                    multWaitingTime = 9;
                                    multiplayerState = MultiPlayerStates.Playing;
                                }
                            }
                        }
                        // Escape or B leaves the lobby: the session is disposed and the lobby
                        // fields are reset so the next join starts fresh.
                        if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {

                            session.Dispose();
                            multWaitingTime = 10;
                            multWaitingTimerStarted = false;
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            MyTimeAddedToList = false;
                            state = GameStates.MultiplayerMenu;
                            multiplayerState = MultiPlayerStates.Playing;
                            selected = JoinGameM;
                            JoinGameM.select();
                        }
                        else if (keyboard.IsKeyDown(Keys.X) || controller.Buttons.X == ButtonState.Pressed)
                        {
                            previous = Keys.X;
                            previousB = Buttons.X;
                            keyWasPressed = true;
                            if (Gamer.SignedInGamers[controllingPlayer].PartySize > 1 && session.AllGamers.Count < session.MaxGamers)
                                session.LocalGamers[0].SendPartyInvites();
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                    // If players leave and fewer than two remain, the countdown is cancelled and
                    // joining reopens; otherwise it counts down by the frame time.
                    if (multWaitingTimerStarted)
                    {
                        if (session.AllGamers.Count < 2)
                        {
                            multWaitingTimerStarted = false;
                            multWaitingTime = 9;
                            session.AllowJoinInProgress = true;
                        }
                        else
                        {
                            multWaitingTime -= gameTime.ElapsedGameTime.TotalSeconds;
                        }
                    }
                    // When the countdown ends, the host builds its board and sends the layout
                    // before StartGame, so joiners find the layout queued when they see the
                    // Playing state.
                    if (multWaitingTime <= 0 && session.IsHost)
                    {
                        createMultiPlayerGame(session.AllGamers.Count);
                        session.StartGame();
                        multiplayerState = MultiPlayerStates.Playing;
                        state = GameStates.MultiPlayerGame;
                        multWaitingTimerStarted = false;
                        multWaitingTime = 10;
                        MediaPlayer.Play(music);
                        MediaPlayer.IsRepeating = true;
                    }
                }
                else if (state == GameStates.WaitingToStart)
                {
                    // Counts the single-player countdown down and, once it reaches 0, restores 6
                    // seconds for the next run and starts play.
                    waitingTimer -= gameTime.ElapsedGameTime.TotalSeconds;
                    if (waitingTimer <= 0)
                    {
                        waitingTimer = 6;
                        state = GameStates.Playing;
                    }
                }
                else if (state == GameStates.MultiplayerFinished)
                {
                }
                else if (state == GameStates.Playing)
                {
                    updatePlayingState(gameTime);
                }
                else if (state == GameStates.MultiPlayerGame)
                {
                    // The session is pumped every frame of a match, and the winner countdown runs
                    // only after someone has finished.
                    session.Update();
                    if (timerStarted)
                    {
                        winnerTimer -= gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    if (winnerTimer <= 0)
                    {
                        multiplayerState = MultiPlayerStates.Finished;
                        timerStarted = false;
                        winnerTimer = 60;
                    }
                    // The mode was fixed in createMultiPlayerGame by the player count at start.
                    if (multGameType == MultiplayerGameType.TwoPlayerGame)
                    {
                        update2PlayerMultiplayerGame(gameTime, session.AllGamers.Count);
                    }
                    else
                    {
                        updateThreeUpGame(gameTime);
                    }
                    // Once the match is Finished, the blank results panel stays for five seconds
                    // before the options appear; the timer is refilled for the next match.
                    if (multiplayerState == MultiPlayerStates.Finished)
                    {
                        if (finishedMultState == FinishedMultStates.Waiting)
                        {
                            if (finishedWaitingTimer <= 0.0)
                            {
                                finishedMultState = FinishedMultStates.Ready;
                                finishedWaitingTimer = 5.0;
                            }
                            else
                            {
                                finishedWaitingTimer -= gameTime.ElapsedGameTime.TotalSeconds;
                            }
                        }
                    }
                }
                else if (state == GameStates.FindGame)
                {
                    // While Loading, FindServer runs a blocking search each frame until it sets
                    // Scrolling.
                    if (findGameState == FindingGameState.Loading)
                    {
                        FindServer();
                    }
                    else
                    {
                        KeyboardState keyboard = Keyboard.GetState();
                        GamePadState controller = GamePad.GetState(controllingPlayer);
                        // Records whether the last search found anything, so Enter is ignored on
                        // an empty list.
                        if (availableSessions.Count < 1)
                        {
                            availableSessionExists = false;
                        }
                        else
                        {
                            availableSessionExists = true;
                        }
                        if (!keyWasPressed)
                        {
                            // Y searches again by going back to Loading.
                            if (keyboard.IsKeyDown(Keys.Y) || controller.Buttons.Y == ButtonState.Pressed)
                            {
                                previous = Keys.Y;
                                previousB = Buttons.Y;
                                keyWasPressed = true;
                                findGameState = FindingGameState.Loading;
                            }
                            else if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                            {
                                previous = Keys.Escape;
                                previousB = Buttons.B;
                                keyWasPressed = true;
                                state = GameStates.JoinGameSpecs;
                            }
                            else if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                            {
                                previous = Keys.Down;
                                previousB = Buttons.DPadDown;
                                keyWasPressed = true;
                                // Up and down move the selection through ServerList, which keeps
                                // the visible window in step.
                                servers.incrementIndex();
                            }
                            else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                            {
                                previous = Keys.Up;
                                previousB = Buttons.DPadUp;
                                keyWasPressed = true;
                                servers.decrementIndex();
                            }
                            else if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                            {
                                previous = Keys.Enter;
                                previousB = Buttons.A;
                                keyWasPressed = true;
                                if (availableSessionExists)
                                {
                                    try
                                    {

                                        // Join blocks until it succeeds or throws. On success the
                                        // roster is sized from the host's MaxPlayers, and the
                                        // local best time is sent as in OnInviteAccepted.
                                        session = NetworkSession.Join(availableSessions[servers.selectedIndex]);
                                        gamersInServer = new GamerInfo[session.SessionProperties[(int)SessionProperty.MaxPlayers].Value];
                                        MyTimeAddedToList = false;
                                        packetWriter.Write(getBestTime(device, controllingPlayer));
                                        session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                                        session.GamerJoined += GamerJoined;
                                        session.GamerLeft += GamerLeft;
                                        state = GameStates.OnlineLobby;
                                    }
                                    catch (NetworkSessionJoinException e)
                                    {
                                        joinError = e;
                                        state = GameStates.JoinError;
                                    }
                                }
                            }
                        }
                        if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                        {
                            keyWasPressed = false;
                        }
                    }
                }
                else if (state == GameStates.JoinError)
                {
                    // The error screen only accepts Escape or B, which returns to the online menu
                    // with Join Game highlighted.
                    KeyboardState keyboard = Keyboard.GetState();
                    GamePadState controller = GamePad.GetState(controllingPlayer);
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.B;
                            keyWasPressed = true;
                            state = GameStates.MultiplayerMenu;
                            selected = JoinGameM;
                            JoinGameM.select();
                            CreateGameM.unselect();
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                }
                else if (state == GameStates.Paused)
                {
                    updatePausedState(gameTime);
                }
                else if (state == GameStates.Finished)
                {
                    updateFinishedState(gameTime);
                }
                #endregion
            }
            // base.Update also updates the registered components, including
            // GamerServicesComponent.
            base.Update(gameTime);
        }

        /// <summary>
        /// On every GamerJoined event this machine sends its best time again, so a newcomer
        /// receives one best-time packet from each member and can fill its roster.
        /// </summary>
        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            packetWriter.Write(getBestTime(device, controllingPlayer));
            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Removes the departed gamer from the roster by tag and closes the gap. For example, with
        /// roster [A, B, C, D] and myIndex 3, B leaving gives [A, C, D, null] and myIndex 2.
        /// </summary>
        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // If the departed gamertag is not found, ind stays -1 and the roster is left as it is.
            int ind = -1;
            // Empty slots throw on the tag access; the catch skips them. If a tag appears more
            // than once, the last match wins.
            for (int i = 0; i < gamersInServer.Length; i++)
            {
                try
                {
                    if (e.Gamer.Gamertag.Equals(gamersInServer[i].gamerTag))
                    {
                        ind = i;
                    }
                }
                catch (NullReferenceException exe)
                {
                }
            }
            if (ind < 0)
            {
                return;
            }

            // Shifts every later entry down one slot and clears the last slot, so the roster stays
            // packed from slot 0.
            for (int i = ind; i < gamersInServer.Length - 1; i++)
            {
                gamersInServer[i] = gamersInServer[i + 1];
            }
            gamersInServer[gamersInServer.Length - 1] = null;
            // The local slot moves down only when the removed slot was before it.
            if (myIndex > ind)
            {
                myIndex--;
            }
        }

        /// <summary>
        /// Linear scan by gamertag; null slots throw inside the loop and are skipped by the catch,
        /// so an empty roster returns false.
        /// </summary>
        public bool gamerAdded(String gamerTag)
        {
            for (int i = 0; i < gamersInServer.Length; i++)
            {
                try
                {
                    if (gamersInServer[i].gamerTag.Equals(gamerTag))
                        return true;
                }
                catch (NullReferenceException e)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Each branch begins the sprite batch itself, then the shared End at the bottom of
            // Draw flushes whatever it drew.
            if (state == GameStates.PressStart)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(pressStart, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            }
            else if (state == GameStates.Multiplayer2Test)
            {
                multiplayerLobbyDrawTest();
            }
            else if (state == GameStates.Credits)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(menuBackground, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
                spriteBatch.Draw(CreditsMenu, menusRectangle, Color.White);
            }
            else if (state == GameStates.MultiplayerTestingStart)
            {
                spriteBatch.Begin();
            }
            else if (state == GameStates.TitleScreen)
            {
                drawTitleScreenState(gameTime);
            }
            else if (state == GameStates.HowToPlay1)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(titleScreen, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
                spriteBatch.Draw(howToPlay1, menusRectangle, Color.White);
            }
            else if (state == GameStates.HowToPlay2)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(titleScreen, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
                spriteBatch.Draw(howToPlay2, menusRectangle, Color.White);
            }
            else if (state == GameStates.MultiplayerMenu)
            {
                drawMultiplayerMenuState(gameTime);
            }
            else if (state == GameStates.JoinGameSpecs)
            {
                drawJoinGameSpecs(gameTime);
            }
            else if (state == GameStates.CreateGameSpecs)
            {
                drawCreateGameSpecs(gameTime);
            }
            else if (state == GameStates.JoinError)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(menuBackground, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
                spriteBatch.Draw(joinGameMenu, menusRectangle, Color.White);
                // The message depends on why the join failed; any reason other than not found or
                // full is shown as not joinable.
                if (joinError.JoinError == NetworkSessionJoinError.SessionNotFound)
                {
                    spriteBatch.DrawString(completedLines, "Session Not Found", new Vector2(365, 133), Color.Red);
                }
                else if (joinError.JoinError == NetworkSessionJoinError.SessionFull)
                {
                    spriteBatch.DrawString(completedLines, "Session Full", new Vector2(365, 133), Color.Red);
                }
                else
                {
                    spriteBatch.DrawString(completedLines, "Session Not Joinable", new Vector2(365, 133), Color.Red);
                }
            }
            else if (state == GameStates.Playing || state == GameStates.WaitingToStart)
            {
                drawPlayingState(gameTime);
                // The countdown draws over the board. waitingTimer 3.7 shows 3, and 0.4 truncates
                // to 0 and shows GO.
                if (state == GameStates.WaitingToStart)
                {
                    if ((int)waitingTimer == 0)
                    {
                        spriteBatch.DrawString(waitingTimerFont, "GO", new Vector2(310, 0), Color.Red);
                    }
                    else
                    {
                        spriteBatch.DrawString(waitingTimerFont, ((int)waitingTimer).ToString(), new Vector2(465, 0), Color.Red);
                    }
                }
            }
            else if (state == GameStates.MultiPlayerGame)
            {
                // The board layout follows the mode picked at match start; the results overlay
                // below draws on top of it.
                if (multGameType == MultiplayerGameType.TwoPlayerGame)
                {
                    drawTwoPlayerGame(session.AllGamers.Count);
                }
                else
                {
                    drawThreeUpGame(session.AllGamers.Count);
                }
                if (multiplayerState == MultiPlayerStates.Finished)
                {

                    Texture2D mainPic;
                    // The blank panel shows while waiting, then the host and non-host panels show
                    // their different options.
                    if (finishedMultState == FinishedMultStates.Waiting)
                        mainPic = finishedMultiplayerMenu;
                    else
                    {
                        if (session.IsHost)
                        {
                            mainPic = hostResults;
                        }
                        else
                        {
                            mainPic = nonHostResults;
                        }
                    }
                    spriteBatch.Draw(mainPic, menusRectangle, Color.White);
                    // Sorted by finish time, fastest first. Unfinished players hold
                    // double.MaxValue, so they come last and show DNF.
                    GamerInfo[] sortedgamers = getSortedGamers();
                    for (int i = 0; i < session.AllGamers.Count; i++)
                    {
                        Color mannyColor;
                        // The top row (the fastest finisher) is drawn in gold.
                        if (i == 0)
                        {
                            mannyColor = Color.Gold;
                        }
                        else
                        {
                            mannyColor = Color.White;
                        }
                        // Players who did not finish get no rank number in front of their tag.
                        if (sortedgamers[i].finishedTime == double.MaxValue)
                        {
                            // Rows start at y 100 and step by 50: i = 0 gives 100, i = 1 gives
                            // 150.
                            spriteBatch.DrawString(completedLines, sortedgamers[i].gamerTag, new Vector2(350, (50 * (i + 1) + 50)), mannyColor);
                        }
                        else
                        {
                            spriteBatch.DrawString(completedLines, ((i + 1).ToString() + ". " + sortedgamers[i].gamerTag), new Vector2(350, (50 * (i + 1) + 50)), mannyColor);
                        }
                        if (sortedgamers[i].finishedTime != double.MaxValue)
                        {
                            spriteBatch.DrawString(completedLines, Math.Round(sortedgamers[i].finishedTime, 2).ToString(), new Vector2(800, (50 * (i + 1) + 50)), mannyColor);
                        }
                        else
                        {
                            spriteBatch.DrawString(completedLines, "DNF", new Vector2(800, (50 * (i + 1) + 50)), mannyColor);
                        }
                    }
                }
            }
            else if (state == GameStates.Paused)
            {
                drawPausedState(gameTime);
            }
            else if (state == GameStates.FindGame)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(menuBackground, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
                spriteBatch.Draw(joinGameMenu, menusRectangle, Color.White);
                // While Scrolling, the list or a no-sessions message is drawn; while Loading, a
                // searching message is drawn.
                if (findGameState == FindingGameState.Scrolling)
                {
                    if (availableSessions.Count == 0)
                    {
                        spriteBatch.DrawString(completedLines, "No Sessions Available", new Vector2(365, 133), Color.Red);
                    }
                    else
                    {
                        int displayIndex = 0;
                        // Only the window from topIndex to bottomIndex is drawn, and displayIndex
                        // restarts at 0, so the first visible row always lands at y 100.
                        for (int i = servers.topIndex; i <= servers.bottomIndex; i++)
                        {
                            Color mColor;
                            if (servers.selectedIndex == i)
                            {
                                mColor = Color.Red;
                            }
                            else
                            {
                                mColor = Color.White;
                            }
                            string hostGamertag = availableSessions[i].HostGamertag;
                            int gamerCount = availableSessions[i].CurrentGamerCount;
                            // The session's MaxPlayers property is the host's chosen limit, shown
                            // next to the current count.
                            int maxPlayers = availableSessions[i].SessionProperties[(int)SessionProperty.MaxPlayers].Value;
                            spriteBatch.DrawString(completedLines, hostGamertag, new Vector2(350, (50 * (displayIndex + 1) + 50)), mColor);
                            spriteBatch.DrawString(completedLines, gamerCount.ToString() + " / " + maxPlayers.ToString(), new Vector2(805, (50 * (displayIndex + 1) + 50)), mColor);
                            displayIndex++;
                        }
                    }
                }
                else
                {
                    spriteBatch.DrawString(completedLines, "Searching For Servers...", new Vector2(340, 133), Color.Red);
                }
            }
            else if (state == GameStates.OnlineLobby)
            {
                spriteBatch.Begin();
                // A host alone sees the waiting image; once others join, it sees the host lobby
                // image; joiners always see their own image.
                if (session.IsHost)
                {
                    if (session.AllGamers.Count == 1)
                    {
                        spriteBatch.Draw(hostWaitingLobby, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(hostLobby, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
                    }
                }
                else
                {
                    spriteBatch.Draw(nonHostLobby, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
                }
                spriteBatch.DrawString(completedLines, "Online Lobby", new Vector2(537, 70), Color.White);
                spriteBatch.DrawString(completedLines, "Players", new Vector2(133, 67), Color.DarkOrange);
                // Roster grid of five rows per column: i / 5 picks the column and i % 5 the row.
                // For example, i = 7 gives x 820 and y 333.
                for (int i = 0; i < session.AllGamers.Count; i++)
                {
                    try
                    {
                        // Roster slots and AllGamers can be in different orders, so findGamer maps
                        // the slot to its session gamer before reading IsTalking.
                        int ind = findGamer(i);
                        if (session.AllGamers[ind].IsTalking)
                        {
                            spriteBatch.DrawString(completedLines, gamersInServer[i].gamerTag, new Vector2(220 + (600 * (i / 5)), 133 + (100 * (i % 5))), Color.White);
                        }
                        else
                        {
                            spriteBatch.DrawString(completedLines, gamersInServer[i].gamerTag, new Vector2(220 + (600 * (i / 5)), 133 + (100 * (i % 5))), Color.Orange);
                        }
                        spriteBatch.DrawString(MultiplayerTagFont, "Best Time: " + (Math.Round(gamersInServer[i].bestTime, 2)).ToString(), new Vector2(240 + (600 * (i / 5)), 133 + (100 * (i % 5)) + 35), Color.Red);
                        // Empty slots, null pictures and short session lists throw on this line;
                        // the catches below skip the entry so the rest of the lobby still draws.
                        spriteBatch.Draw(gamersInServer[i].gamerPicture, new Rectangle(220 + (600 * (i / 5)) - 35, 133 + (100 * (i % 5)) + 10, 30, 30), Color.White);
                    }
                    catch (NullReferenceException e)
                    {
                    }
                    catch (ArgumentNullException exe)
                    {
                    }
                    catch (ArgumentOutOfRangeException exc)
                    {
                    }
                }
                if (multWaitingTimerStarted)
                {
                    // The lobby countdown is shown rounded to whole seconds.
                    spriteBatch.DrawString(completedLines, Math.Round(multWaitingTime, 0).ToString(), new Vector2(640, 100), Color.White);
                }
            }
            else if (state == GameStates.Finished)
            {
                drawFinishedState(gameTime);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
        /// <summary>
        /// Returns the AllGamers position of the gamer in the given roster slot. If the slot is
        /// empty (NullReferenceException) or the tag is not found, it returns 0, so callers then
        /// read the first session gamer.
        /// </summary>
        private int findGamer(int sessionIndex)
        {
            try
            {
                string gtag = gamersInServer[sessionIndex].gamerTag;
                for (int i = 0; i < session.AllGamers.Count; i++)
                {
                    if ((session.AllGamers[i].Gamertag).Equals(gtag))
                        return i;
                }
                return 0;
            }
            catch (NullReferenceException e)
            {
                return 0;
            }

        }
        /// <summary>
        /// Builds a picture array with the local gamer first, then remote gamers in RemoteGamers
        /// order, which need not match the gamersInServer order. A picture that cannot be read, or
        /// is blocked by privileges, stays null.
        /// </summary>
        private void collectGamerPictures()
        {
            gamerPictures = new Texture2D[session.AllGamers.Count];
            try
            {
                gamerPictures[0] = Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[controllingPlayer].GetProfile().GetGamerPicture());
            }
            catch (InvalidOperationException e)
            {
                gamerPictures[0] = null;
            }
            for (int i = 0; i < session.RemoteGamers.Count; i++)
            {
                try
                {
                    gamerPictures[i + 1] = Texture2D.FromStream(this.GraphicsDevice, session.RemoteGamers[i].GetProfile().GetGamerPicture());
                }
                catch (InvalidOperationException e)
                {
                    gamerPictures[i + 1] = null;
                }
                catch (GamerPrivilegeException e)
                {
                    gamerPictures[i + 1] = null;
                }
            }
        }
        /// <summary>
        /// Host side of match start. A new board supplies the layout ints. In a two-player match
        /// every roster entry gets a fresh board built from that layout, so the mirrored opponent
        /// board starts identical. With more players, only the local entry gets a board, and every
        /// entry's line count starts at that board's count.
        /// </summary>
        public void createMultiPlayerGame(int numOfPlayers)
        {
            game = new GameBoard();
            gameBoards = new GameBoard[numOfPlayers];
            randomSaved = game.getRandomSaved();
            if (numOfPlayers == 2)
            {
                multGameType = MultiplayerGameType.TwoPlayerGame;
                for (int i = 0; i < numOfPlayers; i++)
                {
                    gamersInServer[i].insertGameBoard(new GameBoard(randomSaved));
                }
            }
            else
            {
                multGameType = MultiplayerGameType.ThreeUpPlayerGame;
                gamersInServer[myIndex].insertGameBoard(game);
                for (int i = 0; i < numOfPlayers; i++)
                    gamersInServer[i].updateLinesCompleted(game.linesMatched());
            }
            // resetStats runs after the boards exist, because it reads the local board's line
            // count.
            resetStats();
            // Each layout int goes in its own packet, matching the joiner's loop, which reads one
            // int per received packet.
            for (int i = 0; i < randomSaved.Length; i++)
            {
                packetWriter.Write(randomSaved[i]);
                session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }
        }
        /// <summary>
        /// Joiner side of match start, using the layout received from the host. It picks the mode
        /// by player count just as the host does, so both sides agree.
        /// </summary>
        public void createMultiPlayerGame(int numOfPlayers, int[] randomSavedReceived)
        {
            if (numOfPlayers == 2)
            {
                multGameType = MultiplayerGameType.TwoPlayerGame;
                gameBoards = new GameBoard[numOfPlayers];
                for (int i = 0; i < numOfPlayers; i++)
                {
                    gamersInServer[i].insertGameBoard(new GameBoard(randomSavedReceived));
                }
            }
            else
            {
                multGameType = MultiplayerGameType.ThreeUpPlayerGame;
                gamersInServer[myIndex].insertGameBoard(new GameBoard(randomSavedReceived));
                for (int i = 0; i < numOfPlayers; i++)
                    gamersInServer[i].updateLinesCompleted(gamersInServer[myIndex].gameBoard.linesMatched());
            }
            resetStats();
        }
        /// <summary>
        /// Selection sort on a shallow copy of the roster over the first AllGamers.Count slots, by
        /// ascending finishedTime. The GamerInfo objects are shared with the roster; only the order
        /// differs. For example, times [12.5, MaxValue, 9.1] become [9.1, 12.5, MaxValue].
        /// </summary>
        private GamerInfo[] getSortedGamers()
        {
            GamerInfo[] returnInfo = (GamerInfo[])gamersInServer.Clone();
            int gameLength = session.AllGamers.Count;
            int i, j, min;
            GamerInfo tmpInfo;

            for (i = 0; i < gameLength - 1; i++)
            {
                min = i;
                for (j = i + 1; j < gameLength; j++)
                    if (returnInfo[j].finishedTime < returnInfo[min].finishedTime)
                        min = j;
                if (min != i)
                {
                    tmpInfo = returnInfo[i];
                    returnInfo[i] = returnInfo[min];
                    returnInfo[min] = tmpInfo;
                }
            }
            return returnInfo;
        }
        /// <summary>
        /// Starts a match afresh: double.MaxValue marks each player as unfinished, and every line
        /// count starts from the local board's count, which is valid because all boards share one
        /// layout.
        /// </summary>
        private void resetStats()
        {
            timerStarted = false;
            timer = 0;
            winnerTimer = 60;
            timeSent = false;
            for (int i = 0; i < session.AllGamers.Count; i++)
            {
                gamersInServer[i].finishedTime = Double.MaxValue;
                gamersInServer[i].linesCompleted = gamersInServer[myIndex].gameBoard.linesMatched();
            }
        }
        /// <summary>
        /// Odd rings advance their angle factor by 0.02 and even rings go back by 0.02, so
        /// neighbouring rings turn in opposite directions.
        /// </summary>
        public void animateSquares()
        {
            for (int i = 1; i <= GameBoard.numOfRings; i++)
            {
                for (int j = 1; j <= GameBoard.numOfSquaresPerRing; j++)
                {
                    if (i % 2 == 1)
                    {
                        game.getRing(i).getSquare(j).angleFactor = game.getRing(i).getSquare(j).angleFactor + .02;
                    }
                    else
                    {
                        game.getRing(i).getSquare(j).angleFactor = game.getRing(i).getSquare(j).angleFactor - .02;
                    }
                }
            }
        }
        /// <summary>
        /// Title menu input. Down cycles Single Player, Online, How To Play and back to Single
        /// Player; Up cycles the other way. Enter starts the highlighted choice, and C or Start
        /// opens the credits.
        /// </summary>
        private void updateTitleScreenState(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);

            if (!keyWasPressed)
            {
                if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                {
                    previous = Keys.Down;
                    previousB = Buttons.DPadDown;
                    keyWasPressed = true;
                    if (selected.getOption() == SinglePlayer.getOption())
                    {
                        SinglePlayer.unselect();
                        OnlinePlay.select();
                        selected = OnlinePlay;
                    }
                    else if (selected.getOption() == OnlinePlay.getOption())
                    {
                        OnlinePlay.unselect();
                        HowToPlay.select();
                        selected = HowToPlay;
                    }
                    else if (selected.getOption() == HowToPlay.getOption())
                    {
                        HowToPlay.unselect();
                        SinglePlayer.select();
                        selected = SinglePlayer;
                    }
                }
                else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                {
                    previous = Keys.Up;
                    previousB = Buttons.DPadUp;
                    keyWasPressed = true;
                    if (selected.getOption() == SinglePlayer.getOption())
                    {
                        SinglePlayer.unselect();
                        HowToPlay.select();
                        selected = HowToPlay;
                    }
                    else if (selected.getOption() == OnlinePlay.getOption())
                    {
                        OnlinePlay.unselect();
                        SinglePlayer.select();
                        selected = SinglePlayer;
                    }
                    else if (selected.getOption() == HowToPlay.getOption())
                    {
                        HowToPlay.unselect();
                        OnlinePlay.select();
                        selected = OnlinePlay;
                    }

                }
                else if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                {
                    keyWasPressed = true;
                    previous = Keys.Enter;
                    previousB = Buttons.A;
                    if (selected.getOption() == SinglePlayer.getOption())
                    {
                        // The trial flag is captured at start, so the six-line trial limit applies
                        // to the whole run.
                        trialGame = Guide.IsTrialMode;
                        game = new GameBoard();
                        timer = 0;
                        bestTime = getBestTime(device, controllingPlayer);
                        // Spacing is recomputed because the online layouts may have shrunk it.
                        spaceFromOrigin = (graphics.PreferredBackBufferHeight / 2 - (game.getBiggestRing().getSquare(1).getPieceHeight() / 2 + 30)) / GameBoard.numOfRings;
                        squareSizeDifference = 0;
                        // Clearing the layout flags makes the next online match recompute its
                        // layout.
                        twoPlayerSet = false;
                        threePlayerSet = false;
                        fourPlayerUpSet = false;
                        state = GameStates.WaitingToStart;
                        MediaPlayer.Play(music);
                        MediaPlayer.IsRepeating = true;
                    }
                    if (selected.getOption() == OnlinePlay.getOption())
                    {
                        // In trial mode online play is blocked: a player who is not signed in
                        // online, or is a guest, is asked to sign in, and others are shown the
                        // marketplace if allowed to buy.
                        if (Guide.IsTrialMode)
                        {
                            if (!Gamer.SignedInGamers[controllingPlayer].IsSignedInToLive || Gamer.SignedInGamers[controllingPlayer].IsGuest)
                            {
                                Guide.ShowSignIn(1, false);
                            }
                            else
                            {
                                if (Gamer.SignedInGamers[controllingPlayer].Privileges.AllowPurchaseContent)
                                {
                                    Guide.ShowMarketplace(controllingPlayer);
                                }
                            }
                        }
                        else
                        {
                            if (!Gamer.SignedInGamers[controllingPlayer].IsSignedInToLive || Gamer.SignedInGamers[controllingPlayer].IsGuest)
                            {
                                Guide.ShowSignIn(1, false);
                            }
                            else
                            {
                                // A full player also needs the online-sessions privilege;
                                // otherwise Enter does nothing.
                                if (Gamer.SignedInGamers[controllingPlayer].Privileges.AllowOnlineSessions)
                                {
                                    state = GameStates.MultiplayerMenu;
                                    selected = JoinGameM;
                                    JoinGameM.select();
                                    OnlinePlay.unselect();
                                }
                            }
                        }
                    }
                    if (selected.getOption() == HowToPlay.getOption())
                    {
                        state = GameStates.HowToPlay1;
                    }
                }
                else if (keyboard.IsKeyDown(Keys.C) || controller.Buttons.Start == ButtonState.Pressed)
                {
                    keyWasPressed = true;
                    previous = Keys.C;
                    previousB = Buttons.Start;
                    state = GameStates.Credits;
                }

            }
            if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
            {
                keyWasPressed = false;
            }
        }

        /// <summary>
        /// Pause menu: Enter or A resumes the music and play; B resets the board and returns to the
        /// title; Y resets the board and timer and replays the countdown.
        /// </summary>
        private void updatePausedState(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);

            if (!keyWasPressed)
            {
                if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                {
                    state = GameStates.Playing;
                    previous = Keys.Enter;
                    previousB = Buttons.A;
                    keyWasPressed = true;
                    MediaPlayer.Resume();
                }
                else if (keyboard.IsKeyDown(Keys.B) || controller.Buttons.B == ButtonState.Pressed)
                {
                    state = GameStates.TitleScreen;
                    selected = SinglePlayer;
                    SinglePlayer.select();
                    game.resetBoard();
                    timer = 0;
                    MediaPlayer.Stop();
                    MediaPlayer.Play(MenuMusic);
                    previous = Keys.B;
                    previousB = Buttons.B;
                    keyWasPressed = true;
                }
                else if (keyboard.IsKeyDown(Keys.Y) || controller.Buttons.Y == ButtonState.Pressed)
                {
                    previous = Keys.Y;
                    previousB = Buttons.Y;
                    keyWasPressed = true;
                    timer = 0;
                    game.resetBoard();
                    state = GameStates.WaitingToStart;
                    MediaPlayer.Play(music);
                }
            }
            if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
            {
                keyWasPressed = false;
            }
        }
        /// <summary>
        /// Finished screen: the board keeps spinning while B returns to the title and X starts a
        /// fresh run through the countdown.
        /// </summary>
        private void updateFinishedState(GameTime gameTime)
        {
            timeSinceLastMove += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (timeSinceLastMove >= timeToMove)
            {
                animateSquares();
                timeSinceLastMove = 0;
            }

            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);
            if (!keyWasPressed)
            {

                if (keyboard.IsKeyDown(Keys.B) || controller.Buttons.B == ButtonState.Pressed)
                {
                    previous = Keys.B;
                    previousB = Buttons.B;
                    keyWasPressed = true;
                    selected = SinglePlayer;
                    SinglePlayer.select();
                    state = GameStates.TitleScreen;
                    MediaPlayer.Stop();
                    MediaPlayer.Play(MenuMusic);
                }
                else if (keyboard.IsKeyDown(Keys.X) || controller.Buttons.X == ButtonState.Pressed)
                {
                    previous = Keys.X;
                    previousB = Buttons.X;
                    keyWasPressed = true;
                    timer = 0;
                    game.resetBoard();
                    state = GameStates.WaitingToStart;
                }
            }
            if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
            {
                keyWasPressed = false;
            }
        }

        /// <summary>
        /// Update function for multiplayer menu
        /// </summary>
        /// <param name="gameTime"></param>
        private void updateMultiplayerMenuState(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);

            if (!keyWasPressed)
            {
                if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                {
                    previous = Keys.Down;
                    previousB = Buttons.DPadDown;
                    keyWasPressed = true;
                    if (selected.getOption() == CreateGameM.getOption())
                    {
                        CreateGameM.unselect();
                        JoinGameM.select();
                        selected = JoinGameM;
                    }
                    else if (selected.getOption() == JoinGameM.getOption())
                    {
                        CreateGameM.select();
                        JoinGameM.unselect();
                        selected = CreateGameM;
                    }

                }
                else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                {
                    previous = Keys.Up;
                    previousB = Buttons.DPadUp;
                    keyWasPressed = true;
                    if (selected.getOption() == CreateGameM.getOption())
                    {
                        CreateGameM.unselect();
                        JoinGameM.select();
                        selected = JoinGameM;
                    }
                    else if (selected.getOption() == JoinGameM.getOption())
                    {
                        CreateGameM.select();
                        JoinGameM.unselect();
                        selected = CreateGameM;
                    }

                }
                else if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.B == ButtonState.Pressed)
                {
                    previous = Keys.Escape;
                    previousB = Buttons.B;
                    keyWasPressed = true;
                    state = GameStates.TitleScreen;
                    selected = SinglePlayer;
                    SinglePlayer.select();
                    JoinGameM.unselect();
                    CreateGameM.unselect();
                }
                else if (keyboard.IsKeyDown(Keys.Enter) || controller.Buttons.A == ButtonState.Pressed)
                {
                    previous = Keys.Enter;
                    previousB = Buttons.A;
                    keyWasPressed = true;
                    if (selected.getOption() == CreateGameM.getOption())
                    {
                        state = GameStates.CreateGameSpecs;
                        CreateGameM.unselect();
                    }
                    else if (selected.getOption() == JoinGameM.getOption())
                    {

                        JoinGameM.unselect();
                        state = GameStates.JoinGameSpecs;
                    }
                }
            }
            if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
            {
                keyWasPressed = false;
            }
        }

        #region "FindServer and HostGame"
        /// <summary>
        /// Searches for sessions for the controlling player. EndFind is called at once and waits
        /// for the search, so this Update frame stalls until results arrive, and then the state
        /// moves to Scrolling.
        /// </summary>
        private void FindServer()
        {
            if (Gamer.SignedInGamers.Count == 0)
            {
                Guide.ShowSignIn(1, true);
            }
            else
            {
                if (Gamer.SignedInGamers.Count >= 1)
                {
                    state = GameStates.FindGame;
                    findGameState = FindingGameState.Loading;
                    NetworkSessionProperties requirements = new NetworkSessionProperties();

                    requirements[(int)SessionProperty.MaxPlayers] = maxPlayersForSearch;
                    List<SignedInGamer> localGamer = new List<SignedInGamer>();
                    localGamer.Add(Gamer.SignedInGamers[controllingPlayer]);
                    IAsyncResult result;
                    // A filter of 1 passes no requirements and lists every session; any other
                    // value lists only sessions whose MaxPlayers property equals it.
                    if (maxPlayersForSearch == 1)
                    {
                        result = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, localGamer, null, null, null);
                    }
                    else
                    {
                        result = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, localGamer, requirements, null, null);
                    }
                    // The previous results are disposed before being replaced.
                    if (availableSessions != null)
                    {
                        availableSessions.Dispose();
                    }
                    availableSessions = NetworkSession.EndFind(result);
                    servers = new ServerList(availableSessions);
                    findGameState = FindingGameState.Scrolling;
                }
                isServer = false;
            }
        }
        /// <summary>
        /// Creates a player-match session using the chosen player limit and private slots, and
        /// publishes the limit in MaxPlayers for searches and joiners. EndCreate waits for
        /// creation. Host migration and joining during play are turned on, and the roster handlers
        /// are attached.
        /// </summary>
        private void hostGame()
        {
            if (Gamer.SignedInGamers.Count >= 1)
            {
                NetworkSessionProperties properties = new NetworkSessionProperties();

                // Set some property: how many players maximum on server.
                properties[(int)SessionProperty.MaxPlayers] = maxPlayersForCreate;

                List<SignedInGamer> localGamer = new List<SignedInGamer>();
                localGamer.Add(Gamer.SignedInGamers[controllingPlayer]);
                result = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, localGamer, maxPlayersForCreate, privateSlotsForCreate, properties, null, null);

                session = NetworkSession.EndCreate(result);
                isServer = true;
                session.AllowHostMigration = true;
                session.AllowJoinInProgress = true;
                session.GamerJoined += GamerJoined;
                session.GamerLeft += GamerLeft;
            }
        }
        #endregion
        /// <summary>
        /// Single-player frame: the timer advances, one action runs per fresh press, the square
        /// animations step, then completion and the trial limit are checked.
        /// </summary>
        private void updatePlayingState(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);

            timer += gameTime.ElapsedGameTime.TotalSeconds;
            if (!keyWasPressed)
            {
                if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.Start == ButtonState.Pressed)
                {
                    previousB = Buttons.Start;
                    previous = Keys.Escape;
                    SinglePlayer.unselect();
                    selected = MainMenu;
                    MainMenu.select();
                    keyWasPressed = true;
                    state = GameStates.Paused;
                    MediaPlayer.Pause();
                }
                else if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    game.rotateBoard(false);
                    previousB = Buttons.LeftShoulder;
                    previous = Keys.A;
                    keyWasPressed = true;
                }
                else if (keyboard.IsKeyDown(Keys.D) || controller.Buttons.RightShoulder == ButtonState.Pressed)
                {
                    game.rotateBoard(true);
                    previousB = Buttons.RightShoulder;
                    previous = Keys.D;
                    keyWasPressed = true;
                }
                else if (keyboard.IsKeyDown(Keys.Right) || controller.DPad.Right == ButtonState.Pressed)
                {
                    game.moveClockwise();
                    previous = Keys.Right;
                    previousB = Buttons.DPadRight;
                    keyWasPressed = true;
                    move.Play();
                }
                else if (keyboard.IsKeyDown(Keys.Left) || controller.DPad.Left == ButtonState.Pressed)
                {
                    game.moveCounter();
                    previous = Keys.Left;
                    previousB = Buttons.DPadLeft;
                    keyWasPressed = true;
                    move.Play();
                }
                else if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                {
                    game.moveInward();
                    previous = Keys.Down;
                    previousB = Buttons.DPadDown;
                    keyWasPressed = true;
                    move.Play();
                }
                else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                {
                    game.moveOutward();
                    previous = Keys.Up;
                    previousB = Buttons.DPadUp;
                    keyWasPressed = true;
                    move.Play();
                }
                else if (keyboard.IsKeyDown(Keys.S) || controller.Buttons.X == ButtonState.Pressed)
                {
                    game.switchSelectType();
                    previous = Keys.S;
                    previousB = Buttons.X;
                    keyWasPressed = true;
                }
                else if (keyboard.IsKeyDown(Keys.Space) || controller.Buttons.A == ButtonState.Pressed)
                {
                    game.swapSquares();
                    previous = Keys.Space;
                    previousB = Buttons.A;
                    keyWasPressed = true;
                    bubble.Play();
                }
            }
            if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
            {
                keyWasPressed = false;
            }
            // Every square's angle and spacing animation steps by the frame time each frame,
            // whether or not a move happened.
            for (int j = 1; j <= GameBoard.numOfSquaresPerRing; j++)
            {
                for (int i = 1; i <= GameBoard.numOfRings; i++)
                {
                    game.getRing(i).getSquare(j).updateAngleFactor(gameTime);
                    game.getRing(i).getSquare(j).updateSpaceFactor(gameTime);
                }
            }
            // The board is complete when every line matches (a count equal to
            // numOfSquaresPerRing). A faster time is stored only outside trial mode; saveBestTime
            // writes timer, which holds the new time here.
            if (game.linesMatched() == GameBoard.numOfSquaresPerRing)
            {
                if (getBestTime(device, controllingPlayer) > timer && !Guide.IsTrialMode)
                {
                    bestTime = timer;
                    saveBestTime();
                }
                if (Guide.IsTrialMode)
                {
                    Guide.ShowMarketplace(controllingPlayer);
                }
                state = GameStates.Finished;
            }
            if (trialGame)
            {
                // A trial run stops after six matched lines: the marketplace opens if buying is
                // allowed, and the board and timer reset on the title screen.
                if (game.linesMatched() >= 6)
                {
                    if (Gamer.SignedInGamers[controllingPlayer].Privileges.AllowPurchaseContent)
                    {
                        Guide.ShowMarketplace(controllingPlayer);
                    }
                    state = GameStates.TitleScreen;
                    selected = SinglePlayer;
                    SinglePlayer.select();
                    game.resetBoard();
                    timer = 0;
                    MediaPlayer.Stop();
                    MediaPlayer.Play(MenuMusic);
                }
            }
        }

        /// <summary>
        /// Maps the left stick's direction to a move, only for horizontal selection. Each branch
        /// covers one adjacent pair of positions (k and k+1, with 12 wrapping to 1) and splits the
        /// radian angle from getAngleOfThumbStick into outward, inward, clockwise and counter
        /// ranges. The else of each branch takes the angles left over. Each move resets
        /// timeSinceLastInputStick.
        /// </summary>
        private void handleThumbstickInput(GamePadState controller)
        {
            double angle = getAngleOfThumbStick(controller.ThumbSticks.Left.X, controller.ThumbSticks.Left.Y);
            if (game.currentType == GameBoard.SelectType.Horizontal)
            {
                if ((game.selected1.getLocation() == 1 || game.selected2.getLocation() == 1) && (game.selected1.getLocation() == 2 || game.selected2.getLocation() == 2))
                {
                    if (angle >= .26179938779914941d && angle <= 1.3089969389957472d)
                        game.moveOutward();
                    else if (angle >= 3.4033920413889427d && angle <= 4.4505895925855405d)
                        game.moveInward();
                    else if (angle > 4.4505895925855405d && angle < 6.2831853071795862d)
                        game.moveClockwise();
                    else
                        game.moveCounter();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 2 || game.selected2.getLocation() == 2) && (game.selected1.getLocation() == 3 || game.selected2.getLocation() == 3))
                {
                    if (angle < 6.0213859193804360d && angle > 3.9269908169872410d)
                        game.moveClockwise();
                    else if (angle >= 2.8797932657906435d && angle <= 3.9269908169872410d)
                        game.moveInward();
                    else if (angle > .78539816339744828d && angle < 2.8797932657906435d)
                        game.moveCounter();
                    else
                        game.moveOutward();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 3 || game.selected2.getLocation() == 3) && (game.selected1.getLocation() == 4 || game.selected2.getLocation() == 4))
                {
                    if (angle < 5.4977871437821381d && angle > 3.4033920413889427d)
                        game.moveClockwise();
                    else if (angle >= 2.3561944901923450d && angle <= 3.4033920413889427d)
                        game.moveInward();
                    else if (angle > .26179938779914941d && angle < 2.3561944901923450d)
                        game.moveCounter();
                    else
                        game.moveOutward();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 4 || game.selected2.getLocation() == 4) && (game.selected1.getLocation() == 5 || game.selected2.getLocation() == 5))
                {
                    if (angle >= 4.9741883681838390d && angle <= 6.0213859193804360d)
                        game.moveOutward();
                    else if (angle >= 1.8325957145940461d && angle <= 2.8797932657906435d)
                        game.moveInward();
                    else if (angle > 2.8797932657906435d && angle < 4.9741883681838390d)
                        game.moveClockwise();
                    else
                        game.moveCounter();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 5 || game.selected2.getLocation() == 5) && (game.selected1.getLocation() == 6 || game.selected2.getLocation() == 6))
                {
                    if (angle >= 1.3089969389957472d && angle <= 2.3561944901923450d)
                        game.moveInward();
                    else if (angle >= 4.4505895925855405d && angle <= 5.4977871437821381d)
                        game.moveOutward();
                    else if (angle > 2.3561944901923450d && angle < 4.4505895925855405d)
                        game.moveClockwise();
                    else
                        game.moveCounter();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 6 || game.selected2.getLocation() == 6) && (game.selected1.getLocation() == 7 || game.selected2.getLocation() == 7))
                {
                    if (angle >= .78539816339744828d && angle <= 1.8325957145940461d)
                        game.moveInward();
                    else if (angle >= 3.9269908169872410d && angle <= 4.9741883681838390d)
                        game.moveOutward();
                    else if (angle > 1.8325957145940461d && angle < 3.9269908169872410d)
                        game.moveClockwise();
                    else
                        game.moveCounter();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 7 || game.selected2.getLocation() == 7) && (game.selected1.getLocation() == 8 || game.selected2.getLocation() == 8))
                {
                    if (angle >= .26179938779914941d && angle <= 1.3089969389957472d)
                        game.moveInward();
                    else if (angle >= 3.4033920413889427d && angle <= 4.4505895925855405d)
                        game.moveOutward();
                    else if (angle > 1.3089969389957472d && angle < 3.4033920413889427d)
                        game.moveClockwise();
                    else
                        game.moveCounter();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 8 || game.selected2.getLocation() == 8) && (game.selected1.getLocation() == 9 || game.selected2.getLocation() == 9))
                {
                    if (angle >= 2.8797932657906435d && angle <= 3.9269908169872410d)
                        game.moveOutward();
                    else if (angle > .78539816339744828d && angle < 2.8797932657906435d)
                        game.moveClockwise();
                    else if (angle > 3.9269908169872410d && angle < 6.0213859193804360d)
                        game.moveCounter();
                    else
                        game.moveInward();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 9 || game.selected2.getLocation() == 9) && (game.selected1.getLocation() == 10 || game.selected2.getLocation() == 10))
                {
                    if (angle > .26179938779914941d && angle < 2.3561944901923450d)
                        game.moveClockwise();
                    else if (angle >= 2.3561944901923450d && angle <= 3.4033920413889427d)
                        game.moveOutward();
                    else if (angle > 3.4033920413889427d && angle < 5.4977871437821381d)
                        game.moveCounter();
                    else
                        game.moveInward();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 10 || game.selected2.getLocation() == 10) && (game.selected1.getLocation() == 11 || game.selected2.getLocation() == 11))
                {
                    if (angle >= 1.8325957145940461d && angle <= 2.8797932657906435d)
                        game.moveOutward();
                    else if (angle >= 4.9741883681838390d && angle <= 6.0213859193804360d)
                        game.moveInward();
                    else if (angle > 2.8797932657906435d && angle < 4.9741883681838390d)
                        game.moveCounter();
                    else
                        game.moveClockwise();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 11 || game.selected2.getLocation() == 11) && (game.selected1.getLocation() == 12 || game.selected2.getLocation() == 12))
                {
                    if (angle >= 1.3089969389957472d && angle <= 2.3561944901923450d)
                        game.moveOutward();
                    else if (angle >= 4.4505895925855405d && angle <= 5.4977871437821381d)
                        game.moveInward();
                    else if (angle > 2.3561944901923450d && angle < 4.4505895925855405d)
                        game.moveCounter();
                    else
                        game.moveClockwise();
                    timeSinceLastInputStick = 0.0f;
                }
                else if ((game.selected1.getLocation() == 12 || game.selected2.getLocation() == 12) && (game.selected1.getLocation() == 1 || game.selected2.getLocation() == 1))
                {
                    if (angle >= .78539816339744828d && angle <= 1.8325957145940461d)
                        game.moveOutward();
                    else if (angle >= 3.9269908169872410d && angle <= 4.9741883681838390d)
                        game.moveInward();
                    else if (angle > 1.8325957145940461d && angle < 3.9269908169872410d)
                        game.moveCounter();
                    else
                        game.moveClockwise();
                    timeSinceLastInputStick = 0.0f;
                }
            }
        }

        /// <summary>
        /// The three title entries use colours from their MenuSelection, which shows the highlight.
        /// </summary>
        private void drawTitleScreenState(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(titleScreen, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            spriteBatch.Draw(HowToPlayF, howToPlay, HowToPlay.getColor());
            spriteBatch.Draw(SinglePlayerF, singlePlayer, SinglePlayer.getColor());
            spriteBatch.Draw(OnlinePlayerF, onlinePlay, OnlinePlay.getColor());
        }

        /// <summary>
        /// Everything on the create screen is placed relative to joinGameR: the left and right
        /// arrows by the player limit and the up and down arrows by the private slots.
        /// </summary>
        private void drawCreateGameSpecs(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(menuBackground, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            spriteBatch.Draw(CreateGame, joinGameR, Color.White);
            spriteBatch.Draw(leftArrow, new Rectangle(joinGameR.X, joinGameR.Y + 47, 20, 20), Color.White);
            spriteBatch.Draw(rightArrow, new Rectangle(joinGameR.X + 325, joinGameR.Y + 47, 20, 20), Color.White);
            spriteBatch.Draw(upArrow, new Rectangle(joinGameR.X + 697, joinGameR.Y + 17, 20, 20), Color.White);
            spriteBatch.Draw(downArrow, new Rectangle(joinGameR.X + 697, joinGameR.Y + 75, 20, 20), Color.White);
            spriteBatch.DrawString(completedLines, "MaxPlayers: " + maxPlayersForCreate.ToString(), new Vector2(joinGameR.X + 30, joinGameR.Y + 30), Color.Red);
            spriteBatch.DrawString(completedLines, "Private Slots: " + privateSlotsForCreate.ToString(), new Vector2(joinGameR.X + 430, joinGameR.Y + 30), Color.Red);
        }
        private void drawJoinGameSpecs(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(menuBackground, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            spriteBatch.Draw(JoinGame, joinGameR, JoinGameM.getColor());
            // A filter of 1 is shown as Any, matching how FindServer treats it.
            if (maxPlayersForSearch == 1)
            {
                spriteBatch.DrawString(completedLines, "MaxPlayers: Any", new Vector2(joinGameR.X + 30, joinGameR.Y + 30), Color.Red);
            }
            else
            {
                spriteBatch.DrawString(completedLines, "MaxPlayers: " + maxPlayersForSearch.ToString(), new Vector2(joinGameR.X + 30, joinGameR.Y + 30), Color.Red);
            }
            spriteBatch.Draw(leftArrow, new Rectangle(joinGameR.X, joinGameR.Y + 47, 20, 20), Color.White);
            spriteBatch.Draw(rightArrow, new Rectangle(joinGameR.X + 350, joinGameR.Y + 47, 20, 20), Color.White);
        }
        /// <summary>
        /// Both entries take their colours from their MenuSelection, so the highlight set in the
        /// update handler shows here.
        /// </summary>
        private void drawMultiplayerMenuState(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(menuBackground, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            spriteBatch.Draw(CreateGame, createGame, CreateGameM.getColor());
            spriteBatch.Draw(JoinGame, joinGameR, JoinGameM.getColor());
        }

        /// <summary>
        /// Solely used for testing the multiplayer game graphics.
        /// </summary>
        private void drawMultiplayerTest()
        {
            if (!pictureGrabbed)
            {
                gamerPictureTest = Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[controllingPlayer].GetProfile().GetGamerPicture());
                gamerTagTest = Gamer.SignedInGamers[controllingPlayer].Gamertag;
            }
            // Computes the test layout once: the board centre is moved 75 pixels right of the
            // online origin and the spacing is reduced by 10.
            if (!graphicsSet)
            {
                listOfXOrigins[0] = originXForLocal + 75;
                listOfYOrigins[0] = 360;
                spaceFromOrigin = (graphics.PreferredBackBufferHeight / 2 - (game.getBiggestRing().getSquare(1).getPieceHeight() / 2 + 30)) / GameBoard.numOfRings - 10;
                squareSizeDifference = 7;
                graphicsSet = true;
            }
            spriteBatch.Begin();
            spriteBatch.Draw(twoPlayerBack, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            spriteBatch.DrawString(completedLines, gamerTagTest, new Vector2(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7) - 75), Color.Orange);
            spriteBatch.Draw(gamerPictureTest, new Rectangle(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7), 75, 75), Color.White);
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    if (game.getRing(j).getSquare(i).isSelected())
                    {
                        spriteBatch.Draw(square, game.getRing(j).getSquare(i).getHighRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForSingle, squareSizeDifference), Color.Black);
                    }
                    spriteBatch.Draw(square, game.getRing(j).getSquare(i).getRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForSingle, squareSizeDifference), game.getRing(j).getSquare(i).getColor());
                }
            }
            // Text rows are spread by y = i / (n + 1) * 720 - 300 / n in floating point. With n =
            // 5, row 1 is at 60 and row 5 at 540.
            double numOfPlayers = 5;
            for (int i = 1; i <= numOfPlayers; i++)
            {
                spriteBatch.DrawString(MultiplayerTagFont, gamerTagTest + ":", new Vector2(xOriginForText, (int)(i / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.LimeGreen);
                spriteBatch.DrawString(BestTimeFont, "   Best Time: 233.43", new Vector2(xOriginForText, (int)(i / (numOfPlayers + 1) * 720 - 300 / numOfPlayers) + 25), Color.Red);
                spriteBatch.DrawString(MultiplayerTagFont, "7/7", new Vector2(xOriginForText + 350, (int)(i / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.Cyan);
                spriteBatch.DrawString(MultiplayerTagFont, "234.34", new Vector2(xOriginForText - 145, (int)(i / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.Red);
                spriteBatch.Draw(gamerPictureTest, new Rectangle(xOriginForText - 50, (int)(i / (numOfPlayers + 1) * 720 - 300 / numOfPlayers), 40, 40), Color.White);
            }
        }
        private void drawGameOver(GameTime gameTime, int numOfPlayers)
        {
        }

        /// <summary>
        /// Layout for three or more players: the local board is drawn large on the left, and every
        /// other player is a text row on the right with name, best time, lines and finish time. The
        /// parameter is a double so the row spacing divides in floating point.
        /// </summary>
        private void drawThreeUpGame(double numOfPlayers)
        {
            // The layout is computed once per mode; the other layout flags are cleared so they
            // recompute if their mode is used.
            if (!fourPlayerUpSet)
            {
                listOfXOrigins[0] = originXForLocal;
                listOfYOrigins[0] = 360;
                spaceFromOrigin = (graphics.PreferredBackBufferHeight / 2 - (game.getBiggestRing().getSquare(1).getPieceHeight() / 2 + 30)) / GameBoard.numOfRings - 10;
                spaceFromOriginO = spaceFromOrigin;
                squareSizeDifference = 6;
                sizeFactorForMult = 1;
                gamerPictureSizeM = 67;
                twoPlayerSet = false;
                threePlayerSet = false;
                fourPlayerUpSet = true;
            }
            spriteBatch.Begin();
            spriteBatch.Draw(twoPlayerBack, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            // The local gamertag turns white while that gamer is talking and is lime green
            // otherwise.
            if (session.LocalGamers[0].IsTalking)
            {
                spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7) - 80), Color.White);
            }
            else
            {
                spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7) - 80), Color.LimeGreen);
            }
            spriteBatch.DrawString(completedLines, (gamersInServer[myIndex].gameBoard.linesMatched()).ToString() + "/12", new Vector2((listOfXOrigins[0] + spaceFromOrigin * 6 - 40), (listOfYOrigins[0] - spaceFromOriginO * 7) - 80), Color.MediumTurquoise);
            try
            {
                // A null picture makes SpriteBatch.Draw throw ArgumentNullException, which is
                // caught so the rest of the frame still draws.
                spriteBatch.Draw(gamersInServer[myIndex].gamerPicture, new Rectangle(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7), 75, 75), Color.White);
            }
            catch (ArgumentNullException e)
            {
            }
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    if (gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).isSelected())
                    {
                        spriteBatch.Draw(square, gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getHighRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForMult, squareSizeDifference), Color.LightBlue);
                    }
                    spriteBatch.Draw(square, gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForMult, squareSizeDifference), gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getColor());
                }
            }
            spriteBatch.DrawString(MultiplayerTagFont, "Best Time: " + (Math.Round(gamersInServer[myIndex].bestTime, 2)).ToString(), new Vector2((listOfXOrigins[0] - (spaceFromOrigin * 7) + 15), (listOfYOrigins[0] - (spaceFromOrigin * 7) - 75 + 30)), Color.Red);
            // The finish time appears only once the player has finished; double.MaxValue means not
            // finished.
            if(gamersInServer[myIndex].finishedTime != double.MaxValue)
                spriteBatch.DrawString(MultiplayerTagFont, Math.Round((gamersInServer[myIndex].finishedTime), 2).ToString(), new Vector2((listOfXOrigins[0] + (spaceFromOrigin * 6) - 50), (listOfYOrigins[0] - (spaceFromOrigin * 7) - 75 + 30)), Color.White);
            int ind = 1;
            // Other players are numbered from 1 in roster order, skipping the local slot. With 4
            // players, the rows land at y 69, 213 and 357 (ind / 5 * 720 - 75).
            for (int sessionInd = 0; sessionInd < numOfPlayers; sessionInd++)
            {
                if (sessionInd != myIndex)
                {
                    if (session.AllGamers[findGamer(sessionInd)].IsTalking)
                    {
                        spriteBatch.DrawString(MultiplayerTagFont, gamersInServer[sessionInd].gamerTag + ":", new Vector2(xOriginForText, (int)(ind / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(MultiplayerTagFont, gamersInServer[sessionInd].gamerTag + ":", new Vector2(xOriginForText, (int)(ind / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.LimeGreen);
                    }
                    spriteBatch.DrawString(BestTimeFont, "   Best Time: " + (Math.Round(gamersInServer[sessionInd].bestTime, 2)).ToString(), new Vector2(xOriginForText, (int)(ind / (numOfPlayers + 1) * 720 - 300 / numOfPlayers) + 25), Color.Red);
                    // Remote progress comes from the line counts they send, since their boards are
                    // not kept locally in this mode.
                    spriteBatch.DrawString(MultiplayerTagFont, gamersInServer[sessionInd].linesCompleted + "/12", new Vector2(xOriginForText + 335, (int)(ind / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.SteelBlue);
                    if (gamersInServer[sessionInd].finishedTime != double.MaxValue)
                        spriteBatch.DrawString(MultiplayerTagFont, Math.Round(gamersInServer[sessionInd].finishedTime, 2).ToString(), new Vector2(xOriginForText - 145, (int)(ind / (numOfPlayers + 1) * 720 - 300 / numOfPlayers)), Color.Red);
                    try
                    {
                        spriteBatch.Draw(gamersInServer[sessionInd].gamerPicture, new Rectangle(xOriginForText - 50, (int)(ind / (numOfPlayers + 1) * 720 - 300 / numOfPlayers), 40, 40), Color.White);
                    }
                    catch (ArgumentNullException e)
                    {
                    }
                    ind++;
                }
            }
            // The timer sits in the bottom-right corner at (1013, 653).
            spriteBatch.DrawString(completedLines, Math.Round(timer, 2).ToString(), new Vector2(graphics.PreferredBackBufferWidth - 267, graphics.PreferredBackBufferHeight - 67), Color.Red);
            if (timerStarted)
            {
                // The winner countdown appears above the local board only while it runs, truncated
                // to whole seconds.
                spriteBatch.DrawString(completedLines, ((int)winnerTimer).ToString(), new Vector2(listOfXOrigins[0] + (spaceFromOrigin * 6) - 45, (listOfYOrigins[0] - (spaceFromOrigin * 7) - 75 + 50)), Color.Orange);
            }
            // The pause overlay is 720 by 720 at x 280, the same area as menusRectangle.
            if (multiplayerState == MultiPlayerStates.Paused)
            {
                spriteBatch.Draw(multPauseMenu, new Rectangle(280, 0, screenHeight, screenHeight), Color.White);
            }
        }

        /// <summary>
        /// Layout with two small opponent boards: the local board centre moves 75 pixels right,
        /// opponents sit at (945, 535) and (945, 205), and their spacing is 15 pixels smaller.
        /// Opponents fill listOfXOrigins slots 1 and 2 in roster order.
        /// </summary>
        private void drawThreePlayerGame(int numOfPlayers)
        {
            if (!threePlayerSet)
            {
                listOfXOrigins[0] = originXForLocal + 75;
                listOfYOrigins[0] = 360;

                listOfXOrigins[1] = 945;
                listOfYOrigins[1] = 535;

                listOfXOrigins[2] = 945;
                listOfYOrigins[2] = 205;

                spaceFromOrigin = (graphics.PreferredBackBufferHeight / 2 - (game.getBiggestRing().getSquare(1).getPieceHeight() / 2 + 30)) / GameBoard.numOfRings - 10;
                spaceFromOriginO = spaceFromOrigin - 15;
                squareSizeDifference = 7;
                squareSizeDifferenceO = 7;
                sizeFactorForMult = 1;
                gamerPictureSizeM = 33;
                threePlayerSet = true;
                twoPlayerSet = false;
                fourPlayerUpSet = false;
            }
            spriteBatch.Begin();
            spriteBatch.Draw(twoPlayerBack, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7) - 75), Color.LimeGreen);
            spriteBatch.DrawString(completedLines, (gamersInServer[myIndex].gameBoard.linesMatched()).ToString() + "/12", new Vector2((listOfXOrigins[0] + spaceFromOrigin * 6 - 40), (listOfYOrigins[0] - spaceFromOriginO * 7) - 80), Color.MediumTurquoise);
            try
            {
                spriteBatch.Draw(gamersInServer[myIndex].gamerPicture, new Rectangle(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7), 75, 75), Color.White);
            }
            catch (ArgumentNullException e)
            {
            }
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    if (gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).isSelected())
                    {
                        spriteBatch.Draw(square, gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getHighRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForMult, squareSizeDifference), Color.LightBlue);
                    }
                    spriteBatch.Draw(square, gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForMult, squareSizeDifference), gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getColor());
                }
            }
            int ind = 1;
            for (int pNum = 0; pNum < numOfPlayers; pNum++)
            {
                if (pNum != myIndex)
                {
                    try
                    {
                        spriteBatch.Draw(gamersInServer[pNum].gamerPicture, new Rectangle(listOfXOrigins[ind] - (spaceFromOriginO * 7) - 5, listOfYOrigins[ind] - (spaceFromOriginO * 7) - 10, 50, 50), Color.White);
                    }
                    catch (ArgumentNullException e)
                    {
                    }
                    spriteBatch.DrawString(MultiplayerTagFont, gamersInServer[pNum].gamerTag, new Vector2(listOfXOrigins[ind] - (spaceFromOriginO * 7), listOfYOrigins[ind] - (spaceFromOriginO * 7) - 60), Color.Orange);
                    for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
                    {
                        for (int j = 1; j <= GameBoard.numOfRings; j++)
                        {
                            if (gamersInServer[pNum].gameBoard.getRing(j).getSquare(i).isSelected())
                            {
                                spriteBatch.Draw(square, gamersInServer[pNum].gameBoard.getRing(j).getSquare(i).getHighRect(spaceFromOriginO, listOfXOrigins[ind], listOfYOrigins[ind], sizeFactorForMult, squareSizeDifferenceO), Color.Black);
                            }
                            spriteBatch.Draw(square, gamersInServer[pNum].gameBoard.getRing(j).getSquare(i).getRect(spaceFromOriginO, listOfXOrigins[ind], listOfYOrigins[ind], sizeFactorForMult, squareSizeDifferenceO), gamersInServer[pNum].gameBoard.getRing(j).getSquare(i).getColor());
                        }
                    }
                    if (gamersInServer[pNum].finishedTime != 0)
                    {
                        spriteBatch.DrawString(completedLines, Math.Round(gamersInServer[pNum].finishedTime, 2).ToString(), new Vector2(listOfXOrigins[ind] + (spaceFromOrigin * 7), listOfYOrigins[ind] - (spaceFromOrigin * 7)), Color.Red);
                    }
                    ind++;
                }
            }
            spriteBatch.DrawString(completedLines, Math.Round(timer, 2).ToString(), new Vector2(graphics.PreferredBackBufferWidth - 267, graphics.PreferredBackBufferHeight - 67), Color.Red);
            if (timerStarted)
            {
                spriteBatch.DrawString(completedLines, ((int)winnerTimer).ToString(), new Vector2(640, 75), Color.GreenYellow);
            }
            if (multiplayerState == MultiPlayerStates.Paused)
            {
                spriteBatch.Draw(multPauseMenu, new Rectangle(280, 0, screenHeight, screenHeight), Color.White);
            }
        }
        /// <summary>
        /// Solely used for testing purposes, draws an online lobby with placeholder players.
        /// </summary>
        public void multiplayerLobbyDrawTest()
        {
            // The test lobby reads pad one's profile picture once and reuses it for every
            // placeholder row.
            if (!obtainedGamerPic)
            {
                gamerPic = Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[PlayerIndex.One].GetProfile().GetGamerPicture());
                obtainedGamerPic = true;
            }
            spriteBatch.Begin();
            spriteBatch.Draw(menuBackground, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            spriteBatch.DrawString(completedLines, "Online Lobby", new Vector2(537, 70), Color.White);
            spriteBatch.DrawString(completedLines, "Players", new Vector2(133, 67), Color.DarkOrange);
            // Four placeholder rows use the same grid maths as the real lobby.
            int numOfPlayers = 4;
            for (int i = 0; i < numOfPlayers; i++)
            {
                try
                {
                    spriteBatch.DrawString(completedLines, "TEST PLAYER", new Vector2(220 + (600 * (i / 5)), 133 + (100 * (i % 5))), Color.Orange);
                    spriteBatch.DrawString(MultiplayerTagFont, "Best Time: 324.43", new Vector2(240 + (600 * (i / 5)), 133 + (100 * (i % 5)) + 35), Color.Red);
                    spriteBatch.Draw(gamerPic, new Rectangle(220 + (600 * (i / 5)) - 35, 133 + (100 * (i % 5)) + 10, 30, 30), Color.White);
                }
                catch (NullReferenceException e)
                {
                    try
                    {
                        spriteBatch.DrawString(completedLines, "TEST PLAYER", new Vector2(220 + (600 * (i / 5)), 133 + (100 * (i % 5))), Color.Orange);
                    }
                    catch (ArgumentOutOfRangeException exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Two-player layout: the local board is centred at (335, 360) and the mirrored opponent
        /// board at (945, 360), both at the same spacing and square size.
        /// </summary>
        private void drawTwoPlayerGame(int numOfPlayers)
        {
            if (!twoPlayerSet)
            {
                listOfXOrigins[0] = originXForLocal;
                listOfYOrigins[0] = 360;

                listOfXOrigins[1] = 945;
                listOfYOrigins[1] = 360;


                spaceFromOrigin = (graphics.PreferredBackBufferHeight / 2 - (game.getBiggestRing().getSquare(1).getPieceHeight() / 2 + 30)) / GameBoard.numOfRings - 10;
                spaceFromOriginO = spaceFromOrigin;
                squareSizeDifference = 6;
                squareSizeDifferenceO = 6;
                sizeFactorForMult = 1;
                gamerPictureSizeM = 67;
                twoPlayerSet = true;
                threePlayerSet = false;
                fourPlayerUpSet = false;
            }
            spriteBatch.Begin();
            spriteBatch.Draw(twoPlayerBack, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            if (session.LocalGamers[0].IsTalking)
            {
                spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7) - 80), Color.White);
            }
            else
            {
                spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7) - 80), Color.LimeGreen);
            }
            spriteBatch.DrawString(completedLines, (gamersInServer[myIndex].gameBoard.linesMatched()).ToString() + "/12", new Vector2((listOfXOrigins[0] + spaceFromOrigin * 6 - 40), (listOfYOrigins[0] - spaceFromOriginO * 7) - 80), Color.MediumTurquoise);

            try
            {
                spriteBatch.Draw(gamersInServer[myIndex].gamerPicture, new Rectangle(listOfXOrigins[0] - (spaceFromOrigin * 7), listOfYOrigins[0] - (spaceFromOrigin * 7), 75, 75), Color.White);
            }
            catch (ArgumentNullException e)
            {
            }
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    if (gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).isSelected())
                    {
                        spriteBatch.Draw(square, gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getHighRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForMult, squareSizeDifference), Color.LightBlue);
                    }
                    spriteBatch.Draw(square, gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getRect(spaceFromOrigin, listOfXOrigins[0], listOfYOrigins[0], sizeFactorForMult, squareSizeDifference), gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).getColor());
                }
            }
            spriteBatch.DrawString(MultiplayerTagFont, "Best Time: " + (Math.Round(gamersInServer[myIndex].bestTime, 2)).ToString(), new Vector2((listOfXOrigins[0] - (spaceFromOrigin * 7) + 15), (listOfYOrigins[0] - (spaceFromOrigin * 7) - 75 + 30)), Color.Red);
            if (gamersInServer[myIndex].finishedTime != double.MaxValue)
                spriteBatch.DrawString(MultiplayerTagFont, Math.Round((gamersInServer[myIndex].finishedTime), 2).ToString(), new Vector2((listOfXOrigins[0] + (spaceFromOrigin * 6) - 50), (listOfYOrigins[0] - (spaceFromOrigin * 7) - 75 + 30)), Color.White);
            int ind = 1;
            // In a two-player match this loop draws exactly one opponent, at slot 1 of the origin
            // lists.
            for (int sessionInd = 0; sessionInd < numOfPlayers; sessionInd++)
            {
                if (sessionInd != myIndex)
                {
                    spriteBatch.DrawString(MultiplayerTagFont, "Best Time: " + (Math.Round(gamersInServer[sessionInd].bestTime, 2)).ToString(), new Vector2((listOfXOrigins[ind] - (spaceFromOrigin * 7) + 15), (listOfYOrigins[ind] - (spaceFromOrigin * 7) - 75 + 30)), Color.Red);
                    try
                    {
                        spriteBatch.Draw(gamersInServer[sessionInd].gamerPicture, new Rectangle(listOfXOrigins[ind] - (spaceFromOrigin * 7), listOfYOrigins[ind] - (spaceFromOrigin * 7), 75, 75), Color.White);
                    }
                    catch (ArgumentNullException e)
                    {
                    }
                    // The opponent's name is placed from slot 1 directly, which matches ind for
                    // the single opponent.
                    if (session.AllGamers[findGamer(sessionInd)].IsTalking)
                    {
                        spriteBatch.DrawString(completedLines, gamersInServer[sessionInd].gamerTag + ":", new Vector2((listOfXOrigins[1] - (spaceFromOrigin * 7)), (listOfYOrigins[1] - (spaceFromOrigin * 7) - 80)), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(completedLines, gamersInServer[sessionInd].gamerTag + ":", new Vector2((listOfXOrigins[1] - (spaceFromOrigin * 7)), (listOfYOrigins[1] - (spaceFromOrigin * 7) - 80)), Color.LimeGreen);
                    }
                    for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
                    {
                        for (int j = 1; j <= GameBoard.numOfRings; j++)
                        {
                            if (gamersInServer[sessionInd].gameBoard.getRing(j).getSquare(i).isSelected())
                            {
                                spriteBatch.Draw(square, gamersInServer[sessionInd].gameBoard.getRing(j).getSquare(i).getHighRect(spaceFromOriginO, listOfXOrigins[ind], listOfYOrigins[ind], sizeFactorForMult, squareSizeDifferenceO), Color.Black);
                            }
                            spriteBatch.Draw(square, gamersInServer[sessionInd].gameBoard.getRing(j).getSquare(i).getRect(spaceFromOriginO, listOfXOrigins[ind], listOfYOrigins[ind], sizeFactorForMult, squareSizeDifferenceO), gamersInServer[sessionInd].gameBoard.getRing(j).getSquare(i).getColor());
                        }
                    }
                    if (gamersInServer[sessionInd].finishedTime != double.MaxValue)
                        spriteBatch.DrawString(MultiplayerTagFont, Math.Round(gamersInServer[sessionInd].finishedTime, 2).ToString(), new Vector2((listOfXOrigins[ind] + (spaceFromOrigin * 6) - 50), (listOfYOrigins[ind] - (spaceFromOrigin * 7) - 75 + 30)), Color.White);
                    // The opponent's line count is taken from the mirrored board, which is
                    // replayed from the opponent's move packets.
                    spriteBatch.DrawString(completedLines, (gamersInServer[sessionInd].gameBoard.linesMatched()).ToString() + "/12", new Vector2((listOfXOrigins[ind] + (spaceFromOrigin * 6) - 40), (listOfYOrigins[ind] - (spaceFromOriginO * 7) - 80)), Color.MediumTurquoise);
                    ind++;
                }
            }
            spriteBatch.DrawString(completedLines, Math.Round(timer, 2).ToString(), new Vector2(graphics.PreferredBackBufferWidth - 267, graphics.PreferredBackBufferHeight - 67), Color.Red);
            if (multiplayerState == MultiPlayerStates.Paused)
            {
                spriteBatch.Draw(multPauseMenu, new Rectangle(280, 0, screenHeight, screenHeight), Color.White);
            }
            if (timerStarted)
            {
                spriteBatch.DrawString(completedLines, ((int)winnerTimer).ToString(), new Vector2(620, 265), Color.Orange);
            }
        }
        /// <summary>
        /// Updates multiplayer 2 player game
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="numOfPlayers"></param>
        private void update2PlayerMultiplayerGame(GameTime gameTime, int numOfPlayers)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);
            if (multiplayerState != MultiPlayerStates.Finished)
            {
                // The match clock stops once the match is Finished, but keeps running while
                // paused.
                timer += gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Two-player packets: the sender's slot is found by tag among the first
            // AllGamers.Count entries, defaulting to slot 0 if no tag matches.
            while (session.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                session.LocalGamers[0].ReceiveData(packetReader, out sender);
                if (!sender.IsLocal)
                {
                    int index = 0;
                    for (int i = 0; i < (session.AllGamers.Count); i++)
                    {
                        if (sender.Gamertag.Equals(gamersInServer[i].gamerTag))
                        {
                            index = i;
                        }
                    }
                    // What a packet holds follows from the mirrored board: once it is complete,
                    // the next packet must be the finish time (a double); before that, each packet
                    // is a move code. Reliable in-order delivery keeps the mirror complete at the
                    // same moment as the sender's board.
                    if (gamersInServer[index].gameBoard.linesMatched() == GameBoard.numOfSquaresPerRing)
                    {
                        gamersInServer[index].finishedTime = packetReader.ReadDouble();
                    }
                    else
                    {
                        int gameMove = packetReader.ReadInt32();
                        // Applies the same move to the mirrored board so it tracks the opponent's
                        // board exactly.
                        switch (gameMove)
                        {
                            case ((int)GameMoves.RotateCounter):
                                gamersInServer[index].gameBoard.rotateBoard(false);
                                break;
                            case ((int)GameMoves.RotateClock):
                                gamersInServer[index].gameBoard.rotateBoard(true);
                                break;
                            case ((int)GameMoves.SelectedMovedClock):
                                gamersInServer[index].gameBoard.moveClockwise();
                                break;
                            case ((int)GameMoves.SelectedMovedCounter):
                                gamersInServer[index].gameBoard.moveCounter();
                                break;
                            case ((int)GameMoves.SelectedMovedDown):
                                gamersInServer[index].gameBoard.moveInward();
                                break;
                            case ((int)GameMoves.SelectedMovedSwap):
                                gamersInServer[index].gameBoard.swapSquares();
                                break;
                            case ((int)GameMoves.SelectedMovedUp):
                                gamersInServer[index].gameBoard.moveOutward();
                                break;
                            case ((int)GameMoves.SelectedMovePosition):
                                gamersInServer[index].gameBoard.switchSelectType();
                                break;    
                        }
                    }
                }
            }
            if (multiplayerState == MultiPlayerStates.Playing) 
            {
                #region Multiplayer Game Playing
                if (!keyWasPressed)
                {
                    // Moves are accepted only while the local board is incomplete. Each move is
                    // applied locally first and then sent as its code, in the same order the
                    // opponent will replay it.
                    if (!gamersInServer[myIndex].gameBoard.boardCompleted())
                    {
                        if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.LeftShoulder == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.rotateBoard(false);
                            previousB = Buttons.LeftShoulder;
                            previous = Keys.A;
                            keyWasPressed = true;
                            packetWriter.Write((int)GameMoves.RotateCounter);
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.D) || controller.Buttons.RightShoulder == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.rotateBoard(true);
                            previousB = Buttons.RightShoulder;
                            previous = Keys.D;
                            keyWasPressed = true;
                            packetWriter.Write((int)GameMoves.RotateClock);
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.Right) || controller.DPad.Right == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.moveClockwise();
                            previous = Keys.Right;
                            previousB = Buttons.DPadRight;
                            keyWasPressed = true;
                            move.Play();
                            packetWriter.Write((int)GameMoves.SelectedMovedClock);
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.Left) || controller.DPad.Left == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.moveCounter();
                            previous = Keys.Left;
                            previousB = Buttons.DPadLeft;
                            keyWasPressed = true;
                            move.Play();
                            packetWriter.Write(((int)GameMoves.SelectedMovedCounter));
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.moveInward();
                            previous = Keys.Down;
                            previousB = Buttons.DPadDown;
                            keyWasPressed = true;
                            move.Play();
                            packetWriter.Write(((int)GameMoves.SelectedMovedDown));
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.moveOutward();
                            previous = Keys.Up;
                            previousB = Buttons.DPadUp;
                            keyWasPressed = true;
                            move.Play();
                            packetWriter.Write(((int)GameMoves.SelectedMovedUp));
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.S) || controller.Buttons.X == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.switchSelectType();
                            previous = Keys.S;
                            previousB = Buttons.X;
                            keyWasPressed = true;
                            packetWriter.Write((int)GameMoves.SelectedMovePosition);
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else if (keyboard.IsKeyDown(Keys.Space) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            gamersInServer[myIndex].gameBoard.swapSquares();
                            previous = Keys.Space;
                            previousB = Buttons.A;
                            keyWasPressed = true;
                            bubble.Play();
                            packetWriter.Write((int)GameMoves.SelectedMovedSwap);
                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                    }
                    // Pausing only changes the local sub-state; packets are still processed and
                    // the timer keeps running.
                    if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.Start == ButtonState.Pressed)
                    {
                        previous = Keys.Escape;
                        previousB = Buttons.Start;
                        keyWasPressed = true;
                        multiplayerState = MultiPlayerStates.Paused;
                    }
                }
                if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                {
                    keyWasPressed = false;
                }
                // On completion, the local finish time is recorded, sent as a double right after
                // the last move code, and saved if it beats the stored best; timeSent keeps this
                // to once per match.
                if (gamersInServer[myIndex].gameBoard.linesMatched() == GameBoard.numOfSquaresPerRing && !timeSent)
                {
                    gamersInServer[myIndex].finishedTime = timer;
                    packetWriter.Write(timer);
                    session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    if (timer < getBestTime(device, controllingPlayer))
                        saveBestTime();
                    timeSent = true;
                }
                #endregion
            }
            else if (multiplayerState == MultiPlayerStates.Paused)
            {
                #region Multiplayer Paused Menu
                // Pause menu: A resumes. B disposes the session, clears the roster and returns to
                // the online menu.
                if (!keyWasPressed)
                {
                    if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.A == ButtonState.Pressed)
                    {
                        previousB = Buttons.A;
                        previous = Keys.A;
                        keyWasPressed = true;
                        multiplayerState = MultiPlayerStates.Playing;
                    }
                    if (keyboard.IsKeyDown(Keys.B) || controller.Buttons.B == ButtonState.Pressed)
                    {
                        previousB = Buttons.B;
                        previous = Keys.B;
                        keyWasPressed = true;
                        session.Dispose();
                        multiplayerState = MultiPlayerStates.Playing;
                        state = GameStates.MultiplayerMenu;
                        MediaPlayer.Stop();
                        MediaPlayer.Play(MenuMusic);
                        selected = JoinGameM;
                        JoinGameM.select();
                        CreateGameM.unselect();
                        timeSent = false;
                        gamersInServer = null;
                        MyTimeAddedToList = false;
                        return;
                    }
                }
                if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                {
                    keyWasPressed = false;
                }
                #endregion
            }
            else if(multiplayerState == MultiPlayerStates.Finished)
            {
                #region "Multiplayer Finished Menu"
                //Game Ended
                if (session.SessionState == NetworkSessionState.Lobby)
                {
                    resetStats();
                    multiplayerState = MultiPlayerStates.Playing;
                    state = GameStates.OnlineLobby;
                    finishedMultState = FinishedMultStates.Waiting;
                    timeSent = false;
                    timerStarted = false;
                    MediaPlayer.Stop();
                    MediaPlayer.Play(MenuMusic);
                    return;
                }
                // Input is taken only after the five-second wait. The host's A ends the game for
                // everyone and reopens joining; B from anyone leaves the session.
                if (!keyWasPressed && finishedMultState == FinishedMultStates.Ready)
                {
                    if (session.IsHost)
                    {
                        if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            session.EndGame(); 
                            resetStats();
                            multiplayerState = MultiPlayerStates.Playing;
                            finishedMultState = FinishedMultStates.Waiting;
                            winnerTimer = 60;
                            timerStarted = false;
                            session.AllowJoinInProgress = true;
                            timeSent = false;
                            state = GameStates.OnlineLobby;
                            previousB = Buttons.A;
                            previous = Keys.A;
                            keyWasPressed = true;
                            MediaPlayer.Stop();
                            MediaPlayer.Play(MenuMusic);
                            return;
                        }
                    }
                    if (keyboard.IsKeyDown(Keys.B) || controller.Buttons.B == ButtonState.Pressed)
                    {
                        previousB = Buttons.B;
                        previous = Keys.B;
                        keyWasPressed = true;
                        session.Dispose();
                        multiplayerState = MultiPlayerStates.Playing;
                        finishedMultState = FinishedMultStates.Waiting;
                        state = GameStates.MultiplayerMenu;
                        MediaPlayer.Stop();
                        MediaPlayer.Play(MenuMusic);
                        selected = JoinGameM;
                        JoinGameM.select();
                        CreateGameM.unselect();
                        timeSent = false;
                        gamersInServer = null;
                        MyTimeAddedToList = false;
                        return;
                    }
                }
                if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                {
                    keyWasPressed = false;
                }
                #endregion
            }
            // Steps the animations of every board, including the mirrored opponent board.
            for (int j = 0; j < (session.AllGamers.Count); j++)
            {
                for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
                {
                    for (int k = 1; k <= GameBoard.numOfRings; k++)
                    {
                        gamersInServer[j].gameBoard.getRing(k).getSquare(i).updateAngleFactor(gameTime);
                        gamersInServer[j].gameBoard.getRing(k).getSquare(i).updateSpaceFactor(gameTime);
                    }
                }
            }
            // The winner countdown starts as soon as any board, local or mirrored, is complete.
            if (!timerStarted)
            {
                for (int i = 0; i < (session.AllGamers.Count); i++)
                {
                    if (gamersInServer[i].gameBoard.linesMatched() == GameBoard.numOfSquaresPerRing)
                    {
                        timerStarted = true;
                    }
                }
            }
            // Counts completed boards from slot 0 and stops at the first incomplete one, so
            // counter equals the player count only when every board is complete.
            int counter = 0;
            for (int i = 0; i < (session.AllGamers.Count); i++)
            {
                if (gamersInServer[i].gameBoard.linesMatched() == GameBoard.numOfSquaresPerRing)
                    counter++;
                else
                    break;
            }
            // When everyone has finished, the match ends at once without waiting for the
            // countdown.
            if (counter == (session.AllGamers.Count) && (multiplayerState == MultiPlayerStates.Playing || multiplayerState == MultiPlayerStates.Paused))
            {
                multiplayerState = MultiPlayerStates.Finished;
                finishedMultState = FinishedMultStates.Waiting;
                timerStarted = false;
                winnerTimer = 60;
            }
        }
        /// <summary>
        /// Updates the multiplayer game for three or more players. (3-UP Game)
        /// </summary>
        /// <param name="gameTime"></param>
        private void updateThreeUpGame(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(controllingPlayer);
            if (multiplayerState != MultiPlayerStates.Finished)
                timer += gameTime.ElapsedGameTime.TotalSeconds;
            // When the host ends the match, the session goes back to Lobby and this machine resets
            // and returns to the lobby.
            if (session.SessionState == NetworkSessionState.Lobby)
            {
                resetStats();
                timeSent = false;
                multiplayerState = MultiPlayerStates.Playing;
                finishedMultState = FinishedMultStates.Waiting;
                state = GameStates.OnlineLobby;
                MediaPlayer.Stop();
                MediaPlayer.Play(MenuMusic);
            }
            else
            {
                // Packets from others: the sender's slot is found by tag across the whole roster,
                // skipping empty slots, and defaults to 0 if no tag matches. A sender already at
                // full lines is sending its finish time (a double); otherwise the packet is its
                // new line count (an int).
                while (session.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer sender;
                    session.LocalGamers[0].ReceiveData(packetReader, out sender);
                    if (!sender.IsLocal)
                    {
                        int index = 0;
                        for (int val = 0; val < (gamersInServer.Length); val++)
                        {
                            try
                            {
                                if (sender.Gamertag.Equals(gamersInServer[val].gamerTag))
                                {
                                    index = val;
                                }
                            }
                            catch (NullReferenceException e)
                            {
                            }
                        }
                        if (gamersInServer[index].linesCompleted == GameBoard.numOfSquaresPerRing)
                        {
                            gamersInServer[index].finishedTime = packetReader.ReadDouble();
                        }
                        else
                        {
                            gamersInServer[index].updateLinesCompleted(packetReader.ReadInt32());
                        }
                    }
                }
                if (multiplayerState == MultiPlayerStates.Playing)
                {
                    #region Multiplayer Game Playing
                    if (!keyWasPressed)
                    {
                        // Local moves work only on the local board and are not sent; only line
                        // counts and the finish time leave this machine.
                        if (!gamersInServer[myIndex].gameBoard.boardCompleted())
                        {
                            if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.LeftShoulder == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.rotateBoard(false);
                                previousB = Buttons.LeftShoulder;
                                previous = Keys.A;
                                keyWasPressed = true;
                            }
                            else if (keyboard.IsKeyDown(Keys.D) || controller.Buttons.RightShoulder == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.rotateBoard(true);
                                previousB = Buttons.RightShoulder;
                                previous = Keys.D;
                                keyWasPressed = true;
                            }
                            else if (keyboard.IsKeyDown(Keys.Right) || controller.DPad.Right == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.moveClockwise();
                                previous = Keys.Right;
                                previousB = Buttons.DPadRight;
                                keyWasPressed = true;
                                move.Play();
                            }
                            else if (keyboard.IsKeyDown(Keys.Left) || controller.DPad.Left == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.moveCounter();
                                previous = Keys.Left;
                                previousB = Buttons.DPadLeft;
                                keyWasPressed = true;
                                move.Play();
                            }
                            else if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.moveInward();
                                previous = Keys.Down;
                                previousB = Buttons.DPadDown;
                                keyWasPressed = true;
                                move.Play();
                            }
                            else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.moveOutward();
                                previous = Keys.Up;
                                previousB = Buttons.DPadUp;
                                keyWasPressed = true;
                                move.Play();
                            }
                            else if (keyboard.IsKeyDown(Keys.S) || controller.Buttons.X == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.switchSelectType();
                                previous = Keys.S;
                                previousB = Buttons.X;
                                keyWasPressed = true;
                            }
                            else if (keyboard.IsKeyDown(Keys.Space) || controller.Buttons.A == ButtonState.Pressed)
                            {
                                gamersInServer[myIndex].gameBoard.swapSquares();
                                previous = Keys.Space;
                                previousB = Buttons.A;
                                keyWasPressed = true;
                                bubble.Play();
                            }
                        }
                        if (keyboard.IsKeyDown(Keys.Escape) || controller.Buttons.Start == ButtonState.Pressed)
                        {
                            previous = Keys.Escape;
                            previousB = Buttons.Start;
                            keyWasPressed = true;
                            multiplayerState = MultiPlayerStates.Paused;
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                    #endregion
                }
                else if (multiplayerState == MultiPlayerStates.Paused)
                {
                    #region Multiplayer Pause Menu
                    // Pause menu: A resumes play. B disposes the session and returns to the online
                    // menu.
                    if (!keyWasPressed)
                    {
                        if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.A == ButtonState.Pressed)
                        {
                            previousB = Buttons.A;
                            previous = Keys.A;
                            keyWasPressed = true;
                            multiplayerState = MultiPlayerStates.Playing;
                        }
                        if (keyboard.IsKeyDown(Keys.B) || controller.Buttons.B == ButtonState.Pressed)
                        {
                            previousB = Buttons.B;
                            previous = Keys.B;
                            keyWasPressed = true;
                            session.Dispose();
                            MediaPlayer.Stop();
                            MediaPlayer.Play(MenuMusic);
                            multiplayerState = MultiPlayerStates.Playing;
                            state = GameStates.MultiplayerMenu;
                            selected = JoinGameM;
                            JoinGameM.select();
                            CreateGameM.unselect();
                            return;
                        }
                    }
                    if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                    {
                        keyWasPressed = false;
                    }
                    #endregion
                }
                else if (multiplayerState == MultiPlayerStates.Finished)
                {
                    // The results options are read only after the five-second wait sets Ready.
                    if (finishedMultState == FinishedMultStates.Ready)
                    {
                        #region Multiplayer Finished Menu
                        if (!keyWasPressed)
                        {
                            // Only the host can send everyone back to the lobby, by ending the
                            // game; anyone can leave with B.
                            if (session.IsHost)
                            {
                                if (keyboard.IsKeyDown(Keys.A) || controller.Buttons.A == ButtonState.Pressed)
                                {
                                    resetStats();
                                    multiplayerState = MultiPlayerStates.Playing;
                                    finishedMultState = FinishedMultStates.Waiting;
                                    MediaPlayer.Stop();
                                    MediaPlayer.Play(MenuMusic);
                                    winnerTimer = 60;
                                    timerStarted = false;
                                    session.EndGame();
                                    session.AllowJoinInProgress = true;
                                    timeSent = false;
                                    state = GameStates.OnlineLobby;
                                    previousB = Buttons.A;
                                    previous = Keys.A;
                                    keyWasPressed = true;
                                    return;
                                }
                            }
                            if (keyboard.IsKeyDown(Keys.B) || controller.Buttons.B == ButtonState.Pressed)
                            {
                                previousB = Buttons.B;
                                previous = Keys.B;
                                keyWasPressed = true;
                                session.Dispose();
                                multiplayerState = MultiPlayerStates.Playing;
                                finishedMultState = FinishedMultStates.Waiting;
                                state = GameStates.MultiplayerMenu;
                                MediaPlayer.Stop();
                                MediaPlayer.Play(MenuMusic);
                                selected = JoinGameM;
                                JoinGameM.select();
                                CreateGameM.unselect();
                                timeSent = false;
                                return;
                            }
                        }
                        if (keyboard.IsKeyUp(previous) && controller.IsButtonUp(previousB))
                        {
                            keyWasPressed = false;
                        }
                        #endregion
                    }
                }
                // When the local board reports a change, the new count is sent as an int. On
                // completion the finish time follows as a double, which matches the receiver: once
                // the full count arrives, it reads the next packet as a time.
                if (gamersInServer[myIndex].gameBoard.linesCompletedChanged)
                {
                    gamersInServer[myIndex].updateLinesCompleted(gamersInServer[myIndex].gameBoard.linesMatched());
                    packetWriter.Write(gamersInServer[myIndex].gameBoard.linesMatched());
                    session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    gamersInServer[myIndex].gameBoard.linesCompletedChanged = false;
                    if (gamersInServer[myIndex].gameBoard.linesMatched() == GameBoard.numOfSquaresPerRing && !timeSent)
                    {
                        gamersInServer[myIndex].finishedTime = timer;
                        packetWriter.Write(timer);
                        session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        if (timer < getBestTime(device, controllingPlayer))
                            saveBestTime();
                        timeSent = true;
                    }
                }
                // Only the local board is animated, since no other boards exist in this mode.
                for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
                {
                    for (int j = 1; j <= GameBoard.numOfRings; j++)
                    {
                        gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).updateAngleFactor(gameTime);
                        gamersInServer[myIndex].gameBoard.getRing(j).getSquare(i).updateSpaceFactor(gameTime);
                    }
                }
                // The winner countdown starts when any roster line count reaches full, whether
                // local or received.
                if (!timerStarted)
                {
                    for (int i = 0; i < session.AllGamers.Count; i++)
                    {
                        if (gamersInServer[i].linesCompleted == GameBoard.numOfSquaresPerRing)
                            timerStarted = true;
                    }
                }
                // As in the two-player update, counter reaches the player count only when every
                // line count, in slot order, is full.
                int counter = 0;
                for (int i = 0; i < session.AllGamers.Count; i++)
                {
                    if (gamersInServer[i].linesCompleted == GameBoard.numOfSquaresPerRing)
                        counter++;
                    else
                        break;
                }
                if (counter == session.AllGamers.Count && (multiplayerState == MultiPlayerStates.Playing || multiplayerState == MultiPlayerStates.Paused))
                {
                    multiplayerState = MultiPlayerStates.Finished;
                    finishedMultState = FinishedMultStates.Waiting;
                    winnerTimer = 60;
                    timerStarted = false;
                }
            }
        }
        /// <summary>
        /// Single-player board: the rings are drawn largest first so smaller ones sit on top, then
        /// every square is drawn, with a light-blue highlight behind selected squares. The
        /// innermost ring uses the small square texture.
        /// </summary>
        private void drawPlayingState(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            spriteBatch.Begin();
            spriteBatch.Draw(background, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            if (!retrievedImage)
            {
                try
                {
                    
                    // The profile picture is loaded on the first draw only; if it cannot be read,
                    // it stays null and is skipped.
                    gamerPicture = Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[controllingPlayer].GetProfile().GetGamerPicture());
                }
                catch (InvalidOperationException e)
                {
                }
                retrievedImage = true;
            }
            spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(80, 67), Color.GreenYellow);
            if (gamerPicture != null)
            {
                spriteBatch.Draw(gamerPicture, new Rectangle(80, 133, 100, 100), Color.White);
            }
            spriteBatch.DrawString(completedLines, Math.Round(timer, 2).ToString(), new Vector2(graphics.PreferredBackBufferWidth - 267, graphics.PreferredBackBufferHeight - 67), Color.Red);
            spriteBatch.DrawString(completedLines, "Lines Completed: \n                   " + game.linesMatched(), new Vector2(graphics.PreferredBackBufferWidth - 393, 67), Color.MediumAquamarine);
            spriteBatch.DrawString(completedLines, "Best Time: " + Math.Round(bestTime, 2), new Vector2(graphics.PreferredBackBufferWidth / 2 + 20, 660), Color.SeaGreen);
            timeSinceLastInput += (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = GameBoard.numOfRings; i > 0; i--)
            {
                // cos π is -1 and sin 3π/2 is -1, so each ring's rectangle starts spacing × i up
                // and left of the origin and is 2 × spacing × i wide, centring it. With a spacing
                // of 51, ring 2 is at (538, 258) and 204 pixels across.
                spriteBatch.Draw(ringBack, new Rectangle((int)(spaceFromOrigin * i * Math.Cos(Math.PI) + originX), (int)(spaceFromOrigin * i * Math.Sin(3 * Math.PI / 2) + originY), spaceFromOrigin * i * 2, spaceFromOrigin * i * 2), Color.White);
            }
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    Texture2D sq;
                    if (j != 1)
                    {
                        sq = square;
                    }
                    else
                    {
                        sq = smallSquare;
                    }
                    if (game.getRing(j).getSquare(i).isSelected())
                    {
                        spriteBatch.Draw(sq, game.getRing(j).getSquare(i).getHighRect(spaceFromOrigin, originX, originY, sizeFactorForMult, squareSizeDifference), Color.LightBlue);
                    }
                    spriteBatch.Draw(sq, game.getRing(j).getSquare(i).getRect(spaceFromOrigin, originX, originY, sizeFactorForMult, squareSizeDifference), game.getRing(j).getSquare(i).getColor());
                }
            }
        }


        /// <summary>
        /// Returns the stick's direction in radians, counter-clockwise from +X, in the range 0 to
        /// 2π. The second quadrant gives π minus the reference angle (-1, 1 gives 3π/4); the third
        /// gives atan + π (-1, -1 gives 5π/4); the fourth gives 2π minus the reference (1, -1 gives
        /// 7π/4). A centred stick returns 0.
        /// </summary>
        private double getAngleOfThumbStick(float XValue, float YValue)
        {
            if (XValue > 0 && YValue > 0)
            {
                return Math.Atan(YValue / XValue);
            }
            else if (XValue < 0 && YValue > 0)
            {
                double referenceAngle = Math.Abs(Math.Atan(YValue / XValue));
                return 2 * (Math.PI / 2 - referenceAngle) + referenceAngle;
            }
            else if (XValue < 0 && YValue < 0)
            {
                return Math.Atan(YValue / XValue) + Math.PI;
            }
            else if (XValue > 0 && YValue < 0)
            {
                double referenceAngle = Math.Abs(Math.Atan(YValue / XValue));
                return 2 * (Math.PI / 2 - referenceAngle) + referenceAngle + Math.PI;
            }
            else if (XValue > 0 && YValue == 0)
            {
                return 0;
            }
            else if (XValue < 0 && YValue == 0)
            {
                return Math.PI;
            }
            else if (XValue == 0 && YValue > 0)
            {
                return Math.PI / 2;
            }
            else if (XValue == 0 && YValue < 0)
            {
                return 3 * Math.PI / 2;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Draws the same board as the playing screen under the pause overlay, showing the line
        /// count as a separate number.
        /// </summary>
        private void drawPausedState(GameTime gameTime)
        {

            spriteBatch.Begin();
            spriteBatch.Draw(background, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            if (!retrievedImage)
            {
                try
                {
                    gamerPicture = Texture2D.FromStream(this.GraphicsDevice, Gamer.SignedInGamers[controllingPlayer].GetProfile().GetGamerPicture());
                }
                catch (InvalidOperationException e)
                {
                }
                retrievedImage = true;
            }
            spriteBatch.DrawString(completedLines, Gamer.SignedInGamers[controllingPlayer].Gamertag, new Vector2(67, 67), Color.GreenYellow);
            if (gamerPicture != null)
            {
                spriteBatch.Draw(gamerPicture, new Rectangle(67, 133, 100, 100), Color.White);
            }
            spriteBatch.DrawString(completedLines, Math.Round(timer, 2).ToString(), new Vector2(graphics.PreferredBackBufferWidth - 267, graphics.PreferredBackBufferHeight - 67), Color.Red);
            spriteBatch.DrawString(completedLines, "Lines Completed: ", new Vector2(graphics.PreferredBackBufferWidth - 393, 67), Color.MediumAquamarine);
            spriteBatch.DrawString(completedLines, game.linesMatched().ToString(), new Vector2(graphics.PreferredBackBufferWidth - 83, 67), Color.MediumAquamarine);
            timeSinceLastInput += (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = GameBoard.numOfRings; i > 0; i--)
            {
                spriteBatch.Draw(ringBack, new Rectangle((int)(spaceFromOrigin * i * Math.Cos(Math.PI) + originX), (int)(spaceFromOrigin * i * Math.Sin(3 * Math.PI / 2) + originY), spaceFromOrigin * i * 2, spaceFromOrigin * i * 2), Color.White);
            }
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    Texture2D sq;
                    if (j != 1)
                    {
                        sq = square;
                    }
                    else
                    {
                        sq = smallSquare;
                    }
                    if (game.getRing(j).getSquare(i).isSelected())
                    {
                        spriteBatch.Draw(sq, game.getRing(j).getSquare(i).getHighRect(spaceFromOrigin, originX, originY, sizeFactorForMult, squareSizeDifference), Color.LightBlue);
                    }
                    spriteBatch.Draw(sq, game.getRing(j).getSquare(i).getRect(spaceFromOrigin, originX, originY, sizeFactorForMult, squareSizeDifference), game.getRing(j).getSquare(i).getColor());
                }
            }
            spriteBatch.Draw(pauseImage, new Rectangle(280, 0, screenHeight, screenHeight), Color.White);
        }
        /// <summary>
        /// The finished board is drawn without selection highlights. The results panel goes on top
        /// at 90 percent opacity, with the run time and the stored best time.
        /// </summary>
        private void drawFinishedState(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(background, new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight), Color.White);
            for (int i = GameBoard.numOfRings; i > 0; i--)
            {
                spriteBatch.Draw(ringBack, new Rectangle((int)(spaceFromOrigin * i * Math.Cos(Math.PI) + originX), (int)(spaceFromOrigin * i * Math.Sin(3 * Math.PI / 2) + originY), spaceFromOrigin * i * 2, spaceFromOrigin * i * 2), Color.White);
            }
            for (int i = 1; i <= GameBoard.numOfSquaresPerRing; i++)
            {
                for (int j = 1; j <= GameBoard.numOfRings; j++)
                {
                    Texture2D sq;
                    if (j != 1)
                    {
                        sq = square;
                    }
                    else
                    {
                        sq = smallSquare;
                    }
                    spriteBatch.Draw(sq, game.getRing(j).getSquare(i).getRect(spaceFromOrigin, originX, originY, sizeFactorForMult, squareSizeDifference), game.getRing(j).getSquare(i).getColor());
                }
            }
            spriteBatch.Draw(finishedMenu, new Rectangle(280, 0, screenHeight, screenHeight), Color.White*.9f);
            spriteBatch.DrawString(timeResult, Math.Round(timer, 2).ToString(), new Vector2(455, 300), Color.Red);
            spriteBatch.DrawString(timerFont, Math.Round(bestTime, 2).ToString(), new Vector2(545, 120), Color.DarkBlue);
        }
        /// <summary>
        /// Saves the current timer as the best time. Guests and disconnected devices are skipped.
        /// The container is opened synchronously by waiting on its handle, the old file is deleted
        /// and recreated, and the value is written as an XML double; disposing the container
        /// commits it.
        /// </summary>
        internal void saveBestTime()
        {
            if (!Gamer.SignedInGamers[controllingPlayer].IsGuest)
            {
               
                if (device.IsConnected)
                {
                    IAsyncResult result = device.BeginOpenContainer("Orbit Craze1", null, null);
                    result.AsyncWaitHandle.WaitOne();

                    StorageContainer container = device.EndOpenContainer(result);

                    const string filename = "savegame1.sav";

                    // Check to see whether the save exists.
                    if (container.FileExists(filename))
                        // Delete it so that we can create one fresh.
                        container.DeleteFile(filename);

                    // Create the file.
                    Stream stream = container.CreateFile(filename);

                    // Convert the object to XML data and put it in the stream.
                    XmlSerializer serializer = new XmlSerializer(typeof(double));
                    serializer.Serialize(stream, timer);

                    // Close the file.
                    stream.Close();

                    // Dispose the container, to commit changes.
                    container.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the stored best time and returns 9999.99 for a guest, a disconnected device or a
        /// missing file, so any real finish time beats it. Each call opens and closes the container
        /// synchronously, and it is called for every best-time packet sent.
        /// </summary>
        private static double getBestTime(StorageDevice device, PlayerIndex player)
        {
            if (Gamer.SignedInGamers[player].IsGuest)
            {
                return 9999.99;
            }
            else
            {
                if (device.IsConnected)
                {

                    IAsyncResult result = device.BeginOpenContainer("Orbit Craze1", null, null);
                    result.AsyncWaitHandle.WaitOne();

                    StorageContainer container = device.EndOpenContainer(result);

                    // Close the wait handle.
                    result.AsyncWaitHandle.Close();

                    const string filename = "savegame1.sav";

                    if (!container.FileExists(filename))
                    {
                        // If not, dispose of the container and return the default time.
                        container.Dispose();
                        return 9999.99;
                    }


                    // Open the file.
                    Stream stream = container.OpenFile(filename, FileMode.Open);

                    // Read the data from the file.
                    XmlSerializer serializer = new XmlSerializer(typeof(double));
                    // The file holds one double, written by saveBestTime with the same serializer
                    // type.
                    Double saveGame = (Double)serializer.Deserialize(stream);

                    // Close the file.
                    stream.Close();

                    // Dispose the container.
                    container.Dispose();



                    return saveGame;
                }
                else return 9999.99;
            }
        }
        /// <summary>
        /// Creates an arbitrary list of players to test the lobby graphics.
        /// </summary>
        private void createOnlineLobby()
        {
            testingServers = new String[numOfServersTest];
            // Fills the test list with numOfServersTest names, from TEST PLAYER 0 to TEST PLAYER
            // 14.
            for (int i = 0; i < numOfServersTest; i++)
            {
                testingServers[i] = "TEST PLAYER " + i;
            }
            testList = new ServerList(testingServers);
            isServer = false;
        }

        /// <summary>
        /// Moves the test list selection one step for each frame the direction is held, on pad one
        /// or the keyboard. It sets the latch but does not read it.
        /// </summary>
        private void updateTestLists()
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState controller = GamePad.GetState(PlayerIndex.One);
            if (keyboard.IsKeyDown(Keys.Down) || controller.DPad.Down == ButtonState.Pressed)
            {
                previous = Keys.Down;
                previousB = Buttons.DPadDown;
                keyWasPressed = true;
                testList.incrementTestIndex();
            }
            else if (keyboard.IsKeyDown(Keys.Up) || controller.DPad.Up == ButtonState.Pressed)
            {
                previous = Keys.Up;
                previousB = Buttons.DPadUp;
                keyWasPressed = true;
                testList.decrementTestIndex();
            }
        }
    }
}

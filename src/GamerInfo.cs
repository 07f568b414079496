using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

 namespace Orbit
{
    /*GamerInfo class contains all the information that is relevant to each player involved in a 
     * session. This allows each player to keep track of gamerTags, gameBoards and other player information
     * without manipulating each other.
    */
    class GamerInfo
    {
        public string gamerTag;               //String variable of the player's gamerTag
        public GameBoard gameBoard;           //The player's current GameBoard object
        public Texture2D gamerPicture;        //The texture of the player's downloaded gamer picture
        public double bestTime;               //The previous best time of the player
        public double finishedTime;           //The time that player final time of the player was accomplished.
        public int index;                     //The unique index of that represents each player's position for update and receive.
        /// <summary>
        /// Starts true in the constructor; network updates for this player depend on it.
        /// </summary>
        public bool connected;                //Bool value, True if network is connected to the player (to ensure there are no updates to network when the other player quits)
        public int linesCompleted;            //The number of lines completed by the player in the current session.

        /*Constructor. Initializes the variables; the game board is inserted later.
         */
        public GamerInfo(string gamerTag, Texture2D gamerPicture, double bestTime, int index)
        {
            this.gamerTag = gamerTag;
            this.gamerPicture = gamerPicture;
            this.bestTime = bestTime;
            this.index = index;
            // A new player counts as connected until they leave the session.
            connected = true;
            // MaxValue marks a player who has not finished yet, so any real finishing time
            // compares as smaller.
            finishedTime = double.MaxValue;
        }

        /*Method to initialize the player's GameBoard object with the given GameBoard.
         */
        public void insertGameBoard(GameBoard gameBoard)
        {
            // The board is left null by the constructor and must be set here before the player's
            // board is used.
            this.gameBoard = gameBoard;
        }

        /*Method updates the player's current lines completed.
         */
        public void updateLinesCompleted(int linesCompleted)
        {
            // The count given here replaces the stored value rather than adding to it.
            this.linesCompleted = linesCompleted;
        }
    }
}

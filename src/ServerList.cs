/*
 * Keeps a scrolling window of at most ten rows over a list of either network sessions or plain
 * strings, along with the selected row. topIndex and bottomIndex bound the visible rows and shift
 * by one whenever the selection steps past either edge. The session-collection constructor pairs
 * with incrementIndex and decrementIndex, and the string-array constructor pairs with
 * incrementTestIndex and decrementTestIndex, because each pair reads only the list its constructor
 * filled.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;

namespace Orbit
{
    class ServerList
    {
        public AvailableNetworkSessionCollection availableSessions;
        public String[] testList;
        /// <summary>
        /// Inclusive bounds of the visible slice; bottomIndex - topIndex stays at most 9.
        /// </summary>
        public int topIndex;
        public int bottomIndex;
        public int selectedIndex;
        /// <summary>
        /// Index of the last entry; with an empty list it and the other indices keep their default
        /// of 0.
        /// </summary>
        public int lastIndex;
        public const int topIndexOfVisibleList = 0;
        public const int bottomIndexOfVisibleList = 9;


        /// <summary>
        /// For an empty collection the indices stay at 0. Otherwise the window starts at the top
        /// and shows up to ten entries: 15 sessions give bottomIndex 9, and 4 sessions give
        /// bottomIndex 3.
        /// </summary>
        public ServerList(AvailableNetworkSessionCollection availableSessions)
        {

            this.availableSessions = availableSessions;
            if (availableSessions.Count > 0)
            {
                topIndex = 0;
                selectedIndex = 0;
                lastIndex = availableSessions.Count - 1;
                if (availableSessions.Count >= 10)
                {
                    bottomIndex = 9;
                }
                else
                {
                    bottomIndex = availableSessions.Count - 1;
                }
            }
        }

        public ServerList(String[] availableSessions)
        {
            testList = availableSessions;

            if (availableSessions.Count() > 0)
            {
                topIndex = 0;
                selectedIndex = 0;
                lastIndex = availableSessions.Count() - 1;
                if (availableSessions.Count() >= 10)
                {
                    bottomIndex = 9;
                }
                else
                {
                    bottomIndex = availableSessions.Count() - 1;

                }
            }
        }

        /// <summary>
        /// Moves the selection down one row, stopping at the last session. Passing below the window
        /// scrolls it by one: with 15 sessions and the window at 0..9, selecting row 10 shifts the
        /// window to 1..10.
        /// </summary>
        public void incrementIndex()
        {
            if (selectedIndex < availableSessions.Count - 1)
            {
                this.selectedIndex++;
                if (selectedIndex > bottomIndex)
                {
                    bottomIndex = selectedIndex;
                    topIndex++;
                }
            }
        }

        /// <summary>
        /// Moves the selection up one row, stopping at 0. Stepping above topIndex scrolls the
        /// window up by one, for example from 1..10 back to 0..9 when row 0 is selected.
        /// </summary>
        public void decrementIndex()
        {
            if (selectedIndex > 0)
            {
                this.selectedIndex--;
                if (selectedIndex < topIndex)
                {
                    topIndex = selectedIndex;
                    bottomIndex--;
                }
            }

        }

        /// <summary>
        /// Same stepping as incrementIndex, but bounded by the string array instead of the session
        /// collection.
        /// </summary>
        public void incrementTestIndex()
        {
            if (selectedIndex < testList.Count() - 1)
            {
                this.selectedIndex++;
                if (selectedIndex > bottomIndex)
                {
                    bottomIndex = selectedIndex;
                    topIndex++;
                }
            }
        }

        /// <summary>
        /// Same stepping as decrementIndex, for the string-array list.
        /// </summary>
        public void decrementTestIndex()
        {
            if (selectedIndex > 0)
            {
                this.selectedIndex--;
                if (selectedIndex < topIndex)
                {
                    topIndex = selectedIndex;
                    bottomIndex--;
                }
            }
        }

    }
}

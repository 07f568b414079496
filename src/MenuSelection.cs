/*
 * A menu entry that holds its screen rectangle, the action it stands for and a highlight flag that
 * decides the color it is drawn in.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Orbit
{
    class MenuSelection
    {
        /// <summary>
        /// Set from the constructor's string. It keeps its default, HowToPlay (the first enum
        /// member, value 0), if the string matches none of the names.
        /// </summary>
        public SelectedOption option;
        private Rectangle locationSize;
        public bool selected;

        public enum SelectedOption
        {
            HowToPlay,
            SinglePlayer,
            OnlinePlay,
            MainMenu,
            Restart,
            JoinGame,
            CreateGame
        }

        /// <summary>
        /// selectedOption must match an enum member name exactly, case included, because
        /// string.Equals(string) compares ordinally; a null string throws NullReferenceException at
        /// the first Equals call.
        /// </summary>
        public MenuSelection(Rectangle locationSize, String selectedOption)
        {
            this.selected = false;
            this.locationSize = locationSize;

            if (selectedOption.Equals("HowToPlay"))
            {
                this.option = SelectedOption.HowToPlay;
            }
            else if (selectedOption.Equals("SinglePlayer"))
            {
                this.option = SelectedOption.SinglePlayer;
            }
            else if (selectedOption.Equals("OnlinePlay"))
            {
                this.option = SelectedOption.OnlinePlay;
            }
            else if (selectedOption.Equals("MainMenu"))
            {
                this.option = SelectedOption.MainMenu;
            }
            else if (selectedOption.Equals("Restart"))
            {
                this.option = SelectedOption.Restart;
            }
            else if (selectedOption.Equals("JoinGame"))
            {
                this.option = SelectedOption.JoinGame;
            }
            else if (selectedOption.Equals("CreateGame"))
            {
                this.option = SelectedOption.CreateGame;
            }

        }

        /// <summary>
        /// Highlighted Restart and MainMenu entries are drawn blue, any other highlighted entry
        /// orange, and unhighlighted entries white.
        /// </summary>
        public Color getColor()
        {
            if (selected)
            {
                if (option == SelectedOption.Restart ||
                    option == SelectedOption.MainMenu)
                {
                    return Color.Blue;
                }
                else
                {
                    return Color.Orange;
                }
            }
            else
                return Color.White;
        }

        public Rectangle getRectangle()
        {
            return locationSize;
        }

        public SelectedOption getOption()
        {
            return this.option;
        }

        public void select()
        {
            this.selected = true;
        }

        public void unselect()
        {
            this.selected = false;
        }
    }
}

/*
 * One colored game piece that knows its ring level and 1-based location and turns them into a
 * polar screen position. It also runs two small animations that slide it around its ring or in and
 * out from the center. pieceMovedHor and pieceMovedVert start an animation by offsetting
 * angleFactor or spaceFactor away from rest. updateAngleFactor and updateSpaceFactor, given a
 * GameTime, step that offset back. getRect draws with the offsets applied, while getHighRect uses
 * the resting place plus a margin.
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
    class Square
    {
        public const int maxMoves = 14;
        /// <summary>
        /// Fourteen steps of 0.03739991 rad add up to about 0.5236 rad, which is π/6, the angle
        /// between two neighbouring locations.
        /// </summary>
        public const float movingRate = .03739991f; //About 30 degrees over the course of maxMoves
        /// <summary>
        /// Change in spaceFactor per step of a vertical animation.
        /// </summary>
        public const float movingRateVert = .005f;
        /// <summary>
        /// Minimum seconds between animation steps; each update call takes at most one step.
        /// </summary>
        public const float timeToMove = .01f;

        private Color color;
        private int location;
        private int level;
        private bool selected;
        public Rectangle rectangle;
        /// <summary>
        /// Twelve colors; GameBoard's pool takes color i % 12, giving seven squares of each.
        /// </summary>
        public static Color[] colors = { Color.Red, Color.Green, Color.Blue, 
                             Color.Orange, Color.Purple,Color.Yellow,
                             Color.HotPink,Color.White,Color.Pink,Color.SteelBlue,Color.Lime,Color.Turquoise };

        public bool movingHor;
        public bool moveLeft;
        public bool moveUp;
        public int origPieceHeight = 16;
        public int origPieceWidth = 16;
        /// <summary>
        /// Remaining steps of the current horizontal animation; it can grow past maxMoves when
        /// moves in the same direction pile up.
        /// </summary>
        public int movesLeft = maxMoves;
        public int movesLeftVert = 5;
        /// <summary>
        /// Extra radians added to the location's angle while animating; 0 at rest.
        /// </summary>
        public double angleFactor = 0;
        /// <summary>
        /// Multiplier on the radius while animating; 1 at rest.
        /// </summary>
        public double spaceFactor = 1;
        public bool movingVert;
        /// <summary>
        /// Shared by both update methods, which each add elapsed time to it and reset it after a
        /// step.
        /// </summary>
        public float timeSinceLastMove = 0;

        

        public Square(Color color)
        {
            this.color = color;
            this.selected = false;
            this.movingHor = false;
            this.moveLeft = false;
            this.movingVert = false;
            this.moveUp = false;
        }

        public Color getColor()
        {
            return color;
        }

        public void changeLocation(int location)
        {
            this.location = location;
        }

        public int getLevel()
        {
            return level;
        }

        public int getLocation()
        {
            return location;
        }

        public Boolean isSelected()
        {
            return selected;
        }

        public void select()
        {
            selected = true;
        }

        public void unselect()
        {
            selected = false;
        }

        /// <summary>
        /// 16 px at level 1, growing by 4 px per level to 40 px at level 7.
        /// </summary>
        public int getPieceHeight()
        {
            return origPieceHeight + (level * 4) - 4;
        }

        /// <summary>
        /// Ends a finished animation first by resetting the counter and angle. Then, while moving,
        /// it adds the frame's elapsed time and takes one step once timeToMove has built up. Each
        /// step moves angleFactor by movingRate toward zero: a left move starts at -π/6 and rises
        /// by 0.0374 per step, reaching about 0 after 14 steps.
        /// </summary>
        public void updateAngleFactor(GameTime gameTime)
        {
            if (movesLeft <= 0)
            {
                movingHor = false;
                angleFactor = 0;
                movesLeft = maxMoves;
            }
            if (movingHor) 
            {
                timeSinceLastMove += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (this.timeSinceLastMove >= timeToMove)
                {
                    if (moveLeft)
                    {
                        angleFactor = angleFactor + movingRate;
                    }
                    else
                    {
                        angleFactor = angleFactor - movingRate;
                    }
                    movesLeft--;
                    this.timeSinceLastMove = 0;
                }
            }
        }

        /// <summary>
        /// Same scheme as updateAngleFactor, applied to spaceFactor; movesLeftVert starts at 5 and
        /// is reset to maxMoves when a run ends. Example: pieceMovedVert(true) at level 3 drops
        /// spaceFactor to 0.85, and each step then adds 0.005.
        /// </summary>
        public void updateSpaceFactor(GameTime gameTime)
        {
            if (movesLeftVert <= 0)
            {
                movingVert = false;
                spaceFactor = 1;
                movesLeftVert = maxMoves;
            }
            if (movingVert)
            {

                timeSinceLastMove += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (this.timeSinceLastMove >= timeToMove)
                {
                    if (moveUp)
                    {
                        spaceFactor = spaceFactor + movingRateVert;
                    }
                    else
                    {
                        spaceFactor = spaceFactor - movingRateVert;
                    }
                    movesLeftVert--;
                    this.timeSinceLastMove = 0;

                }
            }
        }

        /// <summary>
        /// Starts or adjusts a one-location horizontal slide. A new slide sets angleFactor to ±π/6
        /// with maxMoves steps. A further move the same way while sliding adds maxMoves steps and
        /// another π/6. A move the opposite way cancels one whole queued move if more than one is
        /// pending. If only one move is partly done, it reverses that move with maxMoves -
        /// movesLeft steps left. If no step has been taken yet, it stops at angle 0.
        /// </summary>
        public void pieceMovedHor(bool left)
        {
            if (movingHor && left == moveLeft)
            {
                movesLeft = movesLeft + maxMoves;
                if (left)
                {
                    angleFactor = angleFactor - (Math.PI / 6.0);
                }
                else
                {
                    angleFactor = angleFactor + (Math.PI / 6.0);
                }
            }
            else if (movingHor && left != moveLeft)
            {
                if (movesLeft > maxMoves)
                {
                    movesLeft = movesLeft - maxMoves;
                    if (left)
                    {
                        angleFactor = angleFactor - (Math.PI / 6.0);
                    }
                    else
                    {
                        angleFactor = angleFactor + (Math.PI / 6.0);
                    }
                }
                else if (movesLeft < maxMoves)
                {
                    // Example: sliding left with 4 steps left (angleFactor about -0.15), a right
                    // move gives movesLeft 10 and angleFactor 10 * 0.0374 ≈ 0.374, which the
                    // right-moving updates then step down to 0.
                    movingHor = true;
                    moveLeft = left;
                    movesLeft = maxMoves - movesLeft;
                    if (moveLeft)
                    {
                        angleFactor = -movesLeft * movingRate;
                    }
                    else
                    {
                        angleFactor = (movesLeft) * movingRate;
                    }
                }
                else if (movesLeft == maxMoves)
                {
                    movingHor = false;
                    angleFactor = 0;
                }
            }
            else
            {
                movingHor = true;
                moveLeft = left;
                if (moveLeft)
                {
                    angleFactor = -Math.PI / 6.0;
                }
                else
                {
                    angleFactor = Math.PI / 6.0;
                }
            }
        }
        /// <summary>
        /// Pushes the drawn radius away from rest for updateSpaceFactor to bring back. Up shrinks
        /// spaceFactor by 0.1 + 0.15/level and down grows it by the same amount; at level 3, up
        /// gives 1 - 0.1 - 0.05 = 0.85. The step counter is not reset here.
        /// </summary>
        public void pieceMovedVert(bool up)
        {
            movingVert = true;
            moveUp = up;
            if (moveUp)
            {
                spaceFactor = spaceFactor - .1 - (.15 / this.level);
            }
            else
            {
                spaceFactor = spaceFactor + .1 + (.15 / this.level);
            }
        }

        public int getPieceWidth()
        {
            return origPieceWidth + (level * 4) - 4;
        }

        public void changeLevel(int level)
        {
            this.level = level;
        }

        /// <summary>
        /// Places the piece on a circle of radius spaceFactor * spaceFromOrigin * level around
        /// (originX, originY), at the location's angle plus angleFactor. It then subtracts half the
        /// scaled size so the rectangle is centred on that point. The size is the piece size minus
        /// squareDif, divided by sizeFactor in integer division, and the result is also stored in
        /// rectangle.
        /// </summary>
        public Rectangle getRect(int spaceFromOrigin, int originX, int originY,int sizeFactor, int squareDif)
        {
            double x = this.spaceFactor * spaceFromOrigin * this.level * Math.Cos(this.getAngle() + this.angleFactor) + originX - this.getUpperLeftX(sizeFactor);
            double y = this.spaceFactor * spaceFromOrigin * this.level * Math.Sin(this.getAngle() + this.angleFactor) + originY - this.getUpperLeftY(sizeFactor);
            rectangle = new Rectangle((int)x, (int)y, (this.getPieceWidth() - squareDif) / sizeFactor, (this.getPieceHeight() - squareDif) / sizeFactor);
            return rectangle;
        }

        /// <summary>
        /// Uses the resting position only, with no animation offsets, and grows the rectangle by 8
        /// px each way while shifting it 4 px up and left, so it surrounds the piece as an outline.
        /// </summary>
        public Rectangle getHighRect(int spaceFromOrigin, int originX, int originY, int sizeFactor, int squareDif)
        {
            double x = spaceFromOrigin * this.level * Math.Cos(this.getAngle()) + originX - this.getUpperLeftX(sizeFactor) - 4;
            double y = spaceFromOrigin * this.level * Math.Sin(this.getAngle()) + originY - this.getUpperLeftY(sizeFactor) - 4;
            rectangle = new Rectangle((int)x, (int)y, (this.getPieceWidth() - squareDif) / sizeFactor + 8, (this.getPieceHeight() - squareDif) / sizeFactor + 8);
            return rectangle;
        }



        public int getRadius(int spaceFromOrigin)
        {
            return spaceFromOrigin * level;
        }


        /// <summary>
        /// Half the scaled width, using integer division twice: level 7 with sizeFactor 2 gives 40
        /// / 2 / 2 = 10.
        /// </summary>
        public int getUpperLeftX(int sizeFactor)
        {
            return this.getPieceWidth() / sizeFactor / 2;
        }

        public int getUpperLeftY(int sizeFactor)
        {
            return this.getPieceHeight() / sizeFactor / 2;
        }

        /// <summary>
        /// Steps the location forward, wrapping 12 to 1; getRight returns the same value without
        /// changing the location.
        /// </summary>
        public void incrementPosition()
        {
            if (location == 12)
            {
                location = 1;
            }
            else
            {
                location = location + 1;
            }
        }

        public int getRight()
        {
            if (location == 12)
            {
                return 1;
            }
            else
            {
                return location + 1;
            }
        }

        public int getLeft()
        {
            if (location == 1)
                return 12;
            else
                return location - 1;
        }


        /// <summary>
        /// Steps the location back, wrapping 1 to 12; getLeft gives the same value without changing
        /// it.
        /// </summary>
        public void subtractPosition()
        {
            if (location == 1)
            {
                location = 12;
            }
            else
            {
                location = location - 1;
            }
        }

        /// <summary>
        /// Maps locations 1..12 to radians in 30° steps, with location 3 at 0. Since getRect adds
        /// the sine to originY and screen y points down, location 12 (270°) is at the top, 3 at the
        /// right, 6 at the bottom and 9 at the left, like a clock face. Any other location yields
        /// 1000.
        /// </summary>
        public double getAngle()
        {
            switch (location)
            {
                case 1:
                    return 5.23598776; //300
                case 2:
                    return 5.75958653; //330
                case 3:
                    return 0; //0
                case 4:
                    return 0.523598776; //30
                case 5:
                    return 1.04719755; //60
                case 6:
                    return 1.57079633; //90
                case 7:
                    return 2.0943951; //120
                case 8:
                    return 2.61799388; //150
                case 9:
                    return 3.14159265; //180
                case 10:
                    return 3.66519143; //210
                case 11:
                    return 4.1887902; //240
                case 12:
                    return 4.71238898; //270
            }
            return 1000;
        }

    }
}

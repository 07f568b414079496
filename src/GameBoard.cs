/*
 * Holds a board of seven concentric rings of twelve colored squares each, shuffles them, and
 * tracks a two-square selection that the player moves, reorients and swaps. Both constructors
 * build the same color pool and draw from it by index. resetBoard records each drawn index in
 * randomSaved, so GameBoard(int[]) given that array rebuilds an identical layout. Ring levels and
 * square positions are 1-based, so the rings array is indexed with level - 1, with level - 2 for
 * the ring inside and level for the ring outside. Selection moves unselect the old pair, fetch the
 * new squares from their rings and select them, and swaps also start the squares' move animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Orbit
{
    class GameBoard
    {
        public const int numOfRings = 7;
        public const int numOfSquaresPerRing = 12;
        /// <summary>
        /// Must equal numOfRings * numOfSquaresPerRing (7 * 12 = 84); it sizes randomSaved, which
        /// gets one entry per square.
        /// </summary>
        public const int numberOfSquares = 84;
        /// <summary>
        /// Index 0 is the innermost ring (level 1) and index 6 the outermost (level 7).
        /// </summary>
        public Ring[] rings;
        public int switchesMade;
        /// <summary>
        /// The two highlighted squares: in Horizontal mode they are neighbours in one ring, and in
        /// Vertical mode they share a location in adjacent rings.
        /// </summary>
        public Square selected1;
        public Square selected2;
        /// <summary>
        /// 1-based levels of the rings holding selected1 and selected2; moves, swaps and rotation
        /// look rings up through them, so they must stay in step with the squares.
        /// </summary>
        public int selectedRing1;
        public int selectedRing2;
        public SelectType currentType;
        public enum SelectType
        {
            Horizontal,
            Vertical,
        };
        public Random rand;
        /// <summary>
        /// One draw index per square, in ring-then-position order.
        /// </summary>
        public int[] randomSaved;
        /// <summary>
        /// Set by linesMatched when the count of completed lines differs from previousLinesMatched,
        /// the count it compares against.
        /// </summary>
        public bool linesCompletedChanged;
        public int previousLinesMatched;
        
        

        public GameBoard()
        {
            resetBoard();
        }

        /// <summary>
        /// Rebuilds a board from a saved draw sequence such as getRandomSaved returns. Each
        /// random[k] indexes the pool as it stands after k removals, so it must lie between 0 and
        /// 83 - k, and the array needs at least 84 entries.
        /// </summary>
        public GameBoard(int[] random)
        {
            switchesMade = 0;
            randomSaved = random;
            currentType = SelectType.Horizontal;
            List<Square> allSquares = new List<Square>();
            List<Square[]> allRings = new List<Square[]>();
            //initalize board
            for (int i = 0; i < numOfRings; i++)
            {
                allRings.Add(new Square[numOfSquaresPerRing]);
            }
            // Square.colors has 12 entries, so this makes 84 squares with each color seven times;
            // i % numOfSquaresPerRing lines up with the color count only because both are 12.
            for (int i = 0; i < (Square.colors.Length * numOfRings);i++)
            {
                allSquares.Add(new Square(Square.colors[i%numOfSquaresPerRing]));
            }
            int counter = 0;
            for(int i = 0; i < allRings.Count; i++)
            {
                for(int j = 0; j < numOfSquaresPerRing; j++)
                {
                    // Draw without replacement: the chosen square is placed and given its 1-based
                    // location and level, then removed so later indices refer to the shrunken
                    // pool.
                    allRings[i][j] = allSquares[random[counter]];
                    allRings[i][j].changeLocation(j + 1);
                    allRings[i][j].changeLevel(i + 1);
                    allSquares.RemoveAt(random[counter]);
                    counter++;
                }
            }
            // The starting selection is the adjacent pair at positions 12 and 1 of the outermost
            // ring, a horizontal pair that wraps around the ring's end.
            allRings[6][11].select();
            allRings[6][0].select();
            selected1 = allRings[6][11];
            selected2 = allRings[6][0];
            // numOfRings is the outermost level, matching the [6] index above.
            selectedRing1 = numOfRings;
            selectedRing2 = numOfRings;
            rings = new Ring[numOfRings];
            for (int i = 0; i < numOfRings; i++)
            {
                rings[i] = new Ring(i + 1, allRings[i]);
            }
            linesCompletedChanged = false;
            // previousLinesMatched is still 0 here, so if any line is already complete,
            // linesMatched sets linesCompletedChanged back to true before the new count is stored.
            previousLinesMatched = linesMatched();
        }

        /// <summary>
        /// Builds a fresh random layout the same way as GameBoard(int[]), but draws each index from
        /// rand and stores it in randomSaved at the same position, so the saved array replays this
        /// exact layout.
        /// </summary>
        public void resetBoard()
        {
            switchesMade = 0;
            randomSaved = new int[numberOfSquares];
            currentType = SelectType.Horizontal;
            List<Square> allSquares = new List<Square>();
            List<Square[]> allRings = new List<Square[]>();
            //initalize board
            for (int i = 0; i < numOfRings; i++)
            {
                allRings.Add(new Square[numOfSquaresPerRing]);
            }
            for (int i = 0; i < (Square.colors.Length * numOfRings); i++)
            {
                allSquares.Add(new Square(Square.colors[i % numOfSquaresPerRing]));
            }
            rand = new Random();
            int counter = 0;
            for (int i = 0; i < allRings.Count; i++)
            {
                for (int j = 0; j < numOfSquaresPerRing; j++)
                {
                    // The upper bound is exclusive and the pool shrinks by one per draw, so the
                    // k-th draw lies in 0..83-k and always names an existing square.
                    int ran = rand.Next(0, allSquares.Count);
                    randomSaved[counter] = ran; 
                    allRings[i][j] = allSquares[ran];
                    allRings[i][j].changeLocation(j + 1);
                    allRings[i][j].changeLevel(i + 1);
                    allSquares.RemoveAt(ran);
                    counter++;
                }
            }
            allRings[6][11].select();
            allRings[6][0].select();
            selected1 = allRings[6][11];
            selected2 = allRings[6][0];
            selectedRing1 = numOfRings;
            selectedRing2 = numOfRings;
            rings = new Ring[numOfRings];
            for (int i = 0; i < numOfRings; i++)
            {
                rings[i] = new Ring(i + 1, allRings[i]);
            }

        }

        /// <summary>
        /// ringLevel is 1-based; both positions are passed to the ring unchanged.
        /// </summary>
        public void swapSquaresInRing(int ringLevel, int position1, int position2)
        {
            rings[ringLevel - 1].swapSquares(position1, position2);
        }

        public int[] getRandomSaved()
        {
            return randomSaved;
        }

        /// <summary>
        /// Returns the outermost ring, level 7.
        /// </summary>
        public Ring getBiggestRing()
        {
            return rings[numOfRings - 1];
        }




        /// <summary>
        /// Counts the positions 1..12 where all seven rings hold the same color, by checking the
        /// six adjacent ring pairs at each position. Example: if rings 1 to 6 are red at position 4
        /// but ring 7 is blue, lineCount ends at 5, not 6, so that position is not counted. As a
        /// side effect it stores a changed count in previousLinesMatched and sets
        /// linesCompletedChanged; it does not clear that flag.
        /// </summary>
        public int linesMatched()
        {
            int counter = 0;
            for (int i = 1; i <= numOfSquaresPerRing; i++)
            {
                int lineCount = 0;
                for (int j = 0; j < numOfRings - 1; j++)
                {
                    if (rings[j].getSquare(i).getColor() == rings[j + 1].getSquare(i).getColor())
                    {
                        lineCount++;
                    }

                }
                if (lineCount == numOfRings - 1)
                {
                    counter++;
                   
                }
            }

            if (counter != previousLinesMatched)
            {
                linesCompletedChanged = true;
                previousLinesMatched = counter;
            }
            

            return counter;
               
        }

        /// <summary>
        /// Moves both selected squares one position right (location + 1, with 12 wrapping to 1)
        /// within their own rings. The ring numbers do not change, so selectedRing1 and
        /// selectedRing2 are left alone.
        /// </summary>
        public void moveClockwise()
        {
            selected1.unselect();
            selected2.unselect();
            this.selected1 = rings[this.selectedRing1 - 1].getSquare(selected1.getRight());
            this.selected2 = rings[this.selectedRing2 - 1].getSquare(selected2.getRight());
            selected2.select();
            selected1.select();
        }

        /// <summary>
        /// Mirror of moveClockwise using getLeft, where 1 wraps to 12.
        /// </summary>
        public void moveCounter()
        {
            selected1.unselect();
            selected2.unselect();
            this.selected1 = rings[this.selectedRing1 - 1].getSquare(selected1.getLeft());
            this.selected2 = rings[this.selectedRing2 - 1].getSquare(selected2.getLeft());
            
            selected2.select();
            selected1.select();
        }

        /// <summary>
        /// Steps both squares one ring inward at the same locations. Nothing happens if either
        /// square is already on level 1, so the pair is never split. The ring fields are then
        /// refreshed from the new squares.
        /// </summary>
        public void moveInward()
        {
            if (selected1.getLevel() != 1 && selected2.getLevel() != 1)
            {
                selected1.unselect();
                selected2.unselect();
                selected1 = rings[selected1.getLevel() - 2].getSquare(selected1.getLocation());
                selected2 = rings[selected2.getLevel() - 2].getSquare(selected2.getLocation());
                selected1.select();
                selected2.select();
                selectedRing1 = selected1.getLevel();
                selectedRing2 = selected2.getLevel();
            }

        }

        /// <summary>
        /// Toggles between a side-by-side pair in one ring and an inner/outer pair at one location;
        /// selected1 stays put unless the pair sits on the innermost ring.
        /// </summary>
        public void switchSelectType()
        {
            
            if(currentType == SelectType.Horizontal)
                switchFromH2V();
            else
                switchFromV2H();
            


        }

        private void switchFromV2H()
        {
            // selected2 becomes the right-hand neighbour of selected1 in selected1's ring and
            // takes its ring number.
            this.selected2.unselect();
            this.selected2 = rings[this.selectedRing1 - 1].getSquare(selected1.getRight());
            this.selected2.select();
            this.selectedRing2 = this.selectedRing1;

            currentType = SelectType.Horizontal;
        }

        private void switchFromH2V()
        {
            // Normally selected2 moves to the ring just inside selected1, at selected1's location.
            // Level 1 has no inner ring, so selected1 instead moves out to level 2 at selected2's
            // location. Example: a pair at positions 3 and 4 on level 1 becomes selected1 at level
            // 2, position 4, outside selected2.
            if (this.selectedRing1 != 1)
            {
                this.selected2.unselect();
                this.selected2 = rings[this.selected1.getLevel() - 2].getSquare(selected1.getLocation());
                this.selected2.select();
                this.selectedRing2 = this.selected1.getLevel() - 1;
            }
            else
            {
                this.selected1.unselect();
                this.selected1 = rings[this.selected1.getLevel()].getSquare(selected2.getLocation());
                this.selected1.select();
                this.selectedRing1 = this.selected2.getLevel() + 1;
            }
            currentType = SelectType.Vertical;

        }

        /// <summary>
        /// Exchanges the two selected squares: selected2 goes into selected1's ring at selected1's
        /// location, and selected1 goes into selected2's ring at selected2's old location. The
        /// selection follows the moved squares, so the ring numbers are swapped afterwards, and
        /// each square then gets a move animation in the direction it travelled. switchesMade grows
        /// by one per call.
        /// </summary>
        public void swapSquares()
        {
            switchesMade++;
            // Read before the first addSquare call, so the second placement uses the location
            // selected2 had before it was moved.
            int savedSelect2 = this.selected2.getLocation();
            rings[this.selectedRing1 - 1].addSquare(this.selected1.getLocation(), this.selected2);
            rings[this.selectedRing2 - 1].addSquare(savedSelect2, this.selected1);

            int savedRing1 = this.selectedRing1;
            this.selectedRing1 = this.selectedRing2;
            this.selectedRing2 = savedRing1;

            // Same ring means a horizontal swap. The first branch runs when selected1 sits at the
            // higher location of the adjacent pair, with 1 counting as just after 12. Example:
            // locations 5 and 4, or 1 and 12, take the first branch; 12 and 1, or 4 and 5, take
            // the else branch.
            if (selectedRing1 == selectedRing2)
            {
                if ((selected1.getLocation() > selected2.getLocation() || (selected1.getLocation() == 1 && selected2.getLocation() == GameBoard.numOfSquaresPerRing))
                    && (!(this.selected1.getLocation() == GameBoard.numOfSquaresPerRing && this.selected2.getLocation() == 1)))
                {
                    rings[selectedRing1 - 1].getSquare(selected1.getLocation()).pieceMovedHor(true);
                    rings[selectedRing2 - 1].getSquare(selected2.getLocation()).pieceMovedHor(false);
                }
                else
                {
                    rings[selectedRing1 - 1].getSquare(selected1.getLocation()).pieceMovedHor(false);
                    rings[selectedRing2 - 1].getSquare(selected2.getLocation()).pieceMovedHor(true);
                }
            }
            else
            {
                // Different rings: the square now in the outer ring (higher level) gets
                // pieceMovedVert(true) and the inner one gets false.
                if (selectedRing1 > selectedRing2)
                {
                    rings[selectedRing1 - 1].getSquare(selected1.getLocation()).pieceMovedVert(true);
                    rings[selectedRing2 - 1].getSquare(selected2.getLocation()).pieceMovedVert(false);
                }
                else
                {
                    rings[selectedRing1 - 1].getSquare(selected1.getLocation()).pieceMovedVert(false);
                    rings[selectedRing2 - 1].getSquare(selected2.getLocation()).pieceMovedVert(true);
                }

            }

        }

        /// <summary>
        /// Mirror of moveInward: rings[level] is the ring one level out, and the move is refused if
        /// either square is on the outermost level 7.
        /// </summary>
        public void moveOutward()
        {
            if (selected1.getLevel() != (numOfRings) && selected2.getLevel() != (numOfRings))
            {
                selected1.unselect();
                selected2.unselect();
                selected1 = rings[selected1.getLevel()].getSquare(selected1.getLocation());
                selected2 = rings[selected2.getLevel()].getSquare(selected2.getLocation());
                selected1.select();
                selected2.select();
                selectedRing1 = selected1.getLevel();
                selectedRing2 = selected2.getLevel();
            }


        }

        /// <summary>
        /// Picks the new selection first, one location lower when clockwise and one higher
        /// otherwise, on the same ring numbers. It then rotates every ring and starts a horizontal
        /// animation in the matching direction on all 84 squares. The new selected squares are
        /// fetched before rotateRings runs, so they are looked up by the positions as they stood
        /// before rotation.
        /// </summary>
        public void rotateBoard(bool clockwise)
        {
            int saveSelect1 = selected1.getLocation();
            int saveSelect2 = selected2.getLocation();
            if (clockwise)
            {
                selected1.unselect();
                selected2.unselect();
                selected1 = rings[selectedRing1 - 1].getSquare(saveSelect1 - 1);
                selected2 = rings[selectedRing2 - 1].getSquare(saveSelect2 - 1);
                selected1.select();
                selected2.select();
            }
            else
            {
                selected1.unselect();
                selected2.unselect();
                selected1 = rings[selectedRing1 - 1].getSquare(saveSelect1 + 1);
                selected2 = rings[selectedRing2 - 1].getSquare(saveSelect2 + 1);
                selected1.select();
                selected2.select();
            }
            for (int i = 0; i < numOfRings; i++)
            {
                rings[i].rotateRings(clockwise);
            }
            for (int i = 0; i < numOfRings; i++)
            {
                for (int j = 1; j <= numOfSquaresPerRing; j++)
                {
                    rings[i].getSquare(j).pieceMovedHor(clockwise);
                }
            }

        }

        /// <summary>
        /// The board is complete when all 12 positions form full lines; the call also goes through
        /// linesMatched's flag update.
        /// </summary>
        public bool boardCompleted()
        {
            return linesMatched() >= numOfSquaresPerRing;
        }

        /// <summary>
        /// Searches linearly by each ring's own reported level rather than by array index, and
        /// returns null when no ring has that level.
        /// </summary>
        public Ring getRing(int level)
        {
            for (int i = 0; i < rings.Count(); i++)
            {
                if (rings[i].getLevel() == level)
                {
                    return rings[i];
                }
            }
            return null;
        }

    }
}

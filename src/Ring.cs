using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

 namespace Orbit
{
    /*Class is the ring class, containing the data about the squares in each ring and how to manipulate the squares to 
     *create an effect of rotating each ring.
    */
    class Ring
    {
        private Square[] squares;             //Array of squares in a single ring of the board.
        private int level;                    //The level of the ring in relation to the entire board. Level 0 is the outermost ring.

        /*The static collection of the squares indexed 1-12. These are the index positions of the squares in the ring.
         */
        public static int[] position = {1,2,3,4,5,6,7,8,9,10,11,12}; 


        /*Constructor. Creates a new ring of squares and what level it should be.
         */
        public Ring(int level, Square[] squares)
        {
            this.squares = squares;
            this.level = level;
        }

        /*Method takes an square and inserts it into the ring in a specified position.
         */
         public void addSquare(int position, Square square)
         {
             squares[position - 1] = square;
             squares[position - 1].changeLevel(level);
             squares[position - 1].changeLocation(position);
         }


         /*Method returns a square in a given position within the ring.
          */
         public Square getSquare(int position)
         {
             /*Note that the position parameter is given in standard position (1-12). The square array is zero based so some extra accounting
              * must be preformed to ensure the desired square is returned.
              */ 
             if (position == 0)
             {
                 // Position 0 wraps to the last square, so a caller can step one place before
                 // position 1 without going out of range.
                 return squares[11];
             }

             else if (position == 13)
             {
                 // Position 13 wraps to the first square, so a caller can step one place past
                 // position 12; other values outside 0 to 13 throw.
                 return squares[0];
             }

             else{
            // Positions 1 to 12 map to array indices 0 to 11.
            return squares[position-1];
             }
         }


         /*Method returns the current level of the ring.
          */
         public int getLevel()
         {
             return level;
         }

         /*Method changes the level of the ring in relation to the other rings on the GameBoard.
          */
         public void changeLevel(int level)
         {
             this.level = level;
         }


         /*Method takes two positions within the ring that are horizontally or vertically adjacent to each other and swaps those squares.
          * This method does not concern its self with the association of the ring itself. To preform that kind of manipulation, the
          * method will have to signal a neighboring ring to make the change occur from there.
          */ 
         public void swapSquares(int position1, int position2)
         {
             //Only swap positions within this ring if they are horizontally or vertically adjacent to each other. Ensures the level association remains the same.
             if (!(Math.Abs(position1 - position2) > 1 && !(position1 == 1 && position2 == 12) && !(position2 == 1 && position1 == 12)))
             {
                 // Non-adjacent pairs fall through without any change. Adjacent means a difference
                 // of 1, or the wrap pair 1 and 12 in either order.
                 Square temp = squares[position1 - 1];
                 squares[position1 - 1] = squares[position2 - 1];
                 squares[position2 - 1] = temp;

                 //Update the squares relation to the positions. 
                 squares[position1 - 1].changeLocation(position1);
                 // After the exchange each square tells its new position, so each square's
                 // location matches its array index again.
                 squares[position2 - 1].changeLocation(position2);
                 
             }
             
         }

         /*Method is used to rotate the ring of squares in a clockwise or counter-clockwise manner.
          * Note that all the updates to the positions of each square are handled by this method to preserve
          * the implicit association of the square being stored in a certain array index representing its position in the ring.
          * See the GameBoard class for position diagrams.
          */
         public void rotateRings(Boolean clockwise)
         {
             // Each square's stored position is updated in step with the array shift, so index and
             // position never drift apart.
             Square cycle;
             if (clockwise)
             {
                 // The last square is held aside before the loop overwrites index 11.
                 cycle = squares[11];

                 //Update the square's position.
                 cycle.incrementPosition();
                 
                 //The process works because fundamentally only the last element of the array (Square) wraps around to the start.
                 //Everything else keeps its position, but updating the squares with their respective neighbors.
                 for (int x = squares.Length-2; x >= 0; x--)
                 {
                     // The loop runs from high to low so each square moves up one slot before the
                     // slot below is copied over it. For example, index 10 moves to 11, then 9
                     // moves to 10.
                     squares[x].incrementPosition();
                     squares[x + 1] = squares[x];
                 }
                 // The saved square from index 11 wraps around to index 0.
                 squares[0] = cycle;
             }


             else{    
             // The first square is held aside before the loop overwrites index 0.
             cycle = squares[0];

             //Update the square's position.
             cycle.subtractPosition();
             
             //The process works because fundamentally only the first element of the array (Square) wraps around to the end.
             //Everything else keeps its position, but updating the squares with their respective neighbors.
             for (int x = 1; x < squares.Length; x++)
             {
                 // The loop runs from low to high so each square moves down one slot before the
                 // slot above is copied over it.
                 squares[x].subtractPosition();
                 squares[x - 1] = squares[x];
             }

             // The saved square from index 0 wraps around to index 11; this assumes the ring holds
             // exactly 12 squares.
             squares[11] = cycle;
             }
         }

    }
}

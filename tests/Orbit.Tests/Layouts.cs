namespace Orbit.Tests
{
    static class Layouts
    {
        /// <summary>Index 0 from the pool every time: ring after ring of the colours in order.</summary>
        public static int[] solved()
        {
            return new int[GameBoard.numberOfSquares];
        }

        /// <summary>
        /// The solved board with the outer ring's squares at locations 12 and 1 exchanged: ten
        /// lines, and the starting selection is that pair, so one swap completes the board.
        /// </summary>
        public static int[] oneSwapFromSolved()
        {
            int[] layout = solved();
            layout[72] = 11;
            for (int i = 73; i < 83; i++)
                layout[i] = 1;
            return layout;
        }
    }
}

/*
 * Unit tests for the board rules, the menu entries and the server list, run against the game's
 * types without starting the game. Board tests build boards from the int layouts in Layouts, or
 * from a random board's saved layout, and compare them square by square through colours.
 * Selection, swap and rotate tests start from the solved layout, where the first selection is the
 * horizontal pair at locations 12 and 1 of the outer ring 7. Ring and square tests check
 * wrap-around at locations 0, 12 and 13, and check the slide animation values stepped frame by
 * frame.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Orbit.Tests
{
    public class GameBoardTests
    {
        /// <summary>
        /// Reads ring 1 to numOfRings and, inside each, locations 1 to numOfSquaresPerRing, so two
        /// boards give equal arrays only when every slot holds the same colour.
        /// </summary>
        static Color[] colours(GameBoard board)
        {
            return Enumerable.Range(1, GameBoard.numOfRings)
                .SelectMany(ring => Enumerable.Range(1, GameBoard.numOfSquaresPerRing).Select(location => board.getRing(ring).getSquare(location).getColor()))
                .ToArray();
        }

        [Fact]
        public void savedLayoutRebuildsTheSameBoard()
        {
            GameBoard random = new GameBoard();
            // A board built from another board's saved layout must give the same colours and save
            // the same layout back.
            GameBoard rebuilt = new GameBoard(random.getRandomSaved());
            Assert.Equal(colours(random), colours(rebuilt));
            Assert.Equal(random.getRandomSaved(), rebuilt.getRandomSaved());
            // The random board is expected to hold exactly seven red squares.
            Assert.Equal(7, colours(random).Count(c => c == Color.Red));
        }

        [Fact]
        public void linesCountOnlyWhenAllSevenRingsMatchAndFlagChanges()
        {
            // The layout comment says this board is one swap short, and the selection starts on
            // that pair, so no move is needed before swapSquares.
            GameBoard board = new GameBoard(Layouts.oneSwapFromSolved());
            Assert.Equal(10, board.linesMatched());
            // Clearing the flag first means the later True can only come from the swap, and the
            // False right after boardCompleted shows that a check alone does not set it.
            board.linesCompletedChanged = false;
            Assert.False(board.boardCompleted());
            Assert.False(board.linesCompletedChanged);
            board.swapSquares();
            Assert.True(board.boardCompleted());
            Assert.True(board.linesCompletedChanged);
            Assert.Equal(1, board.switchesMade);
        }

        [Fact]
        public void swapMovesBothSquaresAndKeepsTheSelectionOnThem()
        {
            GameBoard board = new GameBoard(Layouts.solved());
            // Switching to vertical from the starting pair keeps selected1 on ring 7 and pairs it
            // with the square inward on ring 6.
            board.switchSelectType();
            Square outer = board.selected1, inner = board.selected2;
            Assert.Equal(6, inner.getLevel());
            board.swapSquares();
            // The Square objects themselves move between rings, so the outer square now sits on
            // ring 6 at location 12.
            Assert.Same(outer, board.getRing(6).getSquare(12));
            Assert.Same(inner, board.getRing(7).getSquare(12));
            // The selected rings swap with the squares, so the selection follows the same two
            // objects.
            Assert.Equal(6, board.selectedRing1);
            Assert.Equal(7, board.selectedRing2);
        }

        [Fact]
        public void selectionStopsAtTheInnerAndOuterRingsAndWraps()
        {
            GameBoard board = new GameBoard(Layouts.solved());
            // The selection starts on ring 7, so moving outward leaves it there.
            board.moveOutward();
            Assert.Equal(7, board.selected1.getLevel());
            // Six steps reach ring 1, and the two extra steps check that it stops there.
            for (int i = 0; i < 8; i++)
                board.moveInward();
            Assert.Equal(1, board.selected1.getLevel());
            Assert.Equal(1, board.selectedRing2);
            // Clockwise moves the pair from locations 12 and 1 to 1 and 2.
            board.moveClockwise();
            Assert.Equal(new[] { 1, 2 }, new[] { board.selected1.getLocation(), board.selected2.getLocation() });
            // Two counter steps trace 1,2 to 12,1 to 11,12, crossing the wrap.
            board.moveCounter();
            board.moveCounter();
            Assert.Equal(new[] { 11, 12 }, new[] { board.selected1.getLocation(), board.selected2.getLocation() });
            // Only two squares of ring 1 stay selected, so each move clears the squares it leaves.
            Assert.Equal(2, board.getRing(1).selectedCount());
        }

        [Fact]
        public void switchingToVerticalOnTheInnerRingReachesOutward()
        {
            GameBoard board = new GameBoard(Layouts.solved());
            // Six inward steps bring the starting selection from ring 7 to ring 1.
            for (int i = 0; i < 6; i++)
                board.moveInward();
            // There is no ring inside ring 1, so the vertical pair takes ring 2 as selected1 and
            // keeps ring 1 as selected2.
            board.switchSelectType();
            Assert.Equal(GameBoard.SelectType.Vertical, board.currentType);
            Assert.Equal(new[] { 2, 1 }, new[] { board.selected1.getLevel(), board.selected2.getLevel() });
            Assert.Equal(board.selected1.getLocation(), board.selected2.getLocation());
            // Switching back builds the horizontal pair on selected1's ring (ring 2), with
            // selected2 at selected1's right neighbour.
            board.switchSelectType();
            Assert.Equal(GameBoard.SelectType.Horizontal, board.currentType);
            Assert.Equal(board.selected1.getLevel(), board.selected2.getLevel());
            Assert.Equal(board.selected1.getRight(), board.selected2.getLocation());
            Assert.Equal(2, board.getRing(2).selectedCount());
        }

        [Fact]
        public void turningTheBoardTurnsEveryRingAndTheSelection()
        {
            GameBoard board = new GameBoard(Layouts.solved());
            Square selected = board.selected1;
            // Rotating true moves every square one location on, so the selected square at 12 moves
            // to 1 and becomes selected2, and selected1 is the square now at 12.
            board.rotateBoard(true);
            Assert.Equal(1, selected.getLocation());
            Assert.Same(selected, board.selected2);
            Assert.Same(board.selected1, board.getRing(7).getSquare(12));
            // The solved board has twelve lines, and a turn of every ring together keeps them all.
            Assert.Equal(12, board.linesMatched());
            Assert.Equal(Color.Turquoise, board.getRing(1).getSquare(1).getColor());
            // Turning back restores the solved colours everywhere.
            board.rotateBoard(false);
            Assert.Equal(colours(new GameBoard(Layouts.solved())), colours(board));
        }
    }

    /// <summary>
    /// Extension used by the tests to prove that moving the selection leaves no old square
    /// selected. It counts over locations 1 to numOfSquaresPerRing.
    /// </summary>
    static class RingSelection
    {
        /// <summary>How many squares of the ring are selected.</summary>
        public static int selectedCount(this Ring ring)
        {
            return Enumerable.Range(1, GameBoard.numOfSquaresPerRing).Count(location => ring.getSquare(location).isSelected());
        }
    }

    public class RingTests
    {
        /// <summary>
        /// Each test gets ring 3 of a fresh solved board, so swaps and turns in one test do not
        /// carry into another.
        /// </summary>
        static Ring ring()
        {
            return new GameBoard(Layouts.solved()).getRing(3);
        }

        [Fact]
        public void positionsZeroAndThirteenWrap()
        {
            Ring r = ring();
            // Location 0 maps to square 12 and 13 maps to square 1, one step past each end.
            Assert.Same(r.getSquare(12), r.getSquare(0));
            Assert.Same(r.getSquare(1), r.getSquare(13));
        }

        [Fact]
        public void swapsOnlyNeighboursIncludingTwelveAndOne()
        {
            Ring r = ring();
            Square one = r.getSquare(1), five = r.getSquare(5), twelve = r.getSquare(12);
            // Locations 1 and 5 are not neighbours, so nothing moves.
            r.swapSquares(1, 5);
            Assert.Same(one, r.getSquare(1));
            // 12 and 1 count as neighbours across the wrap; both squares move and take their new
            // location numbers.
            r.swapSquares(12, 1);
            Assert.Same(twelve, r.getSquare(1));
            Assert.Equal(1, twelve.getLocation());
            Assert.Equal(12, one.getLocation());
            // Neighbours swap in either order, here the higher location given first.
            r.swapSquares(5, 4);
            Assert.Same(five, r.getSquare(4));
        }

        [Fact]
        public void rotatingKeepsEachSquaresLocationOnItsSlot()
        {
            Ring r = ring();
            // Two turns one way and one back leave a net turn of one step.
            r.rotateRings(true);
            r.rotateRings(true);
            r.rotateRings(false);
            // After the turns, each square reports the location of the slot it now sits in.
            for (int location = 1; location <= 12; location++)
                Assert.Equal(location, r.getSquare(location).getLocation());
            Assert.Equal(Color.Turquoise, r.getSquare(1).getColor());
        }
    }

    public class SquareTests
    {
        [Fact]
        public void locationsWrapAroundTheRing()
        {
            Square square = new Square(Color.Red);
            // At location 12 the right neighbour wraps to 1, incrementing moves to 1, and from 1
            // the left neighbour wraps to 12.
            square.changeLocation(12);
            Assert.Equal(1, square.getRight());
            square.incrementPosition();
            Assert.Equal(1, square.getLocation());
            Assert.Equal(12, square.getLeft());
            square.subtractPosition();
            Assert.Equal(12, square.getLocation());
        }

        [Fact]
        public void slidesSettleOnTheSlotAfterTheirSteps()
        {
            Square square = new Square(Color.Red);
            // Level 7 is expected to give a piece height of 40.
            square.changeLevel(7);
            Assert.Equal(40, square.getPieceHeight());
            square.pieceMovedHor(true);
            square.pieceMovedVert(true);
            // Starting a slide lowers spaceFactor below 1 at once.
            Assert.True(square.spaceFactor < 1);
            // Thirty frames of 0.02 s give 0.6 s of updates, enough for both slides to finish and
            // settle at angle 0 and space 1.
            GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.02));
            for (int i = 0; i < 30; i++)
            {
                square.updateAngleFactor(frame);
                square.updateSpaceFactor(frame);
            }
            Assert.False(square.movingHor);
            Assert.Equal(0, square.angleFactor);
            Assert.False(square.movingVert);
            Assert.Equal(1, square.spaceFactor);
        }

        [Fact]
        public void aSlideBackWhileSlidingReversesWithoutANewSlot()
        {
            Square square = new Square(Color.Red);
            // Two slides the same way add up to twice maxMoves of steps left.
            square.pieceMovedHor(true);
            square.pieceMovedHor(true);
            Assert.Equal(2 * Square.maxMoves, square.movesLeft);
            // A slide back while still sliding cancels one slide's worth of steps instead of
            // starting a new one. The angle is left at minus pi/6, one twelfth of a turn or one
            // slot, and is compared to six decimal places.
            square.pieceMovedHor(false);
            Assert.Equal(Square.maxMoves, square.movesLeft);
            Assert.Equal(-System.Math.PI / 6, square.angleFactor, 6);
        }
    }

    public class MenuSelectionTests
    {
        [Fact]
        public void namesMapToOptionsAndUnknownNamesStayHowToPlay()
        {
            // The name must match the option exactly, so "createGame" in lower case leaves the
            // option at HowToPlay.
            Assert.Equal(MenuSelection.SelectedOption.CreateGame, new MenuSelection(Rectangle.Empty, "CreateGame").getOption());
            Assert.Equal(MenuSelection.SelectedOption.HowToPlay, new MenuSelection(Rectangle.Empty, "createGame").getOption());
        }

        [Fact]
        public void selectedRestartAndMainMenuAreBlueAndOthersOrange()
        {
            MenuSelection restart = new MenuSelection(Rectangle.Empty, "Restart");
            MenuSelection join = new MenuSelection(Rectangle.Empty, "JoinGame");
            // An unselected entry is white.
            Assert.Equal(Color.White, restart.getColor());
            restart.select();
            join.select();
            // Once selected, Restart turns blue and JoinGame turns orange; unselecting returns it
            // to white.
            Assert.Equal(Color.Blue, restart.getColor());
            Assert.Equal(Color.Orange, join.getColor());
            join.unselect();
            Assert.Equal(Color.White, join.getColor());
        }
    }

    public class ServerListTests
    {
        /// <summary>
        /// Sessions with no data are enough, since only their count matters to the list's indices.
        /// </summary>
        static AvailableNetworkSessionCollection sessions(int count)
        {
            return new AvailableNetworkSessionCollection(Enumerable.Range(0, count).Select(i => new AvailableNetworkSession()).ToList());
        }

        [Fact]
        public void theWindowOfTenScrollsWithTheSelection()
        {
            ServerList list = new ServerList(sessions(12));
            // Twelve sessions give a ten-row window from 0 to 9.
            Assert.Equal(9, list.bottomIndex);
            // Twelve increments stop at the last index, 11, and the window slides to 2 to 11.
            for (int i = 0; i < 12; i++)
                list.incrementIndex();
            Assert.Equal(new[] { 11, 2, 11 }, new[] { list.selectedIndex, list.topIndex, list.bottomIndex });
            // Eleven decrements return to 0 and the window to 0 to 9.
            for (int i = 0; i < 11; i++)
                list.decrementIndex();
            Assert.Equal(new[] { 0, 0, 9 }, new[] { list.selectedIndex, list.topIndex, list.bottomIndex });
        }

        [Fact]
        public void aShortOrEmptyListShowsWhatItHas()
        {
            ServerList shortList = new ServerList(sessions(3));
            // Three sessions give a window ending at 2, and increments stop at the last index.
            Assert.Equal(2, shortList.bottomIndex);
            shortList.incrementIndex();
            shortList.incrementIndex();
            shortList.incrementIndex();
            Assert.Equal(2, shortList.selectedIndex);
            ServerList empty = new ServerList(sessions(0));
            empty.incrementIndex();
            // With no sessions all three indices stay 0, even after an increment.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { empty.selectedIndex, empty.topIndex, empty.bottomIndex });
        }
    }
}

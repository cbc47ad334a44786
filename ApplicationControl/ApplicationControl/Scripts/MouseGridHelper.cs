/*
 * Maps mouse-grid states to command id strings and computes margins that place one cell of a
 * three-by-three grid inside a window. Cells are numbered 1 to 9 row by row from the top left, so
 * cell n sits in column (n-1)%3 and row (n-1)/3. Both margin methods take the cell width and
 * height along with a base margin; in GetGridMargin the base left and top mark cell 1.
 */
using System;
using ApplicationControl.Core.Scripts;
using FDScriptingContract.Interactions;

namespace ApplicationControl.Scripts
{
	/// <summary>
	/// Helper functions for MouseGrid
	/// </summary>
    public class MouseGridHelper
	{
		/// <summary>
		/// Only the three listed states map to a command id; any other value falls through to the
		/// ArgumentException.
		/// </summary>
		public static String GetCommandId(MouseGridState state)
		{
			if (state == MouseGridState.CLOSE)
				return "CLOSE_MOUSEGRID";
			if (state == MouseGridState.SHOW_RELATIVE_TO_SCREEN)
				return "SHOW_MOUSEGRID_RELATIVETOSCREEN";
			if (state == MouseGridState.SHOW_RELATIVE_TO_ACTIVE_WINDOW)
				return "SHOW_MOUSEGRID_RELATIVETOACTIVEWINDOW";

			throw new ArgumentException("Please specify valid mouse grid state. 0=Close, 1=Relative to screen, 2=Relative to active window.");
		}

		/// <summary>
		/// Accepts 0 through 9 inclusive and throws ArgumentOutOfRangeException for anything
		/// outside that.
		/// </summary>
		public static void ValidateGridNumber(int gridNumber)
		{
			if (gridNumber < 0 || gridNumber > 9)
			{
				throw new ArgumentOutOfRangeException("gridNumber", "Please specify valid grid number.");
			}
		}

		/// <summary>
		/// Adds whole cells to the passed margin's Left and Top to reach the chosen cell, then
		/// returns Right and Bottom as the space left between that cell and the window edges. Cell
		/// 1, and any number not in the switch, keeps the base Left and Top. Example: cell 6 with
		/// 100x80 cells, base left 10 and top 20, and a 400x300 window gives left 210, top 100,
		/// right 400-210-100=90 and bottom 300-100-80=120.
		/// </summary>
		public static CustomThickness GetGridMargin(int gridNumber, double gridWidth, double gridHeight, double windowWidth, double windowHeight, CustomThickness gridMargin)
		{
			switch (gridNumber)
			{
				case 2:
					gridMargin.Left = gridMargin.Left + gridWidth;
					break;
				case 3:
					gridMargin.Left = gridMargin.Left + (2 * gridWidth);
					break;
				case 4:
					gridMargin.Top = gridMargin.Top + gridHeight;
					break;
				case 5:
					gridMargin.Left = gridMargin.Left + gridWidth;
					gridMargin.Top = gridMargin.Top + gridHeight;
					break;
				case 6:
					gridMargin.Left = gridMargin.Left + (2 * gridWidth);
					gridMargin.Top = gridMargin.Top + gridHeight;
					break;
				case 7:
					gridMargin.Top = gridMargin.Top + (2 * gridHeight);
					break;
				case 8:
					gridMargin.Left = gridMargin.Left + gridWidth;
					gridMargin.Top = gridMargin.Top + (2 * gridHeight);
					break;
				case 9:
					gridMargin.Left = gridMargin.Left + (2 * gridWidth);
					gridMargin.Top = gridMargin.Top + (2 * gridHeight);
					break;
			}
			return new CustomThickness(gridMargin.Left, gridMargin.Top, windowWidth - gridMargin.Left - gridWidth, windowHeight - gridMargin.Top - gridHeight);
		}

		/// <summary>
		/// Shifts the given margin by one cell for each step away from centre cell 5. Left and
		/// right move in opposite directions, as do top and bottom, so the rectangle keeps its
		/// size. For cell 3 the left grows by gridWidth, the right shrinks by it, the top shrinks
		/// by gridHeight and the bottom grows by it. Cell 5 copies the margin unchanged, and
		/// numbers outside 1 to 9 leave an all-zero thickness.
		/// </summary>
		public static CustomThickness GetOuterGridMargin(int gridNumber, double gridWidth, double gridHeight, CustomThickness gridMargin)
		{
			CustomThickness outerGridMargin = new CustomThickness(0.0);
			switch (gridNumber)
			{
				case 1:
					outerGridMargin = new CustomThickness(gridMargin.Left - gridWidth, gridMargin.Top - gridHeight, gridMargin.Right + gridWidth, gridMargin.Bottom + gridHeight);
					break;
				case 2:
					outerGridMargin = new CustomThickness(gridMargin.Left, gridMargin.Top - gridHeight, gridMargin.Right, gridMargin.Bottom + gridHeight);
					break;
				case 3:
					outerGridMargin = new CustomThickness(gridMargin.Left + gridWidth, gridMargin.Top - gridHeight, gridMargin.Right - gridWidth, gridMargin.Bottom + gridHeight);
					break;
				case 4:
					outerGridMargin = new CustomThickness(gridMargin.Left - gridWidth, gridMargin.Top, gridMargin.Right + gridWidth, gridMargin.Bottom);
					break;
				case 5:
					outerGridMargin = new CustomThickness(gridMargin.Left, gridMargin.Top, gridMargin.Right, gridMargin.Bottom);
					break;
				case 6:
					outerGridMargin = new CustomThickness(gridMargin.Left + gridWidth, gridMargin.Top, gridMargin.Right - gridWidth, gridMargin.Bottom);
					break;
				case 7:
					outerGridMargin = new CustomThickness(gridMargin.Left - gridWidth, gridMargin.Top + gridHeight, gridMargin.Right + gridWidth, gridMargin.Bottom - gridHeight);
					break;
				case 8:
					outerGridMargin = new CustomThickness(gridMargin.Left, gridMargin.Top + gridHeight, gridMargin.Right, gridMargin.Bottom - gridHeight);
					break;
				case 9:
					outerGridMargin = new CustomThickness(gridMargin.Left + gridWidth, gridMargin.Top + gridHeight, gridMargin.Right - gridWidth, gridMargin.Bottom - gridHeight);
					break;
			}
			//outerGridMargin is updated to account for large unit clearly shadowing the entire screen
			if (gridWidth < 50 && gridHeight < 50)
			{
				// Applies only when both cell sides are under 50; for example, width 40 and height
				// 30 take 120 off left and right and 90 off top and bottom.
				return new CustomThickness(outerGridMargin.Left - (3 * gridWidth), outerGridMargin.Top - (3 * gridHeight), outerGridMargin.Right - (3 * gridWidth), outerGridMargin.Bottom - (3 * gridHeight));
			}
			return outerGridMargin;
		}
	}
}

/*
 * Adapts a CoreGraphics rectangle to the IFrame contract. The constructor copies each edge, size
 * and origin value into a read-only property. CGRect is a struct, so later changes to the caller's
 * rectangle do not affect the frame.
 */
using SelsaLia.Contracts.UI;
using CoreGraphics;

namespace SelsaLia.macOS.Lib.UI
{
	public class MacFrame : IFrame
	{
		public MacFrame(CGRect f)
		{
			Top = f.Top;
			Width = f.Width;
			Height = f.Height;
			Left = f.Left;
			Right = f.Right;
			Bottom = f.Bottom;
			X = f.X;
			Y = f.Y;
		}

		public double Top { get; private set; }

		public double Left { get; private set; }

		public double Width { get; private set; }

		public double Height { get; private set; }

		public double Right { get; private set; }

		public double Bottom { get; private set; }

		public double X { get; private set; }

		public double Y { get; private set; }
	}
}

/*
 * Models an axis-aligned rectangle as a top-left CoordinateViewModel plus integer width and
 * height, with a property notification for each. GetEdges derives left, right, top and bottom from
 * those values, with Y growing downward so that Bottom is Y plus Height. The center, distance,
 * overlap and edge-position helpers work from values computed fresh on each call.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
namespace KVM.GUI.ViewModel
{
    internal class RectangleViewModel : KvmViewModelBase
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom,
        }
        /// <summary>
        /// Absolute edge positions, filled by GetEdges from Coord, Width and Height.
        /// </summary>
        public struct Edges
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        private int _w;
        private int _h;
        private CoordinateViewModel _coord;

        /// <summary>
        /// view model name for UILocalization
        /// </summary>
        public override string VmName
        {
            get { return "Rectangle"; }
        }

        public CoordinateViewModel Coord
        {
            get
            {
                return _coord;
            }

            set
            {
                Set<CoordinateViewModel>(ref _coord, value, false, "Coord");
            }
        }

        /// <summary>
        /// Width and Height are not checked; a negative width gives a Right edge that lies left of
        /// Left.
        /// </summary>
        public int Width
        {
            get
            {
                return _w;
            }

            set
            {
                Set<int>(ref _w, value, false, "Width");
            }
        }

        public int Height
        {
            get
            {
                return _h;
            }
            set
            {
                Set<int>(ref _h, value, false, "Height");
            }
        }

        public RectangleViewModel(CoordinateViewModel coord, int width, int height)
        {
            Coord = coord;
            Width = width;
            Height = height;
        }
        public RectangleViewModel()
        {
            Coord = new CoordinateViewModel();
            Width = 0;
            Height = 0;
        }
        public RectangleViewModel(RectangleViewModel rect)
        {
            Coord = new CoordinateViewModel(rect.Coord);
            Width = rect.Width;
            Height = rect.Height;
        }

        public Edges GetEdges()
        {
            // Example: Coord (10, 20), Width 100 and Height 50 give Left 10, Right 110, Top 20 and
            // Bottom 70.
            Edges edges = new Edges();
            edges.Left = Coord.X;
            edges.Right = Coord.X + Width;
            edges.Bottom = Coord.Y + Height;
            edges.Top = Coord.Y;
            return edges;
        }

        public CoordinateViewModel GetCenter()
        {
            // Integer division truncates: Coord (10, 20), Width 5 and Height 3 give a center of
            // (12, 21).
            return new CoordinateViewModel((Coord.X+Width/2), (Coord.Y+Height/2));
        }

        public CoordinateViewModel GetCenterDistance(CoordinateViewModel coord)
        {
            // Measures from this rectangle's Coord, its top-left corner, not from GetCenter: Coord
            // (10, 20) against (4, 30) gives (6, 10).
            return new CoordinateViewModel(System.Math.Abs(Coord.X - coord.X),System.Math.Abs(Coord.Y - coord.Y));
        }

        public CoordinateViewModel GetEdgeDistance(RectangleViewModel rect)
        {
            Edges edge1 = GetEdges();
            Edges edge2 = rect.GetEdges();
            
            // Each axis passes four candidate gaps, the two opposite-edge and the two same-edge
            // differences, to KvmMath.Min. Example: this (0, 0, 100, 50) against (120, 10, 30, 30)
            // gives x candidates 150, 20, 120 and 50, and y candidates 40, 40, 10 and 10.
            int x = KVM.GUI.Utils.KvmMath.Min<int> (new List<int>() { System.Math.Abs(edge1.Left - edge2.Right), System.Math.Abs(edge1.Right - edge2.Left), System.Math.Abs(edge1.Left - edge2.Left) ,System.Math.Abs(edge1.Right - edge2.Right) });
            int y = KVM.GUI.Utils.KvmMath.Min<int>(new List<int>() { System.Math.Abs(edge1.Top - edge2.Bottom), System.Math.Abs(edge1.Bottom - edge2.Top), System.Math.Abs(edge1.Top - edge2.Top), System.Math.Abs(edge1.Bottom - edge2.Bottom) });
            return new CoordinateViewModel(x, y);
        }
        public bool VerticalOverlap(RectangleViewModel rect)
        {
            Edges rec1 = GetEdges();
            Edges rec2 = rect.GetEdges();
            // The Y ranges count as overlapping even when they only touch: Top 0 and Bottom 50
            // against a Top of 50 gives true.
            return rec1.Bottom >= rec2.Top && !(rec1.Top > rec2.Bottom);
        }

        public bool HorizontalOverlap(RectangleViewModel rect)
        {
            Edges rec1 = GetEdges();
            Edges rec2 = rect.GetEdges();
            // The same inclusive test on the X ranges: Left 0 and Right 100 against Left 100 and
            // Right 150 gives true.
            return rec1.Right >= rec2.Left && !(rec1.Left > rec2.Right);
        }
        public int GetEdgePos(Edge edge)
        {
            switch (edge)
            {
                case Edge.Left:
                    return GetEdges().Left;
                case Edge.Right:
                    return GetEdges().Right;
                case Edge.Top:
                    return GetEdges().Top;
                case Edge.Bottom:
                    return GetEdges().Bottom;
                default:
                    // Reached only for a value outside the four named edges, which gets 0.
                    return 0;
            }
        }
    }
}

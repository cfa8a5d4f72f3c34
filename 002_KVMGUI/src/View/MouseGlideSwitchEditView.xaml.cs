/*
 * Editor for laying out virtual monitor rectangles on a canvas by dragging and resizing them with
 * thumbs, plus the save and close handling for the dialog around it. Thumb_DragStarted and
 * Resize_DragStarted record the pointer position and a copy of the rectangle. Each delta then
 * recomputes the rectangle from that copy, so rounding does not build up. Moves snap edges to
 * nearby monitors unless Left Shift is held, and resizes keep the aspect ratio while Left Shift is
 * held. The canvas reference is set in Canvas_Loaded, and each drag handler does nothing until it
 * exists. RescaleCanvas adjusts a uniform zoom after loads and after each drag ends.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using KVM.GUI.ViewModel;
using System.Threading;
using KVM.GUI.Utils;

namespace KVM.GUI.View
{
    /// <summary>
    /// Interaction logic for MouseGlideSwitchEditView.xaml
    /// </summary>
    public partial class MouseGlideSwitchEditView : KVM.GUI.Controls.ChangeTrackingBaseUserControl
    {
        /// <summary>
        /// Snapping captures a neighbour within 50 units but releases it only past 100, so a
        /// snapped edge does not flicker at the border. Rectangles never shrink below 100 on either
        /// axis. The canvas zoom is capped at 0.3 and is refitted when the farthest edge leaves the
        /// 60%–80% band of the canvas extent. After a refit, that edge lands at 1/1.3 of the
        /// extent.
        /// </summary>
        private const int c_snap_dist = 50;
        private const int c_snap_end_dist = 100;
        private const int c_min_size = 100;
        private const double c_max_scale = 0.3;
        private const double c_scale_edge_min = 0.6;
        private const double c_scale_edge_max = 0.8;
        private const double c_scale_edge_mod = 1.3;
        private Canvas _canvas;
        /// <summary>
        /// Current snap state for one move drag. "horizontal" is the monitor snapped along X,
        /// through a left or right edge, and "vertical" the one snapped along Y; each comes with
        /// the dragged rectangle's edge and the partner's edge being aligned.
        /// </summary>
        private struct Snap
        {
            public VirtualMonitorViewModel horizontal;
            public RectangleViewModel.Edge myHEdge;
            public RectangleViewModel.Edge otherHEdge;
            public VirtualMonitorViewModel vertical;
            public RectangleViewModel.Edge myVEdge;
            public RectangleViewModel.Edge otherVEdge;
        }
        /// <summary>
        /// Pointer position and rectangle copies taken at drag start, used as fixed references by
        /// every delta of the same drag.
        /// </summary>
        private Point _movepos;
        private RectangleViewModel _moveorigrect;
        private Snap _movesnap;
        private Point _resizepos;
        private RectangleViewModel _resorigrec;

        public MouseGlideSwitchEditView()
        {
            InitializeComponent();
            _moveorigrect = null;
            _canvas = null;
        }

        /// <summary>
        /// Prompts only when unsaved; choosing Cancel in the discard prompt keeps the window open.
        /// </summary>
        protected override void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsSaved && NavigationService.ShowMessageBox(Window.GetWindow(this), Localization.Strings.DiscardChangesDesc, Localization.Strings.DiscardChanges, KvmMessageBoxButtons.OkCancel) == KvmMessageBoxResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        public override void ButtonSaveClicked(object sender, RoutedEventArgs e)
        {
            // The `!` applies to the nullable result, so the method returns early only when
            // AllowSave returns false. A DataContext of another type gives null, which falls to
            // false, and saving goes ahead.
            if(!(DataContext as MouseGlideSwitchEditViewModel)?.AllowSave() ?? false) return;
            
            // IsSaved is set before DialogResult, whose assignment closes the dialog, so that the
            // resulting OnWindowClosing does not ask to discard changes.
            IsSaved = true;
            Window window = Window.GetWindow(this);
            if (window != null) window.DialogResult = true;
        }

#region MouseGesture
        /// <summary>
        /// Starts a move: stores the grab point and a copy of the rectangle, and drops any snap
        /// left from an earlier drag.
        /// </summary>
        private void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            VirtualMonitorViewModel vmon = (sender as Thumb)?.DataContext as VirtualMonitorViewModel;
            if (vmon == null) return;

            _movepos = Mouse.GetPosition(_canvas);
            _moveorigrect = new RectangleViewModel(vmon.Rect);
            _movesnap = new Snap()
            {
                horizontal = null,
                vertical = null
            };
        }
        /// <summary>
        /// Moves the dragged monitor so the grab point follows the pointer, keeps it inside the
        /// canvas, then applies edge snapping.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            Thumb source = sender as Thumb;
            VirtualMonitorViewModel vmon = source?.DataContext as VirtualMonitorViewModel;
            if (vmon == null || _moveorigrect == null || _canvas == null) return;
            Point curPoint = Mouse.GetPosition(_canvas);

            // left and top are the grab offset inside the rectangle. For example, grabbing at X
            // 150 on a rectangle at X 100 gives left 50.
            int left = (int)_movepos.X - _moveorigrect.Coord.X;
            int top = (int)_movepos.Y - _moveorigrect.Coord.Y;
            // Clamps the pointer so the whole rectangle stays on the canvas. With left 50, width
            // 400 and canvas width 1000, the pointer X is capped at 1000 − 350 = 650, which puts
            // Coord.X at 600 and the right edge at 1000.
            if (curPoint.X < left) curPoint.X = left;
            if (curPoint.Y < top) curPoint.Y = top;
            if (curPoint.X > _canvas.ActualWidth - (_moveorigrect.Width - left)) curPoint.X = _canvas.ActualWidth - (_moveorigrect.Width - left);
            if (curPoint.Y > _canvas.ActualHeight - (_moveorigrect.Height - top)) curPoint.Y = _canvas.ActualHeight - (_moveorigrect.Height - top);
            vmon.Rect.Coord.X = (int)curPoint.X - left;
            vmon.Rect.Coord.Y = (int)curPoint.Y - top;

            #region SnapSupport
            // Holding Left Shift turns snapping off for this delta, and any held snap is neither
            // applied nor released.
            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == 0)
            {
                //Clear current snaps, if they are no longer in range
                if (_movesnap.horizontal != null)
                {
                    // A held horizontal snap is released once the tracked edges drift more than
                    // 100 apart, or once the rectangles stop overlapping vertically. A new
                    // horizontal snap is only searched for on a delta where none is held.
                    int x = vmon.Rect.GetEdgePos(_movesnap.myHEdge);
                    int y = _movesnap.horizontal.Rect.GetEdgePos(_movesnap.otherHEdge);
                    if (Math.Abs(x - y) > c_snap_end_dist || !vmon.Rect.VerticalOverlap(_movesnap.horizontal.Rect))
                    {
                        if (Keyboard.GetKeyStates(Key.LeftCtrl) == KeyStates.Down)
                        {
                            Thread.Sleep(10);
                        }
                        _movesnap.horizontal = null;
                    }
                }
                else
                {
                    // Picks the other monitor closest along X, taking the first in distance order
                    // that is under 50 and overlaps vertically. Every canvas child is treated as a
                    // ContentPresenter holding a monitor view model.
                    VirtualMonitorViewModel hsnap = _canvas.Children.Cast<ContentPresenter>()
                        .Select(cp =>
                                {
                                    return cp?.Content as VirtualMonitorViewModel;
                                })
                        .Where(vm => vm != vmon)
                        .OrderBy(vm => vmon.Rect.GetEdgeDistance(vm.Rect).X)
                        .Where(vm => vmon.Rect.GetEdgeDistance(vm.Rect).X < c_snap_dist && vmon.Rect.VerticalOverlap(vm.Rect))
                        .FirstOrDefault();
                    RectangleViewModel.Edges edges = vmon.Rect.GetEdges();
                    if (hsnap != null)
                    {
                        int distx = vmon.Rect.GetEdgeDistance(hsnap.Rect).X;
                        RectangleViewModel.Edges e2 = hsnap.Rect.GetEdges();
                        // Finds which edge pair produced the reported distance. Opposite edges, as
                        // in touching side by side, are tested before the same edges, as in
                        // alignment.
                        if (distx == Math.Abs(edges.Left - e2.Right))
                        {
                            _movesnap.myHEdge = RectangleViewModel.Edge.Left;
                            _movesnap.otherHEdge = RectangleViewModel.Edge.Right;
                        }
                        else if (distx == Math.Abs(edges.Right - e2.Left))
                        {
                            _movesnap.myHEdge = RectangleViewModel.Edge.Right;
                            _movesnap.otherHEdge = RectangleViewModel.Edge.Left;
                        }
                        else if (distx == Math.Abs(edges.Left - e2.Left))
                        {
                            _movesnap.myHEdge = RectangleViewModel.Edge.Left;
                            _movesnap.otherHEdge = RectangleViewModel.Edge.Left;
                        }
                        else if (distx == Math.Abs(edges.Right - e2.Right))
                        {
                            _movesnap.myHEdge = RectangleViewModel.Edge.Right;
                            _movesnap.otherHEdge = RectangleViewModel.Edge.Right;
                        }
                        _movesnap.horizontal = hsnap;
                    }
                }
                if (_movesnap.vertical != null)
                {
                    int x = vmon.Rect.GetEdgePos(_movesnap.myVEdge);
                    int y = _movesnap.vertical.Rect.GetEdgePos(_movesnap.otherVEdge);
                    // Same release rule on the Y axis, with the overlap tested horizontally.
                    if (Math.Abs(x - y) > c_snap_end_dist || !vmon.Rect.HorizontalOverlap(_movesnap.vertical.Rect))
                    {
                        _movesnap.vertical = null;
                    }
                }
                else
                {
                    // Vertical counterpart of the horizontal search: closest along Y, under 50,
                    // and overlapping horizontally.
                    VirtualMonitorViewModel vsnap = _canvas.Children.Cast<ContentPresenter>()
                        .Select(cp =>
                                {
                                    return cp?.Content as VirtualMonitorViewModel;
                                })
                        .Where(vm => vm != vmon)
                        .OrderBy(vm => vmon.Rect.GetEdgeDistance(vm.Rect).Y)
                        .Where(vm => vmon.Rect.GetEdgeDistance(vm.Rect).Y < c_snap_dist && vmon.Rect.HorizontalOverlap(vm.Rect))
                        .FirstOrDefault();
                    RectangleViewModel.Edges edges = vmon.Rect.GetEdges();
                    if (vsnap != null)
                    {
                        int disty = vmon.Rect.GetEdgeDistance(vsnap.Rect).Y;
                        RectangleViewModel.Edges e2 = vsnap.Rect.GetEdges();
                        if (disty == Math.Abs(edges.Top - e2.Bottom))
                        {
                            _movesnap.myVEdge = RectangleViewModel.Edge.Top;
                            _movesnap.otherVEdge = RectangleViewModel.Edge.Bottom;
                        }
                        else if (disty == Math.Abs(edges.Bottom - e2.Top))
                        {
                            _movesnap.myVEdge = RectangleViewModel.Edge.Bottom;
                            _movesnap.otherVEdge = RectangleViewModel.Edge.Top;
                        }
                        else if (disty == Math.Abs(edges.Top - e2.Top))
                        {
                            _movesnap.myVEdge = RectangleViewModel.Edge.Top;
                            _movesnap.otherVEdge = RectangleViewModel.Edge.Top;
                        }
                        else if (disty == Math.Abs(edges.Bottom - e2.Bottom))
                        {
                            _movesnap.myVEdge = RectangleViewModel.Edge.Bottom;
                            _movesnap.otherVEdge = RectangleViewModel.Edge.Bottom;
                        }
                        _movesnap.vertical = vsnap;
                    }
                }
                //Snap points, overrides movement
                if (_movesnap.horizontal != null)
                {
                    // Applying a snap moves the rectangle by the gap between the paired edges,
                    // overriding the pointer position on that axis. If the right edge is at 595
                    // and the partner's left edge is at 600, Coord.X grows by 5.
                    int x = vmon.Rect.GetEdgePos(_movesnap.myHEdge);
                    int y = _movesnap.horizontal.Rect.GetEdgePos(_movesnap.otherHEdge);
                    vmon.Rect.Coord.X -= (x - y);
                }
                if (_movesnap.vertical != null)
                {
                    int x = vmon.Rect.GetEdgePos(_movesnap.myVEdge);
                    int y = _movesnap.vertical.Rect.GetEdgePos(_movesnap.otherVEdge);
                    vmon.Rect.Coord.Y -= (x - y);
                }
            }
            #endregion
        }
        /// <summary>
        /// Ends a move; clearing the snaps keeps them from leaking into the next drag, and the zoom
        /// is refitted to the new layout.
        /// </summary>
        private void Thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _movesnap.horizontal = null;
            _movesnap.vertical = null;
            RescaleCanvas();
        }
        /// <summary>
        /// The canvas is known only from its Loaded event, and the drag handlers ignore input until
        /// this runs.
        /// </summary>
        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            _canvas = sender as Canvas;
            RescaleCanvas();
        }
#endregion
        /// <summary>
        /// Stores the start point and a separate copy of the rectangle and its coordinate, so the
        /// deltas can rebuild the size from unchanged originals.
        /// </summary>
        private void Resize_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            Thumb source = sender as Thumb;
            VirtualMonitorViewModel vmon = (sender as Thumb)?.DataContext as VirtualMonitorViewModel;
            if (source == null || vmon == null || _canvas == null) return;

            var origrect = vmon.Rect;

            _resizepos = Mouse.GetPosition(_canvas);
            _resorigrec = new RectangleViewModel(new CoordinateViewModel(origrect.Coord), origrect.Width, origrect.Height);
        }
        /// <summary>
        /// Resizes from whichever corner or side the thumb is aligned to. HorizontalAlignment Left
        /// or VerticalAlignment Top means the left or top edge moves; any other alignment moves the
        /// right or bottom edge.
        /// </summary>
        private void Resize_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            Thumb source = sender as Thumb;
            VirtualMonitorViewModel vmon = source?.DataContext as VirtualMonitorViewModel;
            if (vmon == null || _canvas == null) return;

            Point curPoint = Mouse.GetPosition(_canvas);
            // Each delta starts from a fresh copy of the starting rectangle, so earlier deltas
            // leave no trace.
            RectangleViewModel origrect = new RectangleViewModel(_resorigrec);
            // offx and offy are the distances from the grab point to the dragged edge. The pointer
            // is kept at least that far from each canvas side.
            int offx = source.HorizontalAlignment == HorizontalAlignment.Left ? (int)_resizepos.X - _resorigrec.Coord.X : _resorigrec.Coord.X + _resorigrec.Width - (int)_resizepos.X;
            int offy = source.VerticalAlignment == VerticalAlignment.Top ? (int)_resizepos.Y - _resorigrec.Coord.Y : _resorigrec.Coord.Y + _resorigrec.Height - (int)_resizepos.Y;
            if (curPoint.X < offx) curPoint.X = offx;
            if (curPoint.Y < offy) curPoint.Y = offy;
            if (curPoint.X > _canvas.ActualWidth - offx) curPoint.X = _canvas.ActualWidth - offx;
            if (curPoint.Y > _canvas.ActualHeight - offy) curPoint.Y = _canvas.ActualHeight - offy;
            // The sign is flipped for left and top thumbs so that a positive difference always
            // means growth. Dragging a left thumb from 150 to 100 gives +50 width and moves
            // Coord.X back by 50.
            Point dif = new Point(curPoint.X - _resizepos.X, curPoint.Y - _resizepos.Y);
            if (source.VerticalAlignment == VerticalAlignment.Top)
                dif.Y *= -1;
            if (source.HorizontalAlignment == HorizontalAlignment.Left)
                dif.X *= -1;
            int difx = (int)dif.X;
            int dify = (int)dif.Y;

            // Limits shrinking so the width and height stay at least 100. With width 300, a difx
            // of −250 becomes −200.
            if (difx < c_min_size - origrect.Width) difx = c_min_size - origrect.Width;
            if (dify < c_min_size - origrect.Height) dify = c_min_size - origrect.Height;

            // With Left Shift held the original aspect ratio is kept, and the axis with the
            // smaller growth drives the other. For a 400×200 rectangle (ratio 2) and a difference
            // of (40, 30), 40 < 60, so dify becomes 20 and difx stays 40. The derived axis is
            // again held to the 100 minimum.
            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) != 0)
            {
                double ratio = (1.0 * _resorigrec.Width) / _resorigrec.Height;
                if (dif.X < dif.Y * ratio)
                {
                    if (difx / ratio < c_min_size - origrect.Height) difx = (int)((c_min_size - origrect.Height) * ratio);
                    dify = (int)(difx / ratio);
                }
                else
                {
                    if (dify * ratio < c_min_size - origrect.Width) dify = (int)((c_min_size - origrect.Width) / ratio);
                    difx = (int)(dify * ratio);
                }
            }
            // Left and top thumbs also move the origin, so the opposite edge stays where it was.
            if (source.VerticalAlignment == VerticalAlignment.Top)
                origrect.Coord.Y = _resorigrec.Coord.Y - dify;
            if (source.HorizontalAlignment == HorizontalAlignment.Left)
                origrect.Coord.X = _resorigrec.Coord.X - difx;
            origrect.Width = _resorigrec.Width + difx;
            origrect.Height = _resorigrec.Height + dify;
            // For 4K monitors the width and height are rounded down to even values, so 1001
            // becomes 1000.
            if (vmon.Is4K)
            {
                origrect.Width -= origrect.Width % 2;
                origrect.Height -= origrect.Height % 2;
            }
            // Assigns a new rectangle object instead of changing the existing one.
            vmon.Rect = origrect;
        }
        private void Resize_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            RescaleCanvas();
        }
        private void VMon_Loaded(object sender, RoutedEventArgs e)
        {
            RescaleCanvas();
        }
        /// <summary>
        /// Fits a uniform zoom to the monitors, using their right-most and bottom-most edges
        /// against the canvas size.
        /// </summary>
        private void RescaleCanvas()
        {
            if (_canvas != null)
            {
                var vm = DataContext as MouseGlideSwitchEditViewModel;
                if (vm != null)
                {
                    ScaleTransform scale = _canvas?.LayoutTransform as ScaleTransform;
                    // With no existing ScaleTransform or no monitors, the zoom starts fresh at
                    // 0.3. Otherwise the current transform is adjusted in place, and the Count
                    // check keeps the First calls below from running on an empty list.
                    if (scale == null || vm.VirtualMonitorViewModels.Count == 0)
                    {
                        scale = new ScaleTransform(c_max_scale, c_max_scale);
                    }
                    else
                    {
                        int canw = (int)_canvas.ActualWidth,
                            canh = (int)_canvas.ActualHeight;
                        var x = vm.VirtualMonitorViewModels.OrderByDescending(vmvm => vmvm.Rect.GetEdges().Right);
                        // Refits only when the right-most edge falls outside 60%–80% of the canvas
                        // width. With canvas width 1000 and right edge 2000, ScaleX is multiplied
                        // by 1000 / 2600 ≈ 0.385.
                        if ((x.First().Rect.GetEdges().Right > canw * c_scale_edge_max || x.First().Rect.GetEdges().Right < canw * c_scale_edge_min))
                        {
                            //Scale a little under the bounds of the actual screen, for visiblity
                            scale.ScaleX *= (canw / (x.First().Rect.GetEdges().Right * c_scale_edge_mod));
                        }
                        // The cap applies whether or not a refit happened, so the zoom never
                        // exceeds 0.3.
                        if (scale.ScaleX > c_max_scale)
                            scale.ScaleX = c_max_scale;
                        x = vm.VirtualMonitorViewModels.OrderByDescending(vmvm => vmvm.Rect.GetEdges().Bottom);
                        if ((x.First().Rect.GetEdges().Bottom > canh * c_scale_edge_max || x.First().Rect.GetEdges().Bottom < canh * c_scale_edge_min))
                        {
                            scale.ScaleY *= (canh / (x.First().Rect.GetEdges().Bottom * c_scale_edge_mod));
                        }
                        if (scale.ScaleY > c_max_scale)
                            scale.ScaleY = c_max_scale;
                        // Both axes take the smaller factor, so the rectangles keep their
                        // proportions.
                        double s = Math.Min(scale.ScaleX, scale.ScaleY);
                        scale.ScaleX = s;
                        scale.ScaleY = s;
                    }
                    // Reassigning the transform and forcing a layout pass makes the new zoom take
                    // effect at once.
                    _canvas.LayoutTransform = scale;
                    _canvas.UpdateLayout();
                }
            }
        }
    }
}

/*
 * Holds an integer X/Y pair as a view model, built from two values, copied from another
 * coordinate, or starting at the origin.
 */
namespace KVM.GUI.ViewModel
{
	/// <summary>
	/// Viewmodel for an x, y coordinate
	/// </summary>
	internal class CoordinateViewModel : KvmViewModelBase
	{
		private int _x;
		private int _y;

		public override string VmName { get { return "Coordinate"; } }

		public int X
		{
			get { return this._x; }
			set
			{
				this.Set(ref this._x, value, false, "X");
			}
		}

		public int Y
		{
			get { return this._y; }
			set
			{
				this.Set(ref this._y, value, false, "Y");
			}
		}

		public CoordinateViewModel(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// The source must not be null; only its current X and Y are taken over.
		/// </summary>
		public CoordinateViewModel(CoordinateViewModel coord)
		{
			this.X = coord.X;
			this.Y = coord.Y;
		}

		public CoordinateViewModel()
		{
			this.X = 0;
			this.Y = 0;
		}
	}
}

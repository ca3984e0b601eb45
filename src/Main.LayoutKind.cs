using System.Windows.Forms;

namespace JallaRex
{
	public partial class Main : Form, Connect, IMessageFilter
	{
		internal static int ExperimentalLayoutKind { get { return 2; } }

		/// <summary>
		/// Kind 1 needs a refresh whenever the distance checkbox no longer matches the last layout
		/// built; other nonzero kinds need one only until a layout exists.
		/// </summary>
		private bool ExperimentalLayoutNeedsRefresh
		{
			get
			{
				return ExperimentalLayoutKind != 0 &&
					(!experimentDistanceLayout.HasValue ||
						(ExperimentalLayoutKind == 1 && experimentDistanceLayout.Value != chk_by_distance.Checked));
			}
		}

		/// <summary>
		/// Sets PreserveScrollPosition on the viewport while the base class recalculates
		/// scrollbars, then restores the earlier value even if that call throws.
		/// </summary>
		protected override void AdjustFormScrollbars(bool displayScrollbars)
		{
			ExperimentViewport viewport = ExperimentalLayoutKind == 2 ? experimentViewport : null;
			bool preserve = viewport != null && viewport.PreserveScrollPosition;
			if (viewport != null)
				viewport.PreserveScrollPosition = true;
			try { base.AdjustFormScrollbars(displayScrollbars); }
			finally { if (viewport != null) viewport.PreserveScrollPosition = preserve; }
		}
	}
}

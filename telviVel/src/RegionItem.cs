/*
 * Pairs a readable display name with a two-character code, and returns the name from ToString so
 * list controls show it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace telviVel
{
	/// <summary>
	/// To give an item in a menu a readable name
	/// </summary>
	class RegionItem
	{
		private string _sDisplay;
		private string _sTwoCharISO;

		public string DisplayName
		{
			get
			{
				return _sDisplay;
			}
			set
			{
				_sDisplay = value;
			}
		}

		public string TwoCharISO
		{
			get
			{
				return _sTwoCharISO;
			}
			set
			{
				_sTwoCharISO = value;
			}
		}

		/// <summary>
		/// Both values are stored as given, with no null or length check.
		/// </summary>
		public RegionItem(string disp, string iso)
		{
			DisplayName = disp;
			TwoCharISO = iso;
		}

		public override string ToString()
		{
			return _sDisplay;
		}
	}
}

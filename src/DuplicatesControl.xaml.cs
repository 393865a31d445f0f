using System.Windows.Controls;

namespace FTM.UI.ExDuplicates
{
	/// <summary>
	/// Interaction logic for DuplicatesControl.xaml
	/// </summary>
	public partial class DuplicatesControl
	{
		public DuplicatesControl()
		{
			// Loads the three list sections and their helper grids declared in
			// DuplicatesControl.xaml.
			InitializeComponent();
		}
	}
}

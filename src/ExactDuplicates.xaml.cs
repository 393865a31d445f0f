/*
 * Code-behind for the duplicates window: it loads its XAML and offers a static CloseCommand that
 * closes the Window passed as the command parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FTM.Shared;
using FTM.UI.ExDuplicates.Report;

namespace FTM.UI.ExDuplicates
{
	/// <summary>
	/// Logique d'interaction pour ExactDuplicates.xaml
	/// </summary>
	public partial class ExactDuplicates : Window
	{
		public ExactDuplicates()
		{
			InitializeComponent();
		}
		public static readonly System.Windows.Input.ICommand CloseCommand = new RelayCommand<Window>(wnd =>
		{
			wnd.Close();
		});
	}
}

/*
 * Holds the report window's startup. CloseCommand is one shared static command that closes
 * whichever Window is passed as its parameter.
 */
using System.Windows;
using System.Windows.Input;
using FTM.Shared;

namespace FTM.UI.ExDuplicates.Report
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : Window
    {
        public ReportViewer()
        {
            InitializeComponent();
        }

        public static readonly ICommand CloseCommand = new RelayCommand<Window>(wnd => { wnd.Close(); });
    }
}

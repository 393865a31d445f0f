/*
 * The start: does the host's part and no more. It opens the tree file named by its argument with
 * the stand-in database manager and data service of stubs/, creates ExactDuplicatesViewModel with
 * them, the stand-in publication service and a navigator that only says where it would go, and
 * shows the duplicates window.
 */
using System;
using System.Windows;
using FTM.Data.DF.SQLiteImpl;
using FTM.Data.NextDB;
using FTM.Shared.Services;
using FTM.UI.ExDuplicates;
using TaldaTor.Shared.Interfaces;

namespace Example
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: Example <tree file>");
				return;
			}

			var app = new Application();
			// The view model captures the synchronization context, so it is created once the
			// dispatcher runs.
			app.Startup += (sender, e) =>
			{
				var database = new SQLiteDatabaseManager(args[0]);
				var dataService = new DataService(database);
				var viewModel = new ExactDuplicatesViewModel(database, dataService, new Navigator(), database, new CommandPublicationService());
				var window = new ExactDuplicates { DataContext = viewModel };
				viewModel.OwnerWindow = window;
				window.Show();
			};
			app.Run();
		}

		private class Navigator : IFtmObjectNavigator
		{
			public void NavigateToPerson(IPerson person) => MessageBox.Show($"Would go to the person {person?.ToString("LFM")}");

			public void NavigateToFact(IFact fact) => MessageBox.Show($"Would go to the fact {fact}");

			public void NavigateToCitation(ICitation citation) => MessageBox.Show($"Would go to the citation {citation}");
		}
	}
}

/*
 * Tests DuplicatesViewModel on a tree seeded with Rows. Each test builds a view model from maps of
 * an origin id to its duplicate ids. It then checks the section titles and texts, how choosing an
 * origin or a duplicate sets the current list, what the go-to commands hand the navigator, and the
 * total number of marked duplicates reported across all sections.
 */
using System.Collections.Generic;
using System.Linq;
using FTM.Data.DF.Database.Entities;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;
using Xunit;

namespace FTM.UI.ExDuplicates.Tests
{
	public class DuplicatesViewModelTests
	{
		/// <summary>
		/// Persons 1 and 2 share name and sex, and so do persons 3 and 4. Only person 1 has facts:
		/// a Death and two Birth facts, 10 and 12, with the same date and place. Sources 20 to 22
		/// are identical.
		/// </summary>
		private const string Rows = @"
INSERT INTO Person VALUES (1, 'Smith', 'John', 'M', NULL), (2, 'Smith', 'John', 'M', NULL), (3, 'Brown', 'Ann', 'F', NULL), (4, 'Brown', 'Ann', 'F', NULL);
INSERT INTO Fact VALUES (10, 1, 'Birth', '1900', 'London', 1, NULL), (11, 1, 'Death', '1975', 'Leeds', 1, NULL), (12, 1, 'Birth', '1900', 'London', 0, NULL);
INSERT INTO Source VALUES (20, 'Census', 'p. 4', NULL), (21, 'Census', 'p. 4', NULL), (22, 'Census', 'p. 4', NULL);";

		/// <summary>
		/// One navigator serves every view model a test builds, so it holds the last record that
		/// any go-to command handed it.
		/// </summary>
		private readonly Navigator _navigator = new Navigator();

		private DuplicatesViewModel Create(Dictionary<int, List<int>> people, Dictionary<int, List<int>> facts = null, Dictionary<int, List<int>> citations = null)
		{
			var tree = new TestTree(Rows);
			return new DuplicatesViewModel(people, facts, citations, tree.DataService, _navigator, tree.Database, new CommandPublicationService());
		}

		private static Dictionary<int, List<int>> Map(params (int Origin, int[] Ids)[] groups) =>
			groups.ToDictionary(g => g.Origin, g => g.Ids.ToList());

		[Fact]
		public void Browsing_ShowsCountsAndTextsOfEachSection()
		{
			// Origin 7 has no Person row, so it shows as not found. The titles count origins, so
			// one citation origin with two duplicates gives Citations (1).
			var vm = Create(Map((1, new[] { 2 }), (7, new[] { 8 })), Map((10, new[] { 12 })), Map((20, new[] { 21, 22 })));

			Assert.Equal("People (2)", vm.PeopleTitle);
			Assert.Equal("Facts (1)", vm.FactsTitle);
			Assert.Equal("Citations (1)", vm.CitationsTitle);
			// Person 1's Birth and Death dates, 1900 and 1975, follow the name. Person 2 has no
			// facts, so both dates are empty around the dash.
			Assert.Equal("Smith, John (1900-1975)", vm.People[0].Origin);
			Assert.Equal("Smith, John (-)", vm.People[0].Duplicates.Single().Title);
			Assert.Equal("<person not found>", vm.People[1].Origin);
			Assert.Equal("Birth: 1900, London", vm.Facts[0].Origin);
			Assert.Equal(new[] { "Census, p. 4", "Census, p. 4" }, vm.Citations[0].Duplicates.Select(d => d.Title));

			var empty = Create(null);
			Assert.Equal("People (0)", empty.PeopleTitle);
			Assert.False(empty.IsAnyPersonFound);
			Assert.True(vm.IsAnyPersonFound && vm.IsAnyFactFound && vm.IsAnyCitationFound);
		}

		[Fact]
		public void SelectingAnOriginal_ListsItsDuplicates_AndADuplicateClearsTheOriginal()
		{
			var vm = Create(Map((1, new[] { 2 }), (3, new[] { 4 })));
			Assert.False(vm.SelectAllDuplicatesInCurrentPersonCmd.CanExecute(null));

			// Choosing origin 3 makes its duplicates current and enables select-all, which stays
			// disabled while no origin is chosen.
			vm.SelectedOriginalPerson = vm.People[1];
			Assert.Same(vm.People[1].Duplicates, vm.CurrentPersonDuplicates);
			Assert.True(vm.SelectAllDuplicatesInCurrentPersonCmd.CanExecute(null));

			vm.SelectedDuplicatePerson = vm.CurrentPersonDuplicates[0];
			Assert.Null(vm.SelectedOriginalPerson);
			Assert.Same(vm.People[1].Duplicates, vm.CurrentPersonDuplicates);
			Assert.Equal(4, vm.SelectedDuplicatePerson.Id);
		}

		[Fact]
		public void GoTo_HandsTheNavigatorTheSelectedRecord()
		{
			var vm = Create(Map((1, new[] { 2 })), Map((10, new[] { 12 })), Map((20, new[] { 21 })));
			Assert.False(vm.GoToPersonCmd.CanExecute(null));

			vm.SelectedOriginalPerson = vm.People[0];
			vm.GoToPersonCmd.Execute(null);
			Assert.Equal(1, _navigator.Person.ID);

			// Choosing a duplicate cleared the origin, so the command now goes to duplicate 2.
			vm.SelectedDuplicatePerson = vm.CurrentPersonDuplicates[0];
			vm.GoToPersonCmd.Execute(null);
			Assert.Equal(2, _navigator.Person.ID);

			vm.SelectedOriginalFact = vm.Facts[0];
			vm.SelectedDuplicateFact = vm.CurrentFactDuplicates[0];
			vm.GoToFactCmd.Execute(null);
			Assert.Equal(12, ((Entity)_navigator.Fact).ID);

			vm.SelectedOriginalCitation = vm.Citations[0];
			vm.GoToCitationCmd.Execute(null);
			Assert.Equal(20, ((Entity)_navigator.Citation).ID);

			vm.SelectedOriginalCitation = null;
			Assert.False(vm.GoToCitationCmd.CanExecute(null));
		}

		[Fact]
		public void Marking_ReportsTheSumOverAllSections()
		{
			var vm = Create(Map((1, new[] { 2 }), (3, new[] { 4 })), Map((10, new[] { 12 })), Map((20, new[] { 21, 22 })));
			var reported = new List<int>();
			vm.SelectedDuplicatesChanged += (sender, count) => reported.Add(count);

			vm.People[0].Duplicates[0].MustBeDeleted = true;
			vm.People[1].Duplicates[0].MustBeDeleted = true;
			vm.Facts[0].Duplicates[0].MustBeDeleted = true;
			vm.SelectedOriginalCitation = vm.Citations[0];
			vm.SelectAllDuplicatesInCurrentCitationCmd.Execute(null);
			vm.People[0].Duplicates[0].MustBeDeleted = false;

			// Each mark or unmark reports the new total over all sections. The three single marks
			// give 1 to 3. Select-all marks citations 21 and 22 one at a time, giving 4 and then
			// 5. Unmarking person 2 gives 4.
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 4 }, reported);
		}

		private class Navigator : IFtmObjectNavigator
		{
			public IPerson Person;
			public IFact Fact;
			public ICitation Citation;

			public void NavigateToPerson(IPerson person) => Person = person;
			public void NavigateToFact(IFact fact) => Fact = fact;
			public void NavigateToCitation(ICitation citation) => Citation = citation;
		}
	}
}

/*
 * Stand-in for the host program's shared UI and service API (FTM.Shared), which is not part of this
 * repository: commands, the view model base, command boundaries and the publication service, with
 * only the members that the plug-in calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FTM.Data.DF.Utils;
using FTM.Shared.Interfaces;
using TaldaTor.Shared.Interfaces;

namespace FTM.Shared
{
	public class RelayCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public RelayCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

		public void Execute(object parameter) => _execute();

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public class RelayCommand<T> : ICommand
	{
		private readonly Action<T> _execute;

		public RelayCommand(Action<T> execute)
		{
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => _execute((T)parameter);
	}
}

namespace FTM.Shared.ViewModels
{
	/// <summary>
	/// Property values are stored by the name of the property that reads or writes them.
	/// </summary>
	public class ViewModelBase : INotifyPropertyChanged
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public event PropertyChangedEventHandler PropertyChanged;

		protected T Get<T>([CallerMemberName] string name = null)
		{
			return _values.TryGetValue(name, out var value) ? (T)value : default;
		}

		protected void Set<T>(T value, [CallerMemberName] string name = null)
		{
			_values[name] = value;
			RaisePropertyChanged(name);
		}

		protected void RaisePropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		protected RelayCommand CreateCommand(Action execute, Func<bool> canExecute, [CallerMemberName] string name = null)
		{
			var command = new RelayCommand(execute, canExecute);
			_values[name] = command;
			return command;
		}
	}
}

namespace FTM.Shared.Commands
{
	public enum CommandOwner { }

	public enum CommandOperationType { }

	public class CommandManager
	{
		public static CommandManager Current { get; } = new CommandManager();
	}

	/// <summary>
	/// Marks the changes made while it is open as one command of the host. The stand-in records
	/// nothing; the meaning of the two flags is the host's.
	/// </summary>
	public class CommandBoundary : IDisposable
	{
		public CommandBoundary(string name, CommandManager manager, CommandOwner? owner, int? ownerId, CommandOperationType? commandType, bool flag1, bool flag2)
		{
		}

		public void Dispose()
		{
		}
	}
}

namespace FTM.Shared.Interfaces
{
	/// <summary>
	/// The media linked to one record, by media id.
	/// </summary>
	public interface IMediaLinks
	{
		IList<int> GetAll();
	}
}

namespace FTM.Shared.Services
{
	public interface ICommandPublicationService
	{
		void RaiseContainerMediaChanged(object sender, IMediaContainer container, IList<int> media);
		void RaiseMediaLinkDeleted(object sender, IMediaContainer container, IList<int> media);
		void RaiseSourceCitationDeleted(object sender, CitationData citation);
		void RaisePersonFactDeleted(object sender, FactData fact, IFactContainer owner, bool isPreferred);
		void RaisePreviewPersonDeleted(object sender, PersonData person);
		void RaisePersonDeleted(object sender, PersonData person);
	}

	/// <summary>
	/// Writes one line to the console for each event raised.
	/// </summary>
	public class CommandPublicationService : ICommandPublicationService
	{
		public void RaiseContainerMediaChanged(object sender, IMediaContainer container, IList<int> media) =>
			Console.WriteLine($"ContainerMediaChanged: {container}, media {string.Join(", ", media)}");

		public void RaiseMediaLinkDeleted(object sender, IMediaContainer container, IList<int> media) =>
			Console.WriteLine($"MediaLinkDeleted: {container}, media {string.Join(", ", media)}");

		public void RaiseSourceCitationDeleted(object sender, CitationData citation) =>
			Console.WriteLine($"SourceCitationDeleted: {citation}");

		public void RaisePersonFactDeleted(object sender, FactData fact, IFactContainer owner, bool isPreferred) =>
			Console.WriteLine($"PersonFactDeleted: {fact} of {owner}, preferred {isPreferred}");

		public void RaisePreviewPersonDeleted(object sender, PersonData person) =>
			Console.WriteLine($"PreviewPersonDeleted: {person}");

		public void RaisePersonDeleted(object sender, PersonData person) =>
			Console.WriteLine($"PersonDeleted: {person}");
	}
}

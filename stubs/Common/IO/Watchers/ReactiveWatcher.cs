// Stand-in replacement for the reactive file system watcher of the outside common IO library.
using System;
using System.IO;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO.Watchers
{
	public class WatcherInfo
	{
		public string WatchPath { get; set; }
		public string FileFilter { get; set; } = "*";
		public NotifyFilters ChangesFilters { get; set; } = NotifyFilters.FileName | NotifyFilters.LastWrite;
		/// <summary>
		/// Whether a watcher error (e.g. buffer overflow) is reported as a change and the watcher restarted.
		/// </summary>
		public bool WatchForError { get; set; }
		public int BufferKBytes { get; set; } = 8;
		/// <summary>
		/// Milliseconds to wait before restarting the watcher after an error.
		/// </summary>
		public int MonitorPathInterval { get; set; } = 1000;
	}

	/// <summary>
	/// Watches a directory for the files matching the filter and pushes one item per change.
	/// </summary>
	public class ReactiveWatcher : IDisposable
	{
		private readonly WatcherInfo _Info;
		private readonly Subject<FileSystemEventArgs> _Changes = new Subject<FileSystemEventArgs>();
		private FileSystemWatcher _Watcher;
		private bool _Disposed;

		public ReactiveWatcher( WatcherInfo info )
		{
			_Info = info ?? throw new ArgumentNullException( nameof( info ) );
			if( !Directory.Exists( info.WatchPath ) )
				throw new DirectoryNotFoundException( $"Directory '{info.WatchPath}' does not exist." );
		}

		public IObservable<FileSystemEventArgs> CreateObservableSequence()
		{
			return _Changes;
		}

		public void Start()
		{
			if( _Disposed )
				throw new ObjectDisposedException( nameof( ReactiveWatcher ) );

			if( _Watcher != null )
				return;

			_Watcher = new FileSystemWatcher( _Info.WatchPath, _Info.FileFilter )
			{
				NotifyFilter = _Info.ChangesFilters,
				InternalBufferSize = Math.Max( 4, _Info.BufferKBytes ) * 1024
			};
			_Watcher.Changed += OnChanged;
			_Watcher.Created += OnChanged;
			_Watcher.Deleted += OnChanged;
			_Watcher.Renamed += OnChanged;
			_Watcher.Error += OnError;
			_Watcher.EnableRaisingEvents = true;
		}

		public void Stop()
		{
			var watcher = _Watcher;
			_Watcher = null;
			watcher?.Dispose();
		}

		private void OnChanged( object sender, FileSystemEventArgs e )
		{
			if( !_Disposed )
				_Changes.OnNext( e );
		}

		private async void OnError( object sender, ErrorEventArgs e )
		{
			if( !_Info.WatchForError || _Disposed )
				return;

			// Changes may have been lost, so one is reported, and the watcher starts over.
			_Changes.OnNext( new FileSystemEventArgs( WatcherChangeTypes.Changed, _Info.WatchPath, _Info.FileFilter ) );
			Stop();
			await Task.Delay( Math.Max( 0, _Info.MonitorPathInterval ) );
			if( !_Disposed && Directory.Exists( _Info.WatchPath ) )
				Start();
		}

		public void Dispose()
		{
			if( _Disposed )
				return;

			_Disposed = true;
			Stop();
			_Changes.OnCompleted();
			_Changes.Dispose();
		}
	}
}

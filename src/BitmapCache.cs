using System;
using System.Collections;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Entries loaded with a size are keyed by name and size, but GetBitmap only looks up unsized
	/// keys.
	/// </summary>
	public class BitmapCache : IDisposable
	{
		private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(BitmapCache));
		/// <summary>
		/// Log levels are read once at type initialisation, so later level changes are not seen
		/// here.
		/// </summary>
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;
		
		public delegate void BitmapEvent(BitmapCache BitmapCache, KeyedBitmap keyedBitmap);

		public class KeyedBitmap
		{
			private bool _resize;
			private Size _newSize;
			private string _fileName;
			private System.IO.Stream _bitmapStream;
			private int _referenceCount;
			private object _loadData;
			private BitmapEvent _loadedHandler;
			
			private IBitmapLoader _bitmapLoader;
			
			internal KeyedBitmap(IBitmapLoader bitmapLoader, string fileName, object loadData, BitmapEvent loadedHandler)
			{
				_bitmapLoader = bitmapLoader;
				_fileName = fileName;
				_referenceCount = 0;
				_loadData = loadData;
				_resize = false;
				_loadedHandler = loadedHandler;
			}
			
			internal KeyedBitmap(IBitmapLoader bitmapLoader, string fileName, object loadData, Size size, BitmapEvent loadedHandler)
			{
				_bitmapLoader = bitmapLoader;
				_fileName = fileName;
				_referenceCount = 0;
				_loadData = loadData;
				_resize = true;
				_newSize = size;
				_loadedHandler = loadedHandler;
			}
			
			public void AddRef()
			{
				_referenceCount++;
			}
			
			public void Release()
			{
				lock(this)
				{
					// The stream is closed only when the last reference goes, so entries still
					// held by callers keep rendering after eviction or Clear.
					if ((_referenceCount-=1) == 0 && _bitmapStream != null)
					{
						_bitmapStream.Close();
						_bitmapStream = null;
						_loadedHandler = null;
					}
				}
			}
			
			public string FileName
			{
				get { return _fileName; }
			}
			
			public object LoadData
			{
				get { return _loadData; }
			}
			
			public bool Resize
			{
				get { return _resize; }
			}
			
			public Size NewSize
			{
				get { return _newSize; }
			}
			
			/// <summary>
			/// The key has the form "file:" followed by Size.ToString(), for example
			/// "a.bmp:{Width=10, Height=20}".
			/// </summary>
			public static string CreateKey(string fileName, Size size)
			{
				return fileName + ":" + size.ToString();
			}
			
			public static string CreateKey(string fileName)
			{
				return fileName;
			}
			
			public string Key
			{
				get
				{
					if (_resize)
						return _fileName + ":" + _newSize.ToString();
					else
						return _fileName;
				}
			}
			
			public bool Render(Bitmap destBitmap, Rectangle destRect, GraphicsUnit pixel, ImageAttributes attributes)
			{
				// Returns false when there is no stream: not yet loaded, file missing, or fully
				// released.
				if (_bitmapStream == null)
					return false;
				
				_bitmapLoader.Render(_bitmapStream, destBitmap, destRect);
				return true;
			}
			
			internal void raiseLoaded(BitmapCache bitmapCache)
			{
				if (_loadedHandler != null)
				{
					_loadedHandler.Invoke(bitmapCache, this);
				}
			}
			
			internal System.IO.Stream BitmapStream
			{
				get { return _bitmapStream; }
				set { _bitmapStream = value; }
			}
		}

		public BitmapCache(IBitmapLoader bitmapLoader)
		{
			_bitmapLoader = bitmapLoader;
			_bitmapLoadStack = new AtomicStack();
			_bitmapLoaderThread = new Thread(new ThreadStart(this.LoadBitmapThread));
			_bitmapLoaderThread.Start();
			
			_cache = new Hashtable();
			_cacheByIndex = new ArrayList();
		}
		
		~BitmapCache()
		{
			this.Dispose();
		}
		
		public void Dispose()
		{
			_bitmapLoadStack.Dispose();
			_disposed = true;
		}
		
		/// <summary>
		/// Returns null on a miss and queues a load; the handler then receives the bitmap. A hit
		/// adds a reference the caller must Release.
		/// </summary>
		public KeyedBitmap GetBitmap(string bitmapFileName, object loadData, BitmapEvent bitmapLoadedHandler)
		{
			KeyedBitmap keyedBitmap = null;
			
			lock (_cache)
			{
				keyedBitmap = (KeyedBitmap)_cache[KeyedBitmap.CreateKey(bitmapFileName)];
				if (keyedBitmap != null)
				{
					keyedBitmap.AddRef();
				}
			}
			if (keyedBitmap == null)
			{
				_bitmapLoadStack.Push(new KeyedBitmap(_bitmapLoader, bitmapFileName, loadData, bitmapLoadedHandler));
			}
			return keyedBitmap;
		}
		
		private void LoadBitmapThread()
		{
			KeyedBitmap keyedBitmap;
			do
			{
				keyedBitmap = (KeyedBitmap)_bitmapLoadStack.Pop();
				// A request is skipped if its key is already cached, so repeated misses for one
				// file load it only once.
				if (keyedBitmap != null && _cache[keyedBitmap.Key] == null)
				{
					if (_logIsInfoEnabled)
						_log.Info("BitmapCache Dequeued " + keyedBitmap.FileName);
					try
					{
						keyedBitmap.BitmapStream = _bitmapLoader.LoadFromFile(keyedBitmap.FileName);
					}
					catch (System.IO.DirectoryNotFoundException)
					{
						// A missing file or directory is still cached, with no stream and size 0,
						// so it is not retried.
						keyedBitmap.BitmapStream = null;
					}
					catch (System.IO.FileNotFoundException)
					{
						keyedBitmap.BitmapStream = null;
					}
					catch (Exception ex)
					{
						// probably out of memory
						lock (_cache)
						{
							if (_cache.Count > 0)
							{
								if (_logIsInfoEnabled)
									_log.Info("BitmapCache Out of Memory, flushing .. " + ex.Message);
								try
								{
									// The flush drops only the cache's own reference to each
									// entry.
									foreach (KeyedBitmap kb in _cacheByIndex)
									{
										kb.Release();
									}
									_cacheByIndex.Clear();
									_cache.Clear();
									_currentCacheSize = 0;
								}
								catch(Exception e1)
								{
									if (_logIsErrorEnabled)
										_log.ErrorFormat("BitmapCache Flush Failed: {0}", e1.Message);
								}
								
								GC.Collect();
								_bitmapLoadStack.Push(keyedBitmap);
								// Not cached now, so the re-queued request is loaded again.
								continue;
							}
							else if (_logIsInfoEnabled)
								_log.Info("BitmapCache Out of Memory, Cache already Empty. BitmapLoad aborted");
						}
					}
					try
					{
						AddToCache(keyedBitmap);
						keyedBitmap.raiseLoaded(this);
					}
					catch (Exception ex)
					{
						if (_logIsErrorEnabled)
							_log.ErrorFormat("KeyedBitmap callback failed. {0}", ex.Message);
						keyedBitmap.Release();
						_bitmapLoadStack.Push(keyedBitmap);
					}
				}
			} while (!_disposed);
		}
		
		private void AddToCache(KeyedBitmap keyedBitmap)
		{
			lock(_cache)
			{
				if (keyedBitmap.BitmapStream != null)
				{
					// cache management

					while(_currentCacheSize + keyedBitmap.BitmapStream.Length > _maxCacheSize && _cacheByIndex.Count > 0)
					{
						KeyedBitmap oldestKeyedBitmap = (KeyedBitmap)_cacheByIndex[0];
						if (oldestKeyedBitmap.BitmapStream != null)
						{
							_currentCacheSize -= (int)oldestKeyedBitmap.BitmapStream.Length;
						}
						_cache.Remove(oldestKeyedBitmap.Key);
						_cacheByIndex.RemoveAt(0);
						oldestKeyedBitmap.Release();
					}
				}
				// then add
				keyedBitmap.AddRef();
				_cache.Add(keyedBitmap.Key, keyedBitmap);
				_cacheByIndex.Add(keyedBitmap);
				if (keyedBitmap.BitmapStream != null)
				{
					_currentCacheSize += (int)keyedBitmap.BitmapStream.Length;
				}
			}
		}
		
		public void ClearQueue()
		{
			_bitmapLoadStack.Clear();
		}
		
		public void Clear()
		{
			lock(_cache)
			{
				// Releases the cache's references, then drops pending loads.
				foreach (KeyedBitmap kb in _cacheByIndex)
				{
					kb.Release();
				}
				_cacheByIndex.Clear();
				_cache.Clear();
				_currentCacheSize = 0;
			}

			_bitmapLoadStack.Clear();
		}
		
		public int MaxCacheSize
		{
			get { return _maxCacheSize; }
			set { _maxCacheSize = value; }
		}
	
		bool _disposed;
		Thread _bitmapLoaderThread;
		AtomicStack _bitmapLoadStack;
		IBitmapLoader _bitmapLoader;
		private Hashtable _cache;
		private ArrayList _cacheByIndex;
		private int _maxCacheSize;
		private int _currentCacheSize;
	}
}

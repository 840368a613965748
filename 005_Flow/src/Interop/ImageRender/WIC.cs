using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Flow.Interop.ImageRender
{
	/// <summary>
	/// Direct access to the pixel memory behind a WPF bitmap through Windows Imaging Component,
	/// so the pixels can be changed in place. Windows only; the bitmap must be held by WIC as a
	/// bitmap in memory (otherwise the constructor throws).
	/// </summary>
	public static class WIC
	{
		public class WICBitmap
		{
			private readonly IWICBitmap _bitmap;
			private readonly int _width;
			private readonly int _height;

			public WICBitmap (BitmapSource source)
			{
				// WPF keeps its WIC object in the internal WicSourceHandle property.
				PropertyInfo handleProperty = typeof(BitmapSource).GetProperty("WicSourceHandle", BindingFlags.Instance | BindingFlags.NonPublic);
				SafeHandle handle = (SafeHandle)handleProperty.GetValue(source, null);
				_bitmap = (IWICBitmap)Marshal.GetObjectForIUnknown(handle.DangerousGetHandle());
				_width = source.PixelWidth;
				_height = source.PixelHeight;
			}

			/// <summary>
			/// Locks the whole bitmap for writing; dispose the lock to release it.
			/// </summary>
			public WICBitmapLock Lock ()
			{
				WICRect rect = new WICRect { X = 0, Y = 0, Width = _width, Height = _height };
				IWICBitmapLock bitmapLock;
				_bitmap.Lock(ref rect, WICBitmapLockWrite, out bitmapLock);
				return new WICBitmapLock(bitmapLock);
			}
		}

		public class WICBitmapLock : IDisposable
		{
			private IWICBitmapLock _lock;

			internal WICBitmapLock (IWICBitmapLock bitmapLock)
			{
				_lock = bitmapLock;
				uint size;
				IntPtr buffer;
				_lock.GetDataPointer(out size, out buffer);
				Data = new WICBitmapData { Buffer = buffer, Size = (int)size };
			}

			public WICBitmapData Data { get; private set; }

			public void Dispose ()
			{
				if (_lock != null)
				{
					Marshal.ReleaseComObject(_lock);
					_lock = null;
				}
			}
		}

		/// <summary>
		/// The locked pixel memory and its size in bytes.
		/// </summary>
		public class WICBitmapData
		{
			public IntPtr Buffer { get; internal set; }
			public int Size { get; internal set; }
		}

		private const uint WICBitmapLockWrite = 2;

		[StructLayout(LayoutKind.Sequential)]
		internal struct WICRect
		{
			public int X;
			public int Y;
			public int Width;
			public int Height;
		}

		[ComImport, Guid("00000121-a8f2-4877-ba0a-fd2b6645fb94"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IWICBitmap
		{
			// IWICBitmapSource
			void GetSize (out uint width, out uint height);
			void GetPixelFormat (out Guid pixelFormat);
			void GetResolution (out double dpiX, out double dpiY);
			void CopyPalette (IntPtr palette);
			void CopyPixels (IntPtr rect, uint stride, uint bufferSize, IntPtr buffer);
			// IWICBitmap
			void Lock (ref WICRect rect, uint flags, out IWICBitmapLock bitmapLock);
			void SetPalette (IntPtr palette);
			void SetResolution (double dpiX, double dpiY);
		}

		[ComImport, Guid("00000123-a8f2-4877-ba0a-fd2b6645fb94"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IWICBitmapLock
		{
			void GetSize (out uint width, out uint height);
			void GetStride (out uint stride);
			void GetDataPointer (out uint bufferSize, out IntPtr data);
			void GetPixelFormat (out Guid pixelFormat);
		}
	}
}

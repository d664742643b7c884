// Stand-in for DirectShowLib and the webcam: the device list, media types and helpers that
// CaptureDevice calls. The one device is a folder of image files named by DIRECTSHOW_FRAMES.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	public class DsDevice
	{
		private readonly string moniker;

		private DsDevice(string moniker)
		{
			this.moniker = moniker;
		}

		/// <summary>
		/// The folder of frames that stands for the camera.
		/// </summary>
		public string Mon { get { return moniker; } }

		/// <summary>
		/// Finds one video input device when DIRECTSHOW_FRAMES names a folder that holds images,
		/// and none otherwise.
		/// </summary>
		public static DsDevice[] GetDevicesOfCat(Guid category)
		{
			string folder = Environment.GetEnvironmentVariable("DIRECTSHOW_FRAMES");
			if (category == FilterCategory.VideoInputDevice && VideoInputFilter.FindFrames(folder).Length > 0)
			{
				return new[] { new DsDevice(folder) };
			}
			return new DsDevice[0];
		}
	}

	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
	}

	public static class MediaType
	{
		public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
	}

	public static class MediaSubType
	{
		public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
	}

	public static class FormatType
	{
		public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
	}

	public static class PinCategory
	{
		public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
	}

	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr)
		{
			Marshal.ThrowExceptionForHR(hr);
		}
	}

	public static class DsUtils
	{
		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			if (mediaType.formatPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(mediaType.formatPtr);
				mediaType.formatPtr = IntPtr.Zero;
			}
		}
	}

	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		public Guid formatType;
		/// <summary>
		/// A <see cref="VideoInfoHeader"/> in memory from AllocCoTaskMem, freed by FreeAMMediaType.
		/// </summary>
		public IntPtr formatPtr;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		/// <summary>
		/// The time between frames in 100-nanosecond units.
		/// </summary>
		public long AvgTimePerFrame;
		public BitmapInfoHeader BmiHeader;

		internal IntPtr ToCoTaskMem()
		{
			IntPtr format = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader)));
			Marshal.StructureToPtr(this, format, false);
			return format;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BitmapInfoHeader
	{
		public int Width;
		public int Height;
		public short BitCount;
	}
}

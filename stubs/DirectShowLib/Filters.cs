// Stand-in for DirectShowLib and the webcam: the filter graph, the graph builder, the sample
// grabber and the camera's capture filter. The camera plays the image files of a folder, in name
// order and looping, as RGB24 frames at the size and frame time set through IAMStreamConfig.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
	/// <summary>
	/// Mono creates classes derived from this one as COM objects, so that Marshal.ReleaseComObject
	/// accepts them. Their fields must not be used from outside them.
	/// </summary>
	[ComImport, Guid("00000000-0000-0000-C000-000000000046")]
	public class ComObject
	{
	}

	/// <summary>
	/// One shared base keeps Mono's "cant resolve internal call" print to a single one.
	/// </summary>
	public abstract class StandInComObject : ComObject
	{
		internal static IntPtr CreateUnknown(IntPtr aggregator)
		{
			return Marshal.GetIUnknownForObject(new object());
		}
	}

	public class FilterGraph : StandInComObject, IFilterGraph2, IMediaControl
	{
		private VideoInputFilter source;

		static FilterGraph()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(CreateUnknown);
		}

		public int AddSourceFilterForMoniker(string moniker, object bindContext, string name, out IBaseFilter filter)
		{
			source = new VideoInputFilter(moniker);
			filter = source;
			return 0;
		}

		public int AddFilter(IBaseFilter filter, string name)
		{
			return 0;
		}

		public int Run()
		{
			source.Run();
			return 0;
		}

		public int Pause()
		{
			return Stop();
		}

		public int Stop()
		{
			if (source != null)
			{
				source.Stop();
			}
			return 0;
		}
	}

	public class CaptureGraphBuilder2 : StandInComObject, ICaptureGraphBuilder2
	{
		static CaptureGraphBuilder2()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(CreateUnknown);
		}

		public int SetFiltergraph(IGraphBuilder graph)
		{
			return 0;
		}

		public int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid interfaceId, out object found)
		{
			found = interfaceId == typeof(IAMStreamConfig).GUID ? filter as IAMStreamConfig : null;
			// E_NOINTERFACE when the filter has no such interface.
			return found != null ? 0 : unchecked((int)0x80004002);
		}

		public int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer)
		{
			var grabber = (SampleGrabber)renderer;
			((VideoInputFilter)source).Connect(grabber);
			grabber.Connect((VideoInputFilter)source);
			return 0;
		}
	}

	public class SampleGrabber : StandInComObject, ISampleGrabber, IBaseFilter
	{
		private Guid subType;
		private VideoInputFilter source;
		private ISampleGrabberCB callback;
		private int whichMethod;

		static SampleGrabber()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(CreateUnknown);
		}

		public int SetMediaType(AMMediaType mediaType)
		{
			subType = mediaType.subType;
			return 0;
		}

		public int GetConnectedMediaType(AMMediaType mediaType)
		{
			if (source == null)
			{
				// VFW_E_NOT_CONNECTED
				return unchecked((int)0x80040209);
			}
			mediaType.majorType = MediaType.Video;
			mediaType.subType = subType;
			mediaType.formatType = FormatType.VideoInfo;
			mediaType.formatPtr = source.GetVideoInfo().ToCoTaskMem();
			return 0;
		}

		public int SetCallback(ISampleGrabberCB callback, int whichMethod)
		{
			this.callback = callback;
			this.whichMethod = whichMethod;
			return 0;
		}

		internal void Connect(VideoInputFilter source)
		{
			this.source = source;
		}

		/// <summary>
		/// Hands a frame to the callback; only BufferCB (method 1) is served.
		/// </summary>
		internal void Deliver(double sampleTime, IntPtr buffer, int bufferLength)
		{
			if (callback != null && whichMethod == 1)
			{
				callback.BufferCB(sampleTime, buffer, bufferLength);
			}
		}
	}

	/// <summary>
	/// The camera: a folder of image files.
	/// </summary>
	public class VideoInputFilter : StandInComObject, IBaseFilter, IAMStreamConfig
	{
		private static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpeg", ".jpg", ".png" };

		private readonly string folder;
		private readonly ManualResetEvent stopping = new ManualResetEvent(false);
		private SampleGrabber grabber;
		private Thread thread;
		private int width = 640;
		private int height = 480;
		private long averageTimePerFrame = 333333;

		static VideoInputFilter()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(CreateUnknown);
		}

		internal VideoInputFilter(string folder)
		{
			this.folder = folder;
		}

		/// <summary>
		/// The image files of a folder in name order; none when the folder is not set or missing.
		/// </summary>
		internal static string[] FindFrames(string folder)
		{
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				return new string[0];
			}
			return Directory.GetFiles(folder)
				.Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
				.OrderBy(file => file, StringComparer.Ordinal)
				.ToArray();
		}

		public int GetFormat(out AMMediaType mediaType)
		{
			mediaType = new AMMediaType
			{
				majorType = MediaType.Video,
				subType = MediaSubType.RGB24,
				formatType = FormatType.VideoInfo,
				formatPtr = GetVideoInfo().ToCoTaskMem()
			};
			return 0;
		}

		public int SetFormat(AMMediaType mediaType)
		{
			var info = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
			width = info.BmiHeader.Width;
			height = info.BmiHeader.Height;
			averageTimePerFrame = info.AvgTimePerFrame;
			return 0;
		}

		internal VideoInfoHeader GetVideoInfo()
		{
			var info = new VideoInfoHeader { AvgTimePerFrame = averageTimePerFrame };
			info.BmiHeader.Width = width;
			info.BmiHeader.Height = height;
			info.BmiHeader.BitCount = 24;
			return info;
		}

		internal void Connect(SampleGrabber grabber)
		{
			this.grabber = grabber;
		}

		internal void Run()
		{
			if (thread == null)
			{
				stopping.Reset();
				thread = new Thread(StreamFrames) { IsBackground = true, Name = "Video input" };
				thread.Start();
			}
		}

		internal void Stop()
		{
			if (thread != null)
			{
				stopping.Set();
				thread.Join();
				thread = null;
			}
		}

		/// <summary>
		/// Draws each image scaled to the frame size and hands it on as DirectShow's RGB24 layout:
		/// rows of width * 3 bytes padded to a multiple of 4, in blue, green, red order, bottom row
		/// first.
		/// </summary>
		private void StreamFrames()
		{
			int rowLength = ((width * 3) + 3) & ~3;
			byte[] buffer = new byte[rowLength * height];
			GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				using (var frame = new Bitmap(width, height, PixelFormat.Format24bppRgb))
				{
					string[] files = FindFrames(folder);
					long frameNumber = 0;
					do
					{
						using (Image image = Image.FromFile(files[frameNumber % files.Length]))
						using (Graphics graphics = Graphics.FromImage(frame))
						{
							graphics.DrawImage(image, 0, 0, width, height);
						}
						BitmapData data = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
						for (int y = 0; y < height; y++)
						{
							Marshal.Copy(data.Scan0 + (y * data.Stride), buffer, (height - 1 - y) * rowLength, rowLength);
						}
						frame.UnlockBits(data);
						grabber.Deliver(frameNumber * averageTimePerFrame / 1e7, pinned.AddrOfPinnedObject(), buffer.Length);
						++frameNumber;
					}
					while (!stopping.WaitOne(TimeSpan.FromTicks(averageTimePerFrame)));
				}
			}
			finally
			{
				pinned.Free();
			}
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// Represents the video capture device which takes pictures.
	/// </summary>
	public sealed class CaptureDevice : ISampleGrabberCB, IDisposable
	{
		#region Fields and Properties
		#region Instance
		#region Public Properties

		private readonly int framesPerSecond;
		private readonly int width;
		private readonly int height;

		/// <summary>
		/// The width of each image captured in pixels.
		/// </summary>
		public int Width { get { return width; } }

		/// <summary>
		/// The height of each image captured in pixels.
		/// </summary>
		public int Height { get { return height; } }

		/// <summary>
		/// Gets the stride of the image.
		/// </summary>
		public int Stride { get { return stride; } }
		#endregion
		#region Private Fields

		private IFilterGraph2 filterGraph;
		private IMediaControl mediaControl;
		/// <summary>
		/// Signalled by the sample callbacks when a frame has been copied, and waited on by
		/// GetImage.
		/// </summary>
		private ManualResetEvent pictureReadyEvent;

		/// <summary>
		/// Volatile because the DirectShow callbacks run on a streaming thread while GetImage runs
		/// on the caller's thread. False means the next frame is wanted.
		/// </summary>
		private volatile bool isCaptured;
		private bool isRunning;

		private IntPtr imageBuffer = IntPtr.Zero;
		private int stride;

		/// <summary>
		/// Counts frames that arrive through BufferCB while no capture is pending.
		/// </summary>
		private int dropped;

		#endregion
		#endregion
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="CaptureDevice"/>.
		/// </summary>
		/// <param name="deviceIndex">Index of the camera to capture from.</param>
		/// <param name="framesPerSecond">The actual number of frames per second that the device uses.</param>
		/// <param name="width">The image capture width in pixels.</param>
		/// <param name="height">The image capture height in pixels.</param>
		public CaptureDevice(int deviceIndex, int framesPerSecond, int width, int height)
		{
			if (deviceIndex < 0)
			{
				throw new ArgumentOutOfRangeException("deviceIndex");
			}
			if (framesPerSecond <= 0)
			{
				throw new ArgumentOutOfRangeException("framesPerSecond");
			}
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException("width");
			}
			if (height <= 0)
			{
				throw new ArgumentOutOfRangeException("height");
			}

			this.framesPerSecond = framesPerSecond;
			this.width = width;
			this.height = height;

			DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			// The index is zero-based, so it must be less than the number of devices found.
			if (deviceIndex + 1 > devices.Length)
			{
				throw new DeviceNotFoundException();
			}

			try
			{
				DsDevice chosenDevice = devices[deviceIndex];
				this.BuildCaptureGraph(chosenDevice);

				pictureReadyEvent = new ManualResetEvent(false);
				// Starting as true makes the callbacks ignore frames until GetImage asks for one.
				this.isCaptured = true;
				this.isRunning = false;
			}
			catch
			{
				// Releases whatever part of the graph was built before the failure, then rethrows
				// the original error.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Finalizes the <see cref="CaptureDevice"/>.
		/// </summary>
		~CaptureDevice()
		{
			// The finalizer may run after Dispose has already run; the null checks keep the
			// cleanup from repeating.
			Dispose();
		}

		/// <summary>
		/// Releases any blocks of memory, exposed interfaces, or any other instance that must be disposed.
		/// </summary>
		public void Dispose()
		{
			this.CloseInterfaces();
			if (pictureReadyEvent != null)
			{
				pictureReadyEvent.Close();
				pictureReadyEvent = null;
			}
		}
		#endregion

		#region Methods
		#region Public Methods

		/// <summary>
		/// Takes an image from the camera and gets a pointer to the captured image data.
		/// </summary>
		/// <returns>A pointer to the memory holding the captured image.</returns>
		public IntPtr GetImage()
		{
			// allocate memory for the data place it in imageBuffer
			imageBuffer = Marshal.AllocCoTaskMem(stride * height);

			// The caller owns the returned memory and must free it with FreeCoTaskMem, as
			// NativeBitmap does. If this method fails, it frees the memory itself.
			try
			{
				// The event is reset before isCaptured is cleared, so a signal from an earlier
				// frame cannot satisfy this wait.
				pictureReadyEvent.Reset();
				this.isCaptured = false;

				// resume running the graph - the picture will be grabbed automatically
				this.Start();

				// and wait for it to show up (5 second maximum)
				if (!pictureReadyEvent.WaitOne(5000, false))
				{
					throw new TimeoutException();
				}
			}
			catch
			{
				// No frame is wanted any more, so the callbacks leave the freed memory alone.
				this.isCaptured = true;
				Marshal.FreeCoTaskMem(imageBuffer);
				throw;
			}
			return imageBuffer;
		}
		#endregion
		#region Public Methods - Interface Overrides

		/// <summary>
		/// Starts the video device.
		/// </summary>
		public void Start()
		{
			if (!this.isRunning)
			{
				DsError.ThrowExceptionForHR(mediaControl.Run());
				this.isRunning = true;
			}
		}

		/// <summary>
		/// Pauses the video device.
		/// </summary>
		public void Pause()
		{
			if (this.isRunning)
			{
				DsError.ThrowExceptionForHR(mediaControl.Pause());
				this.isRunning = false;
			}
		}

		/// <summary>
		/// DirectShow callback that will be called to capture a bitmap buffer from a video stream.
		/// </summary>
		/// <param name="sampleTime">The sample time for this frame.</param>
		/// <param name="mediaSample">The <see cref="IMediaSample"/> for this frame.</param>
		/// <exception cref="Exception">Thrown when the <see cref="IMediaSample"/> is an unexpected size.</exception>
		int ISampleGrabberCB.SampleCB(double sampleTime, IMediaSample mediaSample)
		{
			// Only the first frame after a request is copied; later frames are released without
			// use.
			if (!this.isCaptured)
			{
				this.isCaptured = true;
				IntPtr buffer;
				mediaSample.GetPointer(out buffer);
				// The sample may be smaller than stride * height; only its own bytes are copied.
				if (mediaSample.GetSize() > (stride * height))
				{
					throw new Exception("Buffer is wrong size");
				}
				MoveMemory(imageBuffer, buffer, mediaSample.GetSize());
				pictureReadyEvent.Set();
			}

			Marshal.ReleaseComObject(mediaSample);
			return 0;
		}

		/// <summary>
		/// DirectShow callback that will be called to capture an image buffer from a video stream.
		/// </summary>
		/// <param name="sampleTime">The sample time for this frame.</param>
		/// <param name="buffer">A pointer to the memory buffer that contains the image. Do Not Free it.</param>
		/// <param name="bufferLength">The length of the buffer in bytes.</param>
		int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr buffer, int bufferLength)
		{
			if (!isCaptured)
			{
				// The frame is copied only if it fits within the stride * height bytes that
				// GetImage allocated, and only its own bufferLength bytes are read.
				if (bufferLength <= (stride * height))
				{
					MoveMemory(imageBuffer, buffer, bufferLength);
				}
				else
				{
					throw new NotImplementedException("Buffer is wrong size");
				}
				isCaptured = true;
				pictureReadyEvent.Set();
			}
			else
			{
				dropped += 1;
			}

			return 0;
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// The graph is capture filter, then sample grabber. The helper COM objects are released in
		/// finally, while the graph itself keeps references to the filters it holds.
		/// </summary>
		private void BuildCaptureGraph(DsDevice device)
		{
			ISampleGrabber sampleGrabber = null;
			IBaseFilter captureFilter = null;
			ICaptureGraphBuilder2 captureGraphBuilder = null;

			this.filterGraph = (IFilterGraph2)new FilterGraph();

			mediaControl = this.filterGraph as IMediaControl;

			try
			{
				//Create Graph Builder and Sample Grabber
				captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
				sampleGrabber = (ISampleGrabber)new SampleGrabber();

				//Initialize CaptureGraphBuilder with our Graph
				DsError.ThrowExceptionForHR(captureGraphBuilder.SetFiltergraph((IGraphBuilder)this.filterGraph));
				// The capture filter must be in the graph before SetConfigParameters can find its
				// stream configuration.
				DsError.ThrowExceptionForHR(this.filterGraph.AddSourceFilterForMoniker(device.Mon, null, "Video input", out captureFilter));
				IBaseFilter grabberBase = (IBaseFilter)sampleGrabber;
				// The grabber's media type must be set before it is connected; otherwise
				// RenderStream may negotiate a format other than RGB24.
				this.ConfigureGrabber(sampleGrabber);
				DsError.ThrowExceptionForHR(filterGraph.AddFilter(grabberBase, "DirectShow.NET grabber"));

				//Configure capture settings
				this.SetConfigParameters(captureGraphBuilder, captureFilter);

				// Size information can only be read after this connection, because
				// GetConnectedMediaType needs a connected pin.
				DsError.ThrowExceptionForHR(captureGraphBuilder.RenderStream(PinCategory.Capture, MediaType.Video, captureFilter, null, grabberBase));

				//Store size information
				this.SaveSizeInfo(sampleGrabber);
			}
			finally
			{
				if (captureFilter != null)
				{
					Marshal.ReleaseComObject(captureFilter);
					captureFilter = null;
				}
				if (sampleGrabber != null)
				{
					Marshal.ReleaseComObject(sampleGrabber);
					sampleGrabber = null;
				}
				if (captureGraphBuilder != null)
				{
					Marshal.ReleaseComObject(captureGraphBuilder);
					captureGraphBuilder = null;
				}
			}
		}

		private void SaveSizeInfo(ISampleGrabber grabber)
		{
			var mediaType = new AMMediaType();
			DsError.ThrowExceptionForHR(grabber.GetConnectedMediaType(mediaType));

			if ((mediaType.formatType != FormatType.VideoInfo) || (mediaType.formatPtr == IntPtr.Zero))
			{
				throw new NotSupportedException("The grabber media format is unknown.");
			}

			var videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));

			// Example: width 640 at 24 bits per pixel gives 640 * 3 = 1920 bytes per row. Rows are
			// padded to a 4-byte boundary, as in every DIB.
			stride = ((width * (videoInfoHeader.BmiHeader.BitCount / 8)) + 3) & ~3;

			DsUtils.FreeAMMediaType(mediaType);
			mediaType = null;
		}

		private void ConfigureGrabber(ISampleGrabber grabber)
		{
			AMMediaType mediaType = new AMMediaType()
			{
				majorType = MediaType.Video,
				subType = MediaSubType.RGB24,
				formatType = FormatType.VideoInfo
			};

			DsError.ThrowExceptionForHR(grabber.SetMediaType(mediaType));

			DsUtils.FreeAMMediaType(mediaType);
			mediaType = null;

			// The 1 selects BufferCB as the callback; SampleCB is not used with this setting.
			DsError.ThrowExceptionForHR(grabber.SetCallback(this, 1));
		}

		private void SetConfigParameters(ICaptureGraphBuilder2 graphBuilder, IBaseFilter baseFilter)
		{
			object streamConfigObject;
			graphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, baseFilter, typeof(IAMStreamConfig).GUID, out streamConfigObject);

			var streamConfig = streamConfigObject as IAMStreamConfig;
			if (streamConfig == null)
			{
				throw new NotImplementedException("Failed to get the stream configuration.");
			}

			AMMediaType mediaType;
			DsError.ThrowExceptionForHR(streamConfig.GetFormat(out mediaType));

			var info = new VideoInfoHeader();
			Marshal.PtrToStructure(mediaType.formatPtr, info);
			// The frame time is in 100-nanosecond units, so 30 fps gives 10000000 / 30 = 333333.
			info.AvgTimePerFrame = 10000000 / this.framesPerSecond;
			info.BmiHeader.Width = this.width;
			info.BmiHeader.Height = this.height;
			Marshal.StructureToPtr(info, mediaType.formatPtr, false);

			DsError.ThrowExceptionForHR(streamConfig.SetFormat(mediaType));

			DsUtils.FreeAMMediaType(mediaType);
			mediaType = null;
		}

		private void CloseInterfaces()
		{
			if (mediaControl != null)
			{
				// The graph is stopped before it is released, so the callbacks stop before the
				// objects they use go away.
				mediaControl.Stop();
				mediaControl = null;
				this.isRunning = false;
			}

			if (filterGraph != null)
			{
				Marshal.ReleaseComObject(filterGraph);
				filterGraph = null;
			}
		}
		#endregion

		#region DLLImports

		/// <summary>
		/// RtlMoveMemory handles overlapping source and destination; here the length is the
		/// frame's own size, at most stride * height.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern void MoveMemory(IntPtr destination, IntPtr source, [MarshalAs(UnmanagedType.U4)] int length);
		#endregion
		#endregion
	}
}

// Stand-in for DirectShowLib and the webcam: the DirectShow interfaces that CaptureDevice calls,
// as ordinary C# interfaces. There is no DirectShow, COM or camera on this host.
using System;

namespace DirectShowLib
{
	/// <summary>
	/// Declares no members here, unlike DirectShowLib's IBaseFilter, a COM interface that carries
	/// filter methods such as Run, Stop and EnumPins.
	/// </summary>
	public interface IBaseFilter
	{
	}

	public interface IGraphBuilder
	{
	}

	public interface IFilterGraph2 : IGraphBuilder
	{
		int AddSourceFilterForMoniker(string moniker, object bindContext, string name, out IBaseFilter filter);

		int AddFilter(IBaseFilter filter, string name);
	}

	public interface IMediaControl
	{
		int Run();

		int Pause();

		int Stop();
	}

	public interface ICaptureGraphBuilder2
	{
		int SetFiltergraph(IGraphBuilder graph);

		int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid interfaceId, out object found);

		int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer);
	}

	public interface ISampleGrabber
	{
		int SetMediaType(AMMediaType mediaType);

		int GetConnectedMediaType(AMMediaType mediaType);

		int SetCallback(ISampleGrabberCB callback, int whichMethod);
	}

	public interface ISampleGrabberCB
	{
		int SampleCB(double sampleTime, IMediaSample mediaSample);

		int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
	}

	public interface IMediaSample
	{
		int GetPointer(out IntPtr buffer);

		int GetSize();
	}

	public interface IAMStreamConfig
	{
		int GetFormat(out AMMediaType mediaType);

		int SetFormat(AMMediaType mediaType);
	}
}

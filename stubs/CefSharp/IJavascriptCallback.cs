// Stand-in for CefSharp's IJavascriptCallback (CefSharp is not served here): the callback that a
// web page hands to a .NET function it calls, with only the members the add-in uses.
namespace CefSharp;

public interface IJavascriptCallback : IDisposable
{
    bool IsDisposed { get; }

    bool CanExecute { get; }

    Task ExecuteAsync(params object[] parms);
}

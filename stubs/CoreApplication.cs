// Stand-in for the UWP host's Windows.ApplicationModel.Core: CoreApplication.Run runs the view
// that its source makes. Only what Program.cs needs.
namespace Windows.ApplicationModel.Core
{
    public interface IFrameworkView
    {
        void Run();
    }

    public interface IFrameworkViewSource
    {
        IFrameworkView CreateView();
    }

    public static class CoreApplication
    {
        public static void Run(IFrameworkViewSource viewSource)
        {
            // Only Run is called; the real host also calls Initialize, SetWindow, Load and
            // Uninitialize.
            viewSource.CreateView().Run();
        }
    }
}

// Stand-in for WPF's PresentationCore (test runs under Mono only): just the type the PxMeasure tool
// classes need to load.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

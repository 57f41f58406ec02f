// Plain stand-in for the renderer; mpv shows video in its own window.
using System.Windows.Controls;
using System.Windows.Media;

namespace libmpv.Host;

public class VideoView : Border
{
    public VideoView()
    {
        Background = Brushes.Black;
    }
}

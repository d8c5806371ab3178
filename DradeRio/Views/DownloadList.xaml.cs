using System.Windows;
using System.Windows.Controls;

namespace DradeRio.Views;
/// <summary>
/// Interaction logic for DownloadList.xaml
/// </summary>
public partial class DownloadList : UserControl
{
    private bool AutoScrollVoortgang = true;

    public DownloadList()
    {
        InitializeComponent();
    }

    private void VoortgangLogScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // An unchanged extent height means the user scrolled, so auto scroll follows whether the
        // view was left at the bottom.
        if (e.ExtentHeightChange == 0)
        {   // Content unchanged : user scroll event
            if (VoortgangLogScroller.VerticalOffset == VoortgangLogScroller.ScrollableHeight)
            {   // Scroll bar is in bottom
                // Set auto scroll mode
                AutoScrollVoortgang = true;
            }
            else
            {   // Scroll bar isn't in bottom
                // Unset auto scroll mode 
                AutoScrollVoortgang = false;
            }
        }

        // Content scroll event : auto scroll eventh
        if (AutoScrollVoortgang && e.ExtentHeightChange != 0)
        {   // Content changed and auto scroll mode set
            // Autoscroll
            VoortgangLogScroller.ScrollToVerticalOffset(VoortgangLogScroller.ExtentHeight);
        }
    }
}

/*
 * Builds the tabbed page by loading its declared UI through InitializeComponent, with no other
 * setup.
 */
using MideTra.Models;
using MideTra.Services;

namespace MideTra.Pages
{
    public partial class SiparisSevkPage : TabbedPage
    {
        public SiparisSevkPage()
        {
            InitializeComponent();
        }
    }
}

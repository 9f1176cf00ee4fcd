using MideTra.Models;
using MideTra.Pages;

namespace MideTra.Pages
{
    public partial class TeklifPage : TabbedPage
    {
    }
}

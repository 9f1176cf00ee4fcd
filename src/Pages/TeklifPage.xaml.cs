using Microsoft.Maui.Controls;

namespace MideTra.Pages;
public partial class TeklifPage : TabbedPage
{
}

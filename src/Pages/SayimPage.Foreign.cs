/*
 * Builds a two-tab page where each tab wraps a different list page together with the current
 * panel's BuroID.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using MideTra.Pages.Sayim;
using MideTra.Services;

namespace MideTra.Pages;

public partial class SayimPage : TabbedPage
{

    public SayimPage()
    {
        InitializeComponent();
        // PanelHelper.panel must be set before construction, because a null panel throws here.
        this.Children.Add(new SayimTab(PanelHelper.panel!.BuroID, new SayimListPage()) { Title = "Sayımımdakiler" });
        this.Children.Add(new SayimTab(PanelHelper.panel!.BuroID, new MissingSayimPage()) { Title = "Çerçevede Olmayanlar" });
    }
}

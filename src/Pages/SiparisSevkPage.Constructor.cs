/*
 * Builds the tabbed page by calling the generated InitializeComponent, which creates the content
 * declared in the page's XAML.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using MideTra.Models;
using Microcharts;
using SkiaSharp;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.ApplicationModel;
using SkiaSharp.Views.Maui;

namespace MideTra.Pages;

public partial class SiparisSevkPage : TabbedPage
{
    public SiparisSevkPage()
    {
        // This must run before any code touches the page's named controls, which stay null until
        // it has run.
        InitializeComponent();
    }
}

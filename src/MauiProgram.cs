using Microcharts.Maui;
using Microsoft.Extensions.Logging;
using MideTra.Services;
using SkiaSharp.Views.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;
using ZXing.Net.Maui;
using Microsoft.Maui.Platform;
using SQLite;
using MideTra.Models;

namespace MideTra;

public static class MauiProgram
{
   

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("fa-solid-900.ttf", "FontAwesome");
            })
            .UseSkiaSharp(true)
            .UseMicrocharts()
             .UseBarcodeReader()
            .UseBarcodeReader()
            .UseBarcodeReader();

        builder.UseSkiaSharp()
            .UseBarcodeReader()
            .Services
            .AddMaps()
         
            ;

#if DEBUG
        builder.Logging.AddDebug();
#endif

        return builder.Build();
    }


}

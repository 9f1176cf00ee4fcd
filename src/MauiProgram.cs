using CommunityToolkit.Maui;
using Microcharts.Maui;
using Microsoft.Extensions.Logging;
using MideTra.Services;
using MideTra.ViewModels;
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
            // API Ayarları için görünüm modeli
            .AddTransient<ApiSettingsPageViewModel>()
            .AddSingleton<ServiceConnection>()
            // Giriş sayfası için görünüm modeli
            .AddTransient<LoginPageViewModel>()
            // Ana sayfa için görünüm modeli
            .AddTransient<MainCompanyPageViewModel>()
            // Barkod Okuyucu için görünüm modeli
            .AddTransient<BarcodeScannerViewModel>()
            // Geçmiş hareketler için görünüm modeli
            .AddTransient<TransactionHistoryViewModel>()
            .AddTransient<NewTransactionPageViewModel>()
            .AddTransient<PrinterSettingsPageViewModel>()
         
            ;

#if DEBUG
        builder.Logging.AddDebug();
#endif

        return builder.Build();
    }


}

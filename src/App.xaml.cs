/*
 * Opens one shared SQLite connection on demand, makes sure its tables exist, and picks the first
 * page at startup. The constructor sets the PDF font resolver and logs unhandled exceptions. It
 * then shows the shell and starts the stored-settings check without awaiting it. That check later
 * replaces the main page with the login page when an API URL is saved, or with the API settings
 * page when none is. Every later read of Database also checks the printer table again.
 */
using MideTra.Models;
using MideTra.Pages;
using Microsoft.Maui.Controls;
using SQLite;
using System.Threading.Tasks;
using System.IO;
using System;
using PdfSharpCore.Fonts;
using MideTra.Helpers;

namespace MideTra
{
    public partial class App : Application
    {
        /// <summary>
        /// Created on the first read of Database and kept for the life of the process; nothing in
        /// this class resets it.
        /// </summary>
        private static SQLiteAsyncConnection _database;

        public static SQLiteAsyncConnection Database
        {
            get
            {
                if (_database == null)
                {
                    // The Wait calls block the calling thread until all three tables exist, so the
                    // first read of Database is synchronous.
                    _database = new SQLiteAsyncConnection(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "norvelia.db3"));

                    _database.CreateTableAsync<Settings>().Wait();
                    _database.CreateTableAsync<LastLoginInfo>().Wait();
                    _database.CreateTableAsync<LastUsedPrinter>().Wait();
                }
                else
                {
                    // After the first read, only the printer table is checked. If the lookup finds
                    // no columns or throws, the table is created again, and an error from that
                    // call reaches the caller.
                    try
                    {
                        // Veritabanındaki `LastUsedPrinter` tablosu olup olmadığını kontrol et
                        var tableInfo = _database.GetTableInfoAsync("LastUsedPrinter").Result;

                        // Eğer tablo bulunmuyorsa, tabloyu yeniden oluştur
                        if (tableInfo == null || tableInfo.Count == 0)
                        {
                            _database.CreateTableAsync<LastUsedPrinter>().Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Eğer tablo kontrolü sırasında hata oluşursa tabloyu oluştur
                        Console.WriteLine("Error while checking or creating table: " + ex.Message);
                        _database.CreateTableAsync<LastUsedPrinter>().Wait();
                    }
                }

                return _database;
            }
        }

        public App()
        {
            InitializeComponent();

            // PDFSharp'ın global font ayarını özel FontResolver ile yapılandırın
            GlobalFontSettings.FontResolver = CustomFontResolver.Instance;

            // Genel exception yakalayıcı
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                var ex = e.ExceptionObject as Exception;
                Console.WriteLine("Unhandled Exception: " + ex?.Message);
            };


            // Speech-to-Text Servisi kontrolü
            var speechToTextService = DependencyService.Get<ISpeechToText>();
            if (speechToTextService == null)
            {
                Console.WriteLine("ISpeechToText servisi bulunamadı.");
            }
            else
            {
                Console.WriteLine("ISpeechToText servisi başarıyla bulundu.");
            }


            // Ana sayfayı başlat
            MainPage = new AppShell();
            // Not awaited, so the constructor returns with the shell showing. The method handles
            // its own errors.
            CheckAndSetMainPageAsync();
           
        }

        private async Task CheckAndSetMainPageAsync()
        {
            try
            {
                var settings = await Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
                {
                    // Copies the saved URL into a static field on ApiSettingsPage before the login
                    // page is shown.
                    ApiSettingsPage.APIURL = settings.ApiUrl;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = new NavigationPage(new LoginPage());
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = new NavigationPage(new ApiSettingsPage());
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure while reading settings leaves the shell as the main page and shows
                // only a generic alert.
                await Current.MainPage.DisplayAlert("Hata", "Bir hata oluştu.", "Tamam");
            }
        }



    }
}

/*
 * Shows a chat screen. When the page appears, it fills the bound Messages collection with the
 * current user's recent chats. After a user is picked from the company's user list, it replaces
 * that collection with the conversation fetched for that receiver. Every request gets its client
 * from CreateHttpClient, which adds the user name, license number and company name as headers.
 * Sending posts a multipart form with the sender, receiver, text and any file picked earlier; on
 * success the message is appended locally and scrolled into view. Loading and sending both need
 * _receiverId to be set first.
 */
using Microsoft.Maui.Controls;
using MideTra.Models;
using System.Collections.ObjectModel;
using System.Net.Http.Json;

namespace MideTra.Pages;

public partial class ChatPage : ContentPage
{
    private readonly string _currentUserId;
    /// <summary>
    /// Null until a user is chosen in OnSelectUserClicked, and while it is null or empty
    /// LoadMessages and OnSendMessageClicked stop with a warning. It holds the chosen user's
    /// KULLANICIADI value.
    /// </summary>
    private string _receiverId;
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _sirketAdi;
    public ObservableCollection<MessageModel> Messages { get; set; }
    /// <summary>
    /// The value is read when the page instance is constructed, so a later change to
    /// ApiSettingsPage.APIURL does not reach a page that is already open.
    /// </summary>
    private readonly string _apiUrl = ApiSettingsPage.APIURL;
    /// <summary>
    /// Set by OnSendFileClicked and read by OnSendMessageClicked; a cancelled pick leaves it null.
    /// </summary>
    FileResult selectedFileResult;
    public ChatPage(string currentUserId, string kullaniciAdi, string lisansNumarasi, string sirketAdi)
    {
        InitializeComponent();
        _currentUserId = currentUserId;
        _kullaniciAdi = currentUserId;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        Messages = new ObservableCollection<MessageModel>();
        // Binding to the page itself lets the XAML bindings resolve against the page's public
        // members, such as Messages.
        BindingContext = this;
    }

    /// <summary>
    /// Runs each time the page appears, so coming back to it reloads the recent chats and replaces
    /// whatever conversation was shown.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // En son mesajlaşılan sohbetleri yükle
        await LoadRecentChats();
    }

    /// <summary>
    /// A new client is built for each request, and the caller's using block disposes it.
    /// </summary>
    private HttpClient CreateHttpClient()
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.Add("kullaniciAdi", _kullaniciAdi);
        client.DefaultRequestHeaders.Add("lisansNumarasi", _lisansNumarasi);
        client.DefaultRequestHeaders.Add("sirketAdi", _sirketAdi);
        return client;
    }

    /// <summary>
    /// A failed request shows an alert and leaves Messages as it was, and a successful response
    /// whose body deserialises to null also leaves it unchanged.
    /// </summary>
    private async Task LoadRecentChats()
    {
        using (var client = CreateHttpClient())
        {
            var response = await client.GetAsync($"{_apiUrl}/api/Message/GetRecentChats/{_currentUserId}");
            if (response.IsSuccessStatusCode)
            {
                var chats = await response.Content.ReadFromJsonAsync<List<MessageModel>>();
                if (chats != null)
                {
                    Messages.Clear();
                    foreach (var chat in chats)
                    {
                        Messages.Add(chat);
                    }
                    // CollectionView'a mesajları bağla
                    MessagesCollectionView.ItemsSource = Messages;
                }
            }
            else
            {
                await DisplayAlert("Hata", "Mesaj geçmişi alınamadı.", "Tamam");
            }
        }
    }

    // Kullanıcı Seçme Butonu Tıklama Olayı
    private async void OnSelectUserClicked(object sender, EventArgs e)
    {
        using (var client = CreateHttpClient())
        {
            // The company name is escaped for the query string, and a null company name becomes an
            // empty parameter.
            var response = await client.GetAsync($"{_apiUrl}/api/Kullanicilar/GetKullanicilarBySirket?sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
            if (response.IsSuccessStatusCode)
            {
                var users = await response.Content.ReadFromJsonAsync<List<UserSecModel>>();
                if (users != null && users.Any())
                {
                    var userNames = users.Select(u => u.KULLANICIADI).ToArray();
                    // The check below skips the cancel text as well as null or empty results, so
                    // only a real user name goes on.
                    var selectedUser = await DisplayActionSheet("Mesaj göndermek için kullanıcı seçin", "İptal", null, userNames);
                    if (!string.IsNullOrEmpty(selectedUser) && selectedUser != "İptal")
                    {
                        // If two users share a name, the first match wins.
                        var selectedUserObj = users.FirstOrDefault(u => u.KULLANICIADI == selectedUser);
                        if (selectedUserObj != null)
                        {
                            _receiverId = selectedUserObj.KULLANICIADI;
                            await LoadMessages();
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Bilgi", "Kullanıcı listesi alınamadı veya kullanıcı yok.", "Tamam");
                }
            }
            else
            {
                await DisplayAlert("Hata", "Kullanıcıları alırken bir hata oluştu.", "Tamam");
            }
        }
    }

    private async Task LoadMessages()
    {
        // With no receiver the list is cleared before the warning, so the previous conversation is
        // not left on screen.
        if (string.IsNullOrEmpty(_receiverId))
        {
            Messages.Clear();
            await DisplayAlert("Uyarı", "Lütfen önce bir kullanıcı seçin.", "Tamam");
            return;
        }

        // A failed request returns an empty list, which clears the view; only a null body leaves
        // the old messages in place.
        var messages = await GetMessagesAsync();

        if (messages != null)
        {
            // Update isIncoming based on senderId
            foreach (var msg in messages)
            {
                // For example, with _kullaniciAdi "u1", a message whose SenderId is "u1" is
                // outgoing and one from "u2" is incoming.
                msg.IsIncoming = msg.SenderId != _kullaniciAdi;
            }

            Messages.Clear();
            foreach (var msg in messages)
            {
                Messages.Add(msg);
            }

            // CollectionView'a mesajları bağla
            MessagesCollectionView.ItemsSource = Messages;
        }
    }

    private async Task<List<MessageModel>?> GetMessagesAsync()
    {
        using (var client = CreateHttpClient())
        {
            // Only the receiver goes into the URL; the current user reaches the server only
            // through the headers set in CreateHttpClient.
            var response = await client.GetAsync($"{_apiUrl}/api/Message/GetMessages/{_receiverId}");

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<List<MessageModel>>();
            }
            else
            {
                return new List<MessageModel>();
            }
        }
    }

    // Mesaj Gönderme Butonu Tıklama Olayı
    private async void OnSendMessageClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(_receiverId))
        {
            await DisplayAlert("Uyarı", "Lütfen önce bir kullanıcı seçin.", "Tamam");
            return;
        }

        var messageContent = MessageEntry.Text;

        // An empty Entry is rejected here, but text made only of whitespace passes through.
        if (string.IsNullOrEmpty(messageContent))
        {
            await DisplayAlert("Uyarı", "Göndermek istediğiniz mesajı girin.", "Tamam");
            return;
        }

        var content = new MultipartFormDataContent();
        content.Add(new StringContent(_currentUserId), "SenderId");
        content.Add(new StringContent(_receiverId), "ReceiverId");
        content.Add(new StringContent(messageContent), "MessageContent");

        // The file from the last pick goes with this message; it is cleared once the message is
        // sent, so later messages go without it.
        if (selectedFileResult != null)
        {
            // The file is opened only now, when the message is sent, not at the time it was
            // picked.
            Stream stream = await selectedFileResult.OpenReadAsync();
            content.Add(new StreamContent(stream), "File", selectedFileResult.FileName);
        }

        // The try covers the request and the UI updates that follow it, but not the file opening
        // above, so a failure there is not caught here.
        try
        {
            using (var client = CreateHttpClient())
            {
                var response = await client.PostAsync($"{_apiUrl}/api/Message/SendMessage", content);
                if (response.IsSuccessStatusCode)
                {
                    // Yeni mesajı ekleme
                    var newMessage = new MessageModel
                    {
                        Content = messageContent,
                        Timestamp = DateTime.Now,
                        IsIncoming = false // Giden mesaj
                    };
                    // The message is added locally with the current local time instead of reloading
                    // from the server.
                    Messages.Add(newMessage);

                    MessageEntry.Text = string.Empty;
                    selectedFileResult = null;

                    // The short pause lets the CollectionView take in the added item before
                    // ScrollTo looks for it.
                    await Task.Delay(100);

                    // En son mesaja kaydır
                    if (Messages.Any())
                    {
                        // Scrolls to the exact object that was just added to Messages.
                        MessagesCollectionView.ScrollTo(newMessage, position: ScrollToPosition.End);
                    }
                }
                else
                {
                    // The server's response body is shown in the alert exactly as received.
                    var error = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", $"Mesaj gönderilemedi: {error}", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Mesaj gönderilirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    // Dosya Gönderme Butonu Tıklama Olayı
    private async void OnSendFileClicked(object sender, EventArgs e)
    {

        // Picking again replaces the earlier choice, and cancelling sets it to null, which drops
        // any file picked before.
        selectedFileResult = await FilePicker.PickAsync();

        if (selectedFileResult == null)
        {
            await DisplayAlert("Uyarı", "Dosya seçimi iptal edildi.", "Tamam");
            return;
        }

        await DisplayAlert("Başarılı", $"Dosya seçildi: {selectedFileResult.FileName}", "Tamam");
    }
}

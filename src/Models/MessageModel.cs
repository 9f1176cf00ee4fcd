// -- Models/MessageModel.cs dosyası --

using Microsoft.AspNetCore.Http;
using System;

namespace MideTra.Models
{
    /// <summary>
    /// IFormFile comes from ASP.NET Core. File holds the upload, and FilePath holds where it ended
    /// up on the server.
    /// </summary>
    public class SendMessageModel
    {
        public string SenderId { get; set; }      // Giriş yapan kullanıcı ID'si
        public string? ReceiverId { get; set; }    // Mesajın gideceği kullanıcı ID'si
        public string MessageContent { get; set; } // Mesaj içeriği
        public IFormFile? File { get; set; }       // Gönderilecek ek dosya
        public string? FilePath { get; set; }      // Server'a kaydedilen sunucu dosya yolu
    }

    public class MessageModel
    {
        public int Id { get; set; }
        public string? SenderId { get; set; }
        public string? SenderName { get; set; }
        public string? ReceiverId { get; set; }
        public string? Content { get; set; }
        public string? FilePath { get; set; }
        public bool IsRead { get; set; }
        public DateTime Timestamp { get; set; }

        // Client tarafında, gelen mesaj mı?
        public bool IsIncoming { get; set; }
    }

    public class MarkAsReadModel
    {
        public int MessageId { get; set; } // Okundu işaretlenecek mesajın ID'si
    }
}

using System;

namespace MideTra.Models
{
    /// <summary>
    /// One entry in a chat list. LastMessageTime is not nullable, so an empty value gives
    /// DateTime.MinValue.
    /// </summary>
    public class UserChatSummary
    {
        public string UserId { get; set; }          // Sohbet yapılan kullanıcının ID'si
        public DateTime LastMessageTime { get; set; } // Son mesaj zamanı
    }
}

/*
 * Defines a sqlite-net table row; PrimaryKey with AutoIncrement lets SQLite assign Id on insert.
 */
using System;
using SQLite;

namespace MideTra.Models
{
    public class LastLoginInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string KullaniciAdi { get; set; }
        public string SirketAdi { get; set; }
        public DateTime LastLoginTime { get; set; }

    }
}
